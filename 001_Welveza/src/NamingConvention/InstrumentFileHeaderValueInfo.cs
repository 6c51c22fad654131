/*
 * Pairs one distinct value of a custom file-name field with every data file whose name carries
 * that value.
 */
using System.Collections.Generic;
using System.IO;

namespace Welveza.NamingConvention;

public class InstrumentFileHeaderValueInfo
{
    public InstrumentFileHeaderValueInfo(string value, ICollection<FileInfo> dataFileMappings)
    {
        Value = value;
        DataFileMappings = dataFileMappings;
    }

    public string Value { get; }

    public ICollection<FileInfo> DataFileMappings { get; }
}
