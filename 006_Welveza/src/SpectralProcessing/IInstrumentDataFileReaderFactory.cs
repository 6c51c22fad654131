/*
 * Supplies a file reader asynchronously, and its owner must dispose the factory.
 */
namespace Welveza.SpectralProcessing;

public interface IInstrumentDataFileReaderFactory : IDisposable
{
    Task<IInstrumentDataFileReader> GetFileReader();
}
