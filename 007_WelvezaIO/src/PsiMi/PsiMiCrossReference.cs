/*
 * Holds one primary reference and any number of secondary references.
 */
using System.Collections.Generic;

namespace Welveza.IO.PsiMi;

public class PsiMiCrossReference {
    public PsiMiReference PrimaryReference { get; set; }

    public ICollection<PsiMiReference> SecondaryReferences { get; set; }
}
