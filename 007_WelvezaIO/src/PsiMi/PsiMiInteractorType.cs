/*
 * Names and cross-reference pair that identifies an interactor's type.
 */
namespace Welveza.IO.PsiMi;

public class PsiMiInteractorType {
    public PsiMiNames Names { get; set; }

    public PsiMiCrossReference CrossReference { get; set; }
}
