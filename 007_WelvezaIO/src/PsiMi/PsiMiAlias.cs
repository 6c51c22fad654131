/*
 * Holds one alias: its text plus its type and type accession.
 */
namespace Welveza.IO.PsiMi;

public class PsiMiAlias {
    public string Value { get; set; }

    public string Type { get; set; }

    public string TypeAccession { get; set; }
}
