/*
 * Copies an instrument data file's description and its scan headers into the database. It returns
 * the new file id with a map from each scan number to its scan header row id.
 */
using Welveza.Dto;
using Welveza.MassSpectrometry;
using Welveza.SpectralProcessing;
using SQLite;

namespace Welveza;

public class SQLiteInstrumentDataFileLoader
{
    private SQLiteConnection _conn;

    public SQLiteInstrumentDataFileLoader(SQLiteConnection conn)
    {
        _conn = conn;
    }

    public async Task<InstrumentDataFileLoadState> LoadInstrumentDataFile(IInstrumentDataFile file, Func<Task<IInstrumentDataFileReader?>> createFileReader)
    {
        var altFile = InstrumentDataFileDto.Wrap(file);
        _conn.Insert(altFile);

        var state = new InstrumentDataFileLoadState(altFile.Id);

        // The file row is inserted before the reader is created, so a null reader leaves that row
        // with an empty scan map.
        var fileReader = await createFileReader();

        if (fileReader is not null)
        {
            // Inclusive range: first 1 and last 3 store three headers.
            for (int i = fileReader.FirstScanNumber; i <= fileReader.LastScanNumber; i++)
            {
                var scanInfo = ScanHeaderDto.Wrap(await fileReader.GetScanInfo(i), altFile.Id);
                _conn.Insert(scanInfo);

                state.ScanNumberMapping.Add(i, scanInfo.Id);
            }
        }

        return state;
    }
}

public class InstrumentDataFileLoadState
{
    public InstrumentDataFileLoadState(int instrumentDataFileId)
    {
        ScanNumberMapping = new();
        InstrumentDataFileId = instrumentDataFileId;
    }

    public int InstrumentDataFileId { get; }

    public Dictionary<int, int> ScanNumberMapping { get; }
}
