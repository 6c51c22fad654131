namespace Welveza.Oso;

/// <summary>
/// One entry of a labelled choice list (e.g. the spectrum resolution slider's "2x" = 1).
/// </summary>
public class Items
{
    public string label { get; set; }

    public int value { get; set; }
}
