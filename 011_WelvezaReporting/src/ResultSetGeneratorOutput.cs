/*
 * Pairs the generated result sets with the data file paths they came from; both sequences are
 * stored as passed in.
 */
using System.Collections.Generic;

namespace Welveza.Reporting;

public class ResultSetGeneratorOutput : IResultSetGeneratorOutput
{
    public ResultSetGeneratorOutput(IEnumerable<IResultSet> resultSets, IEnumerable<string> dataFilePaths)
    {
        ResultSets = resultSets;
        DataFilePaths = dataFilePaths;
    }

    public IEnumerable<IResultSet> ResultSets { get; }
    public IEnumerable<string> DataFilePaths { get; }
}
