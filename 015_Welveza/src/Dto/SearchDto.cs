/*
 * Persists only a search's name as a SQLite Search row; the database assigns Id on insert.
 */
using Welveza.Search;

using SQLite;

namespace Welveza.Dto;

[Table("Search")]
internal class SearchDto
{
    public static SearchDto Wrap(ISearch search) =>
        new()
        {
            Name = search.Name,
        };

    // Properties.
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }

    public string Name { get; set; }
}
