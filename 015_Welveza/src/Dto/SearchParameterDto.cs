/*
 * Stores one key/value parameter of a search as a SQLite row tied to its search by SearchId; this
 * table declares no primary key.
 */
using Welveza.Search;

using SQLite;

namespace Welveza.Dto;

[Table("SearchParameter")]
internal class SearchParameterDto : ISearchParameter
{
    public static SearchParameterDto Wrap(ISearchParameter param, int searchId) =>
        new()
        {
            SearchId = searchId,
            Key = param.Key,
            Value = param.Value,
        };

    // Properties.
    public int SearchId { get; set; }

    public string Key { get; set; }
    public string Value { get; set; }
}
