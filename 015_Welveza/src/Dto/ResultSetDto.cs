/*
 * Row for a result set holding only its name and active flag. Wrap leaves Id to the database.
 */
using Welveza.Reporting;

namespace Welveza.Dto;
[Table("ResultSet")]
class ResultSetDto
{
    public static ResultSetDto Wrap(IResultSet resultSet) => new()
    {
        Name = resultSet.Name,
        IsActive = resultSet.IsActive
    };

    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }
    public string? Name { get; set; }
    public bool IsActive { get; set; }
}
