/*
 * Backs connections with a temporary file. One connection stays open for the scope's lifetime,
 * GetConnection returns new connections the caller must dispose, and Dispose deletes the file.
 */
using SQLite;

namespace Welveza;

public class SQLiteInMemoryDatabaseScope : IDisposable
{
    private SQLiteConnection _conn;
    private string _connectionString;

    public SQLiteInMemoryDatabaseScope()
    {
        _connectionString = Path.GetTempFileName();
        _conn = new SQLiteConnection(_connectionString);
    }

    public SQLiteConnection GetConnection()
    {
        return new SQLiteConnection(_connectionString);
    }

    public void Dispose()
    {
        _conn?.Dispose();

        if (File.Exists(_connectionString)) File.Delete(_connectionString);
    }
}
