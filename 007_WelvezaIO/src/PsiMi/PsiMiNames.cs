/*
 * Holds a short label, a full name and any aliases.
 */
using System.Collections.Generic;

namespace Welveza.IO.PsiMi;

public class PsiMiNames {
    public string ShortLabel { get; set; }

    public string FullName { get; set; }

    public ICollection<PsiMiAlias> Aliases { get; set; }
}
