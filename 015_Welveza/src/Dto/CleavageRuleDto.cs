/*
 * Stores a cleavage rule's id, title and description as a CleavageRule row. Its cuts and
 * inhibitors are marked Ignore, so they are not columns and Wrap leaves them null. Those are
 * stored as their own rows that carry this rule's id as CleavageRuleId.
 */
using System;

using Welveza.Digestion;

using SQLite;

using System.Collections.Generic;

namespace Welveza.Dto;

[SQLite.Table("CleavageRule")]
[Serializable]
internal class CleavageRuleDto : ICleavageRule
{
    public static CleavageRuleDto Wrap(ICleavageRule rule)
    {
        return new CleavageRuleDto
        {
            Id = rule.Id,
            Title = rule.Title,
            Description = rule.Description
        };
    }

    public string Id { get; set; }


    public string Title { get; set; }


    public string? Description { get; set; }


    [Ignore]
    public ICollection<IEnzymeCut> EnzymeCuts { get; set; }


    [Ignore]
    public ICollection<ICleavageInhibitor> CleavageInhibitors { get; set; }
}
