/*
 * Stores one enzyme cut, with its match sequence and cut location, as an EnzymeCuts row. The row
 * is tagged with the id of its cleavage rule, which Wrap takes as a separate argument.
 */
using System;

using Welveza.Digestion;

using SQLite;

namespace Welveza.Dto;

[SQLite.Table("EnzymeCuts")]
[Serializable]
internal class EnzymeCutDto : IEnzymeCut
{
    public static EnzymeCutDto Wrap(IEnzymeCut cut, string cleavageRuleId)
    {
        return new EnzymeCutDto
        {
            CleavageRuleId = cleavageRuleId,
            MatchSequence = cut.MatchSequence,
            Location = cut.Location
        };
    }

    public string CleavageRuleId { get; set; }


    public string MatchSequence { get; set; }


    public int Location { get; set; }
}
