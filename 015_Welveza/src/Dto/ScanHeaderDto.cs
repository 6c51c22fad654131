/*
 * Builds a ScanHeader row for one data file from scan info. A missing retention time aborts with
 * an exception. Fragmentation fields are filled only for scans above level 1 that have at least
 * one precursor, and only the first precursor is used.
 */
using Welveza.SpectralProcessing;

namespace Welveza.Dto;

[Table("ScanHeader")]
class ScanHeaderDto
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }
    [Indexed]
    public int DataFileId { get; set; }
    [Column("ScanIndex")] // Renamed to differentiate indexing and scan number
    public int ScanNumber { get; set; }
    public double RetentionTime { get; set; }
    public DetectionType DetectionType { get; set; }
    public int Level { get; set; }
    /// <summary>
    /// For level 1 scans, or scans without precursors, this stays 0 and the nullable offsets and
    /// settings stay NULL.
    /// </summary>
    public double FragmentationMz { get; set; }
    public double? FragmentationMzLowerOffset { get; set; }
    public double? FragmentationMzUpperOffset { get; set; }
    public string? FragmentationMethodId { get; set; }
    public double? FragmentationEnergy { get; set; }
    public double? FragmentationReactionTime { get; set; }
    public double? FragmentationLaserPower { get; set; }

    public static ScanHeaderDto Wrap(IScanInfo scanHeader, int dataFileId)
    {
        var ret = new ScanHeaderDto
        {
            DataFileId = dataFileId,
            ScanNumber = scanHeader.ScanNumber,
        };
        // The pattern checks for a value and unwraps it in one step. A null retention time throws
        // before any later field is set.
        if (scanHeader.RetentionTime is not double rt)
            throw new InvalidScanException(scanHeader.ScanNumber, "Retention time is required.");
        ret.RetentionTime = rt;
        ret.DetectionType = scanHeader.DetectionType;
        ret.Level = scanHeader.Level;
        if (scanHeader.Level > 1 && scanHeader.Precursors.Count > 0)
        {
            // Only the first precursor is stored; any others in the list are not recorded.
            var precursor = scanHeader.Precursors.First();
            ret.FragmentationMz = precursor.TargetMz;
            ret.FragmentationMzLowerOffset = precursor.IsolationWindowLowerOffset;
            ret.FragmentationMzUpperOffset = precursor.IsolationWindowUpperOffset;
            ret.FragmentationMethodId = precursor.FragmentationMethodId;
            ret.FragmentationEnergy = precursor.CollisionEnergy;
            ret.FragmentationReactionTime = precursor.ReactionTime;
            ret.FragmentationLaserPower = precursor.LaserPower;
        }
        return ret;
    }
}
