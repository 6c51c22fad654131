/*
 * Holds a bibliographic reference as a cross-reference plus its attributes.
 */
using System.Collections.Generic;

namespace Welveza.IO.PsiMi;

public class PsiMiBibliographicReference {
    public PsiMiCrossReference CrossReference { get; set; }

    public ICollection<PsiMiAttribute> Attributes { get; set; }
}
