/*
 * Copies a cleavage inhibitor's sequence and terminus into a CleavageInhibitors row, tagged with
 * the id of the rule it belongs to.
 */
using System;

using Welveza.Digestion;

using TopDownProteomics.Proteomics;

using SQLite;

namespace Welveza.Dto;

[SQLite.Table("CleavageInhibitors")]
[Serializable]
internal class CleavageInhibitorDto : ICleavageInhibitor
{
    public static CleavageInhibitorDto Wrap(ICleavageInhibitor inhibitor, string cleavageRuleId)
    {
        return new CleavageInhibitorDto
        {
            CleavageRuleId = cleavageRuleId,
            InhibitingSequence = inhibitor.InhibitingSequence,
            Terminus = inhibitor.Terminus
        };
    }

    /// <summary>
    /// Set only from Wrap's cleavageRuleId argument, never from the wrapped inhibitor.
    /// </summary>
    public string CleavageRuleId { get; set; }


    public string InhibitingSequence { get; set; }

    public Terminus Terminus { get; set; }
}
