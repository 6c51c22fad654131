using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.Json.Serialization;
using TopDownProteomics.Proteomics;

namespace Welveza.Digestion;

/// <summary>
/// Represents an inhibitor that prevents cleavage at specific sequences
/// </summary>
[Serializable]
[DebuggerDisplay("{InhibitingSequence} on {Terminus} terminus")]
public class CleavageInhibitor : ICleavageInhibitor
{
    /// <summary>
    /// Initializes a new instance of the CleavageInhibitor class
    /// </summary>
    /// <param name="inhibitingSequence">The sequence that inhibits cleavage</param>
    /// <param name="terminus">The terminus where the inhibition occurs</param>
    [JsonConstructor]
    public CleavageInhibitor(string inhibitingSequence, Terminus terminus)
    {
        InhibitingSequence = inhibitingSequence;
        Terminus = terminus;
    }

    /// <summary>
    /// Initializes a new instance of the CleavageInhibitor class from an existing inhibitor
    /// </summary>
    ///<param name="inhibitor">The inhibitor to copy</param>
    public CleavageInhibitor(ICleavageInhibitor inhibitor)
    {
        InhibitingSequence = inhibitor.InhibitingSequence;
        Terminus = inhibitor.Terminus;
    }

    /// <summary>
    /// The sequence that inhibits cleavage
    /// </summary>
    public string InhibitingSequence { get; }

    /// <summary>
    /// The terminus where the inhibition occurs
    /// </summary>
    public Terminus Terminus { get; }
}
