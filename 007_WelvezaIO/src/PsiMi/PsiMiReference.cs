/*
 * Holds the attributes of one primaryRef or secondaryRef element as plain strings, version
 * included, so none of them is converted or checked.
 */
using System;

namespace Welveza.IO.PsiMi;

public class PsiMiReference {
    public string Id { get; set; }

    public string Database { get; set; }

    public string DatabaseAccession { get; set; }

    public string ReferenceType { get; set; }

    public string ReferenceTypeAccession { get; set; }

    public string Secondary { get; set; }

    public string Version { get; set; }
}
