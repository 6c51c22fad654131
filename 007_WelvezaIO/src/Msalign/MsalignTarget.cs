/*
 * Represents one msalign target: a single precursor plus at most one fragment set, with the ids
 * and scan metadata that the format carries. One constructor turns raw (mass, intensity, charge)
 * tuples into MsalignInferredMass objects. A second takes ready-made fragment masses. A third
 * copies from another ITargetWithSource after checking that it has exactly one precursor and at
 * most one fragment set. In the first two, the target and its single MsalignFragmentSet share the
 * same Fragments and scan-number collections.
 */
using Welveza.Search;
using Welveza.SpectralProcessing;
using Welveza.Tools;
using TopDownProteomics.Chemistry;

namespace Welveza.IO.Msalign;

public class MsalignTarget: ITargetWithSource
{
    /// <summary>
    /// Backing list for FragmentSets. It holds one set after the first two constructors and zero or
    /// one set after the copy constructor.
    /// </summary>
    private ICollection<IFragmentSetWithSource> _fragmentSets;
    
    /// <summary>
    /// Each fragment tuple is read as (mass, intensity, charge). Its m/z is passed as null, so the
    /// charge state derives it from mass and charge.
    /// </summary>
    internal MsalignTarget(
        int id, 
        int fractionId, 
        string filename,
        ICollection<int> scanNumbers,
        double? retentionTime,
        int? level,
        string? fragmentationMethodId,
        int? precursorId, 
        ICollection<int> precursorScanNumbers,
        double precursorMz, 
        int precursorCharge, 
        double precursorMass, 
        double precursorIntensity, 
        IList<Tuple<double, double, int>> fragments)
    {
        Id = id;
        Mz = precursorMz;
        FractionId = fractionId;
        Filename = filename;
        PrecursorId = precursorId;
        PrecursorScanNumbers = precursorScanNumbers;
        // The precursor's single charge state keeps the given m/z, so Mz and the precursor's
        // MonoisotopicMz hold the same value.
        Precursor = new MsalignInferredMass(precursorMass, precursorIntensity, precursorCharge, precursorMz);
        RetentionTime = retentionTime;
        Fragments = fragments.Select(x => new MsalignInferredMass(x.Item1, x.Item2, x.Item3, null)).ToList<IInferredNeutralMass>();
        ScanNumbers = scanNumbers;
        FragmentationMethodId = fragmentationMethodId;
        Level = level;
        // Fragments is passed by reference, so the fragment set and the target expose the same
        // list.
        _fragmentSets = new List<IFragmentSetWithSource> { new MsalignFragmentSet(fragmentationMethodId, level, Fragments, scanNumbers, retentionTime) };
        Precursors = new List<IInferredNeutralMass> { Precursor };
    }
    
    /// <summary>
    /// Same as the tuple constructor, except that the given fragment collection is stored as it is
    /// instead of being rebuilt.
    /// </summary>
    public MsalignTarget(
        int id, 
        int fractionId, 
        string filename,
        ICollection<int> scanNumbers,
        double? retentionTime,
        int? level,
        string? fragmentationMethodId,
        int? precursorId, 
        ICollection<int> precursorScanNumbers,
        double precursorMz, 
        int precursorCharge, 
        double precursorMass, 
        double precursorIntensity, 
        ICollection<IInferredNeutralMass> fragments)
    {
        Id = id;
        Mz = precursorMz;
        FractionId = fractionId;
        Filename = filename;
        PrecursorId = precursorId;
        PrecursorScanNumbers = precursorScanNumbers;
        Precursor = new MsalignInferredMass(precursorMass, precursorIntensity, precursorCharge, precursorMz);
        RetentionTime = retentionTime;
        Fragments = fragments;
        ScanNumbers = scanNumbers;
        FragmentationMethodId = fragmentationMethodId;
        Level = level;
        _fragmentSets = new List<IFragmentSetWithSource> { new MsalignFragmentSet(fragmentationMethodId, level, Fragments, scanNumbers, retentionTime) };
        Precursors = new List<IInferredNeutralMass> { Precursor };
    }
    
