/*
 * Rows of result parameters. The first Wrap links a row to a result set only when SearchName is
 * set. The second creates an unlinked group, name and value entry.
 */
using Welveza.Reporting;

namespace Welveza.Dto;
[Table("ResultParameter")]
class ResultParameterDto
{
    public static ResultParameterDto Wrap(IResultParameter parameter, int resultSetId) => new()
    {
        ResultSetId = string.IsNullOrEmpty(parameter.SearchName) ? default(int?) : resultSetId,
        GroupName = parameter.GroupName,
        SearchName = parameter.SearchName,
        Name = parameter.Name,
        Value = parameter.Value
    };

    public static ResultParameterDto Wrap(string? groupName, string? name, string? value) => new()
    {
        GroupName = groupName,
        Name = name,
        Value = value
    };

    public int? ResultSetId { get; set; }
    public string? GroupName { get; set; }
    public string? SearchName { get; set; }
    public string? Name { get; set; }
    public string? Value { get; set; }
}
