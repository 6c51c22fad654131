/*
 * Base for stored protein features. It holds a feature's type, its inclusive index range and its
 * modification ids, and derived types fill it from any IProteinFeature through SetValues. Features
 * sort by start index, then by modification id.
 */
using System;

using Welveza.Biochemistry;
using Welveza.Proteomics;

namespace Welveza.Dto;

internal class FeatureDtoBase : IProteinFeature
{
    /// <summary>
    /// Copies every property except FeatureId, which keeps whatever value the caller set.
    /// </summary>
    protected void SetValues(IProteinFeature feature)
    {
        Type = feature.Type;
        StartIndex = feature.StartIndex;
        EndIndex = feature.EndIndex;
        IsoformAccessionFilter = feature.IsoformAccessionFilter;
        ReplacementSequence = feature.ReplacementSequence;
        OriginalType = feature.OriginalType;
        Description = feature.Description;
        ModificationSetId = feature.ModificationSetId;
        ModificationId = feature.ModificationId;
        IsAlwaysPresent = feature.IsAlwaysPresent;
    }

    public ProteinFeatureType Type { get; set; }

    public string? FeatureId { get; set; }

    public int StartIndex { get; set; }

    public int EndIndex { get; set; }

    public string? IsoformAccessionFilter { get; set; }

    public string? ReplacementSequence { get; set; }

    public string OriginalType { get; set; }

    public string? Description { get; set; }

    /// <summary>
    /// The range is inclusive: StartIndex 4 and EndIndex 6 give a Length of 3.
    /// </summary>
    public int Length => EndIndex - StartIndex + 1;

    public int Index => StartIndex;

    public string ModificationSetId { get; set; }

    public int ModificationId { get; set; }

    public bool IsAlwaysPresent { get; set; }


    /// <summary>
    /// MemberwiseClone copies every field, so the clone keeps the type, ids and sequences and
    /// changes only its range.
    /// </summary>
    public IProteinFeature CloneWithDifferentIndexes(int start, int end)
    {
        FeatureDtoBase clone = (FeatureDtoBase)MemberwiseClone();
        clone.StartIndex = start;
        clone.EndIndex = end;
        return clone;
    }

    public override string ToString()
    {
        return $"{Type} {StartIndex}-{EndIndex}";
    }

    /// <summary>
    /// Index is StartIndex. For example, two features at index 10 with ModificationIds 3 and 5
    /// compare as -1.
    /// </summary>
    public int CompareTo(IIndexedModificationIdentifier other)
    {
        if (Index < other.Index)
            return -1;
        if (Index > other.Index)
            return 1;
        return ModificationId.CompareTo(other.ModificationId);
    }

    public int CompareTo(object obj)
    {
        return obj is IIndexedModificationIdentifier feature
            ? CompareTo(feature)
            : 0;
    }

    /// <summary>
    /// Returns false unconditionally, because the feature holds only modification ids and not a
    /// resolved modification.
    /// </summary>
    public bool TryGetModification(out IModification modification)
    {
        modification = null;
        return false;
    }
}