    public MsalignTarget(
        ITargetWithSource targetWithSource,
        int id, 
        int fractionId, 
        string filename,
        double? retentionTime,
        int? level,
        int? precursorId)
    {
        Id = id;
        Mz = targetWithSource.Mz;
        FractionId = fractionId;
        Filename = filename;
        PrecursorId = precursorId;
        RetentionTime = retentionTime;
        Level = level;
        // A null Precursors list also throws here: null?.Count is null, and null != 1 is true.
        if (targetWithSource.Precursors?.Count != 1)
        {
            throw new TopDownException("Msalign targets must contain 1 precursor.");
        }
        
        // A null FragmentSets list passes this check, because comparing null with '>' is false. It
        // then falls to the empty defaults below.
        if (targetWithSource.FragmentSets?.Count > 1)
        {
            throw new TopDownException("Msalign targets can contain at most 1 fragment set.");
        }
        
        PrecursorScanNumbers = targetWithSource.PrecursorScanNumbers;
        // Precursors is copied into a new array, so later changes to the source list do not show
        // here. PrecursorScanNumbers, by contrast, is shared by reference.
        Precursor = targetWithSource.Precursors.First();
        Precursors = targetWithSource.Precursors.ToArray();
        if (targetWithSource.FragmentSets?.Count > 0)
        {
            // The source's set collection is kept as the same instance, so FragmentSets returns
            // the source's list.
            _fragmentSets = targetWithSource.FragmentSets;
            // Only the first set is read; an empty set list takes the empty-defaults branch.
            Fragments = targetWithSource.FragmentSets.First().Fragments ?? new List<IInferredNeutralMass>();
            // A null scan list or null method id on the source set becomes an empty collection or
            // an empty string.
            ScanNumbers = targetWithSource.FragmentSets.First().ScanNumbers ?? [];
            FragmentationMethodId = targetWithSource.FragmentSets.First().FragmentationMethodId ?? string.Empty;
        }
        else
        {
            _fragmentSets = new List<IFragmentSetWithSource>();
            Fragments = new List<IInferredNeutralMass>();
            ScanNumbers = [];
            FragmentationMethodId = string.Empty;
        }
    }

    public int Id { get; set; }
    public int FractionId { get; set; }
    public string Filename { get; set; }
    public ICollection<int> ScanNumbers { get; }
    public double? RetentionTime { get; set; }
    public int? Level { get; set; }
    public string? FragmentationMethodId { get; set; }
    public int? PrecursorId { get; set; }
    public ICollection<int>? PrecursorScanNumbers { get; set; }
    public IInferredNeutralMass? Precursor { get; set; }
    public double Mz { get; set; }
    public ICollection<IInferredNeutralMass> Fragments { get; }
    public ICollection<IFragmentSetWithSource> FragmentSets => _fragmentSets;

    public bool HasPrecursor()
    {
        return true;
    }

    /// <summary>
    /// Builds a new list on every access by casting each set to IFragmentSet, so changes to the
    /// returned list do not reach the target.
    /// </summary>
    ICollection<IFragmentSet>? ITarget.FragmentSets => _fragmentSets.Cast<IFragmentSet>().ToList();
    public IList<IInferredNeutralMass>? Precursors { get; set; }
    
    
    /// <summary>
    /// Neutral mass with exactly one charge state. SumIntensity mirrors Intensity, Score is never
    /// assigned and so stays 0, and MassType is always monoisotopic.
    /// </summary>
    private class MsalignInferredMass: IInferredNeutralMass
    {
        public MsalignInferredMass(
            double mass,
            double intensity,
            int charge,
            double? mz)
        {
            Mass = mass;
            Intensity = intensity;
            ChargeStates = new List<IInferredChargeState>
            {
                new MsalignChargeState(mass, intensity, charge, mz)
            };
        }

        public MsalignInferredMass(
            double mass,
            double intensity,
            IInferredChargeState chargeState)
        {
            Mass = mass;
            Intensity = intensity;
            ChargeStates = new List<IInferredChargeState> { chargeState };
        }
            
        public double Mass { get; }
        public double Intensity { get; }
        public double SumIntensity => Intensity;
        public double Score { get; }
        public ICollection<IInferredChargeState> ChargeStates { get; }
        MassType IInferredNeutralMass.MassType => MassType.Monoisotopic;

        /// <summary>
        /// Score is fixed at 1 and ScalingFactor equals Intensity. MostAbundantMz reuses the
        /// monoisotopic value, and AverageMz is null.
        /// </summary>
        private class MsalignChargeState: IInferredChargeState
        {
            public MsalignChargeState(double mass, double intensity, int charge, double? mz)
            {
                Charge = charge;
                Intensity = intensity;
                // When no m/z is given, it is derived from mass and charge, with 1.007276466, the
                // proton mass, passed as the charge-carrier mass.
                MonoisotopicMz = mz.HasValue ? mz : ProteomicsUtility.ConvertMassToMz(mass, charge, 1.007276466);
            }
            
            public int Charge { get; set; }
            public double Intensity { get; set; }
            public double? MonoisotopicMz { get; set; }
            public double? MostAbundantMz => MonoisotopicMz;
            public double? AverageMz => null;
            public double Score => 1;
            public double ScalingFactor => Intensity;
            public double? AppliedPpmShift { get; set; }
        }
    }
}
