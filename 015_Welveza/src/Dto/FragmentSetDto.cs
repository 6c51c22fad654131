/*
 * Stores a fragment set as a FragmentSet row linked to a target id. The fragments are not columns.
 * Scan numbers are kept in a comma-separated ScanNumbers text column, and the ScanNumbers property
 * parses that text back into integers.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Welveza.Search;
using Welveza.SpectralProcessing;

namespace Welveza.Dto;

[SQLite.Table("FragmentSet")]
internal class FragmentSetDto : IFragmentSetWithSource
{
    public static FragmentSetDto Wrap(IFragmentSet fragmentSet, int targetId)
    {
        var result = new FragmentSetDto
        {
            TargetId = targetId,
            FragmentationMethodId = fragmentSet.FragmentationMethodId,
            Fragments = fragmentSet.Fragments
        };

        // Only sets that expose scan numbers get the text. For example, scans 101 and 102 become
        // "101,102"; otherwise the column stays null.
        if (fragmentSet is IFragmentSetWithSource source)
            result.ScanNumbersText = string.Join(",", source.ScanNumbers);
        return result;
    }

    [SQLite.PrimaryKey]
    [SQLite.AutoIncrement]
    public int Id { get; set; }

    public int TargetId { get; set; }

    public string FragmentationMethodId { get; set; }

    [SQLite.Column("ScanNumbers")]
    public string? ScanNumbersText { get; set; }

    [SQLite.Ignore]
    public ICollection<IInferredNeutralMass>? Fragments { get; set; }

    /// <summary>
    /// Returns null when the text is null. Empty entries are dropped, so "" yields an empty list.
    /// </summary>
    [SQLite.Ignore]
    public ICollection<int> ScanNumbers => ScanNumbersText?.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(x => Convert.ToInt32(x)).ToList();
}
