/*
 * Describes one custom file-name field that varies across a file set: its header name, its
 * position among the custom fields, and each distinct value with its files.
 */
using System.Collections.Generic;
namespace Welveza.NamingConvention;

public class InstrumentFileHeaderInfo : IHasName
{
    public InstrumentFileHeaderInfo(string name, int customFieldIndex, ICollection<InstrumentFileHeaderValueInfo> possibleValues)
    {
        Name = name;
        CustomFieldIndex = customFieldIndex;
        PossibleValues = possibleValues;
    }

    public string Name { get; }
    public int CustomFieldIndex { get; }
    public ICollection<InstrumentFileHeaderValueInfo> PossibleValues { get; }
}
