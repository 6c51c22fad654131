/*
 * Holds one name and value pair read from an attribute element.
 */
namespace Welveza.IO.PsiMi;

public class PsiMiAttribute {
    public string Name { get; set; }

    public string Value { get; set; }
}
