/*
 * Holds one interactor with its id, names, xref, type, source organism, sequence text and
 * attributes.
 */
using System.Collections.Generic;

namespace Welveza.IO.PsiMi;

public class PsiMiInteractor {
    public int Id { get; set; }

    public PsiMiNames Names { get; set; }

    public PsiMiCrossReference CrossReference { get; set; }

    public PsiMiInteractorType InteractorType { get; set; }

    public PsiMiOrganism Organism { get; set; }

    public string Sequence { get; set; }

    public ICollection<PsiMiAttribute> Attributes { get; set; }
}
