/*
 * Adds an attribute collection to the names and cross-reference pair.
 */
using System.Collections.Generic;

namespace Welveza.IO.PsiMi;

public class PsiMiNamesCrossReferenceAttributes : PsiMiNamesCrossReference {
    public ICollection<PsiMiAttribute> Attributes { get; set; }
}
