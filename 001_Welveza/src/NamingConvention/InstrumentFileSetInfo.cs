/*
 * Collects the parse result for a file set: files and their parsed names at matching indexes, plus
 * headers for varying custom fields, which stay null when none vary.
 */
using System.Collections.Generic;
using System.IO;

namespace Welveza.NamingConvention;

public class InstrumentFileSetInfo
{
    public InstrumentFileSetInfo()
    {
        FileInfos = new List<FileInfo>();
        FileNameInfos = new List<InstrumentFileNameInfo>();
    }

    public IList<FileInfo> FileInfos { get; set; }
    public IList<InstrumentFileNameInfo> FileNameInfos { get; set; }

    public IList<InstrumentFileHeaderInfo> VariableFieldHeaders { get; set; }

    public bool HasVariableFields => VariableFieldHeaders != null;
}
