/*
 * Holds one msalign spectrum's fragment masses together with its activation method, MS level, scan
 * numbers and retention time. The collections passed in are stored by reference, so anyone sharing
 * them sees the same contents. Only Level can be reassigned after construction.
 */
using Welveza.Search;
using Welveza.SpectralProcessing;

namespace Welveza.IO.Msalign;

public class MsalignFragmentSet: IFragmentSetWithSource
{
    public MsalignFragmentSet(string fragmentationMethodId, 
        int? level,
        ICollection<IInferredNeutralMass> fragments,
        ICollection<int> scanNumbers,
        double? retentionTime)
    {
        FragmentationMethodId =  fragmentationMethodId;
        Level = level;
        Fragments = fragments;
        ScanNumbers = scanNumbers;
        RetentionTime = retentionTime;
    }

    public string FragmentationMethodId { get; }
    public double? RetentionTime { get; }
    public ICollection<IInferredNeutralMass> Fragments { get; }

    public ICollection<int> ScanNumbers { get; }

    public int? Level { get; set; }
}
