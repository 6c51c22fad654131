/*
 * Immutable name–value parameter of a search result, tagged with its group and search name; all
 * four strings are set once.
 */
#nullable enable

namespace Welveza.Reporting;

public class ResultParameter : IResultParameter
{
    public ResultParameter(string groupName, string searchName, string name, string value)
    {
        GroupName = groupName;
        SearchName = searchName;
        Name = name;
        Value = value;
    }

    public string GroupName { get; }
    public string SearchName { get; }
    public string Name { get; }
    public string Value { get; }
}
