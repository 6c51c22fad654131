/*
 * Holds a release date together with a collection of interactions.
 */
using System;
using System.Collections.Generic;

namespace Welveza.IO.PsiMi;

public class PsiMiEntry {
    public DateTime ReleaseDate { get; set; }

    public ICollection<PsiMiInteraction> Iteractions { get; set; }
}
