/*
 * Stores a target as a SQLite row tied to a data file, flattening its precursor scan numbers into
 * one comma-separated column that is parsed back on read; precursors and fragment sets stay in
 * memory only.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Welveza.Search;
using Welveza.SpectralProcessing;

using SQLite;

namespace Welveza.Dto;

[Table("Target")]
internal class TargetDto : ITargetWithSource
{
    public static TargetDto Wrap(ITarget target, int dataFileId)
    {
        var ret = new TargetDto
        {
            DataFileId = dataFileId,
        };

        // Other targets keep Mz 0 and null scan text, so PrecursorScanNumbers returns null.
        if (target is ITargetWithSource target2)
        {
            ret.Mz = target2.Mz;
            ret.PrecursorScanNumbersText = string.Join(",", target2.PrecursorScanNumbers);
        }

        return ret;
    }

    /// <summary>
    /// Null Precursors counts as none.
    /// </summary>
    public bool HasPrecursor() => Precursors?.Count > 0;

    // Properties.
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }

    public int DataFileId { get; set; }
    public double Mz { get; set; }

    [Column("PrecursorScanNumbers")]
    public string PrecursorScanNumbersText { get; set; }

    [Ignore]
    public ICollection<int> PrecursorScanNumbers => PrecursorScanNumbersText?.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(x => Convert.ToInt32(x)).ToList();

    [Ignore]
    public IList<IInferredNeutralMass> Precursors { get; set; }

    [Ignore]
    ICollection<IFragmentSet> ITarget.FragmentSets { get; }

    [Ignore]
    ICollection<IFragmentSetWithSource> ITargetWithSource.FragmentSets { get; }

    [Ignore]
    ICollection<IFragmentSetWithSource> FragmentSets { get; set; }
}
