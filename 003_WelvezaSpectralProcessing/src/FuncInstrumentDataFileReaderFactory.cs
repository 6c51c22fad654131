/*
 * Wraps a delegate as a reader factory: each GetFileReader call invokes it once and returns the
 * reader as an already-completed task.
 */
namespace Welveza.SpectralProcessing;

public class FuncInstrumentDataFileReaderFactory(Func<IInstrumentDataFileReader> readerFactory) : IInstrumentDataFileReaderFactory, IDisposable
{
    private readonly Func<IInstrumentDataFileReader> _readerFactory = readerFactory ?? throw new ArgumentNullException(nameof(readerFactory));

    public Task<IInstrumentDataFileReader> GetFileReader()
    {
        return Task.FromResult(_readerFactory());
    }

    public void Dispose()
    {
        GC.SuppressFinalize(this);
    }
}
