/*
 * Rebuilds a binary spectrum from the reporting tables: the spectrum row supplies the peak data
 * type, and every data array row with that spectrum id is attached.
 */
using Welveza.Dto;
using SQL = SQLite;
using System.Linq;
using Welveza.MassSpectrometry;

namespace Welveza.Reporting;

public class SQLiteBinarySpectrumReader
{
    SQL.SQLiteConnection _conn;

    public SQLiteBinarySpectrumReader(SQL.SQLiteConnection conn)
    {
        _conn = conn;
    }
    public IBinarySpectrum GetBinarySpectrum(int id, PeakDataType defaultIfMissing = PeakDataType.Profile)
    {
        var spec = _conn.Table<SpectrumDto>().FirstOrDefault(x => x.Id == id);

        // A stored null type falls back to the caller's default, which is Profile unless one is
        // given.
        var binaryspec = new BinarySpectrum { PeakDataType = spec.PeakDataType ?? defaultIfMissing };

        foreach (var array in _conn.Table<SpectrumDataArrayDto>().Where(x => x.SpectrumId == id))
        {
            binaryspec.DataArrays.Add(array);
        }

        return binaryspec;
    }
}
