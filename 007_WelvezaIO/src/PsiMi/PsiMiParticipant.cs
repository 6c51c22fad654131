/*
 * Holds one participant, which names its interactor either inline or by the integer id in
 * InteractorReference, plus its biological and experimental roles.
 */
using System.Collections.Generic;

namespace Welveza.IO.PsiMi;

public class PsiMiParticipant {
    public int Id { get; set; }

    public PsiMiInteractor Interactor { get; set; }

    public int InteractorReference { get; set; }

    public PsiMiNamesCrossReference BiologicalRole { get; set; }

    public ICollection<PsiMiNamesCrossReference> ExperimentalRoles { get; set; }
}
