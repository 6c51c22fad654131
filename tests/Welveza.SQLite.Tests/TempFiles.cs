namespace Welveza.SQLite.Tests;

/// <summary>A temporary folder for the databases and files of one test, deleted afterwards.</summary>
public sealed class TempFiles : IDisposable
{
    public TempFiles() => Directory.CreateDirectory(Folder);

    public string Folder { get; } = Path.Combine(Path.GetTempPath(), "welveza-sqlite-" + Guid.NewGuid().ToString("N"));

    public string File(string name) => Path.Combine(Folder, name);

    public void Dispose()
    {
        // Pooled async connections may still hold a file; the folder is then left to the system.
        try { Directory.Delete(Folder, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
    }
}
