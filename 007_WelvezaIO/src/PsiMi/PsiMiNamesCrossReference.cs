/*
 * Pairs names with a cross-reference; used for interaction types, roles and methods.
 */
namespace Welveza.IO.PsiMi;

public class PsiMiNamesCrossReference {
    public PsiMiNames Names { get; set; }

    public PsiMiCrossReference CrossReference { get; set; }
}
