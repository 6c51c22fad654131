using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using TopDownProteomics;

namespace Welveza.Digestion;

/// <summary>
/// Represents a rule for protein cleavage with its associated sites and inhibitors
/// </summary>
[Serializable]
[DebuggerDisplay("{Title}")]
public class CleavageRule : ICleavageRule
{
    /// <summary>
    /// Initializes a new instance of the CleavageRule class
    /// </summary>
    /// <param name="id">The unique identifier for the rule</param>
    /// <param name="title">The title of the rule</param>
    /// <param name="description">The description of the rule</param>
    /// <param name="enzymeCuts">The collection of enzyme cleavage cuts</param>
    /// <param name="cleavageInhibitors">Optional collection of cleavage inhibitors</param>
    [JsonConstructor]
    public CleavageRule(string id, string title, string description, ICollection<EnzymeCut> enzymeCuts, ICollection<CleavageInhibitor>? cleavageInhibitors = null)
    {
        Id = id;
        Title = title;
        Description = description;
        EnzymeCuts = enzymeCuts;
        CleavageInhibitors = cleavageInhibitors;
    }

    /// <summary>
    /// Initializes a new instance of the CleavageRule class from an existing rule
    /// </summary>
    /// <param name="rule">The rule to copy</param>
    public CleavageRule(ICleavageRule rule)
    {
        Id = rule.Id;
        Title = rule.Title;
        Description = rule.Description;
        EnzymeCuts = new List<EnzymeCut>(rule.EnzymeCuts.Select(x => new EnzymeCut(x)));
        if (rule.CleavageInhibitors != null)
        {
            CleavageInhibitors = new List<CleavageInhibitor>(rule.CleavageInhibitors.Select(x => new CleavageInhibitor(x)));
        }
    }

    /// <summary>
    /// The unique identifier for the rule
    /// </summary>
    public string Id { get; private set; }
    /// <summary>
    /// The title of the rule
    /// </summary>
    public string Title { get; private set; }
    /// <summary>
    /// The description of the rule
    /// </summary>
    public string Description { get; private set; }
    /// <summary>
    /// The collection of enzyme cleavage cuts
    /// </summary>
    public ICollection<EnzymeCut> EnzymeCuts { get; private set; }
    /// <summary>
    /// The collection of cleavage inhibitors (nullable)
    /// </summary>
    public ICollection<CleavageInhibitor>? CleavageInhibitors { get; private set; }

    /// <summary>
    /// Cast and ToList create a new list each time; use the concrete property when you need to
    /// edit.
    /// </summary>
    ICollection<IEnzymeCut> ICleavageRule.EnzymeCuts => EnzymeCuts.Cast<IEnzymeCut>().ToList();
    ICollection<ICleavageInhibitor>? ICleavageRule.CleavageInhibitors => CleavageInhibitors?.Cast<ICleavageInhibitor>().ToList();
}
