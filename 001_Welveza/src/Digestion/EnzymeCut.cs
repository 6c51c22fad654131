using System;
using System.Diagnostics;
using System.Text.Json.Serialization;
using System.Diagnostics.CodeAnalysis;
using TopDownProteomics;

namespace Welveza.Digestion;

/// <summary>
/// Represents a enzyme cut with its match sequence and location
/// </summary>
[Serializable]
[DebuggerDisplay("{MatchSequence} at {Location}")]
public class EnzymeCut : IEnzymeCut
{
    /// <summary>
    /// Initializes a new instance of the EnzymeCut class
    /// </summary>
    /// <param name="matchSequence">The sequence to match for the enzyme cut</param>
    /// <param name="location">The location of the enzyme cut</param>
    [JsonConstructor]
    public EnzymeCut(string matchSequence, int location)
    {
        MatchSequence = matchSequence;
        Location = location;
    }

    /// <summary>
    /// Initializes a new instance of the EnzymeCut class from an existing cut
    /// </summary>
    /// <param name="cut">The cut to copy</param>
    public EnzymeCut(IEnzymeCut cut)
    {
        MatchSequence = cut.MatchSequence;
        Location = cut.Location;
    }

    /// <summary>
    /// The sequence to match for the enzyme cut
    /// </summary>
    public string MatchSequence { get; }
    /// <summary>
    /// The location of the enzyme cut
    /// </summary>
    public int Location { get; }
}
