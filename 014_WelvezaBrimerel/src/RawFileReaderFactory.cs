/*
 * Opens one thread manager for a raw file path and hands out RawFileReader instances. Each reader
 * is built on its own thread accessor and shares the optional averager override. Disposing the
 * factory disposes the manager.
 */
using Welveza.SpectralProcessing;
using System;
using System.Threading.Tasks;
using BrimerelFisher.CommonCore.Data.Business;
using BrimerelFisher.CommonCore.Data.Interfaces;

namespace Welveza.Brimerel
{
    /// <summary>
    /// http://apps.thermoscientificmassspec.com/homer/Upload/post/5/ms_extlibs_package.html
    /// </summary>
    public class RawFileReaderFactory : IInstrumentDataFileReaderFactory, IDisposable
    {
        private IRawFileThreadManager _manager;
        private IAverager _averager;

        public RawFileReaderFactory(string filePath, IAverager averagerOverride = null)
        {
            _manager = BrimerelFisher.CommonCore.Data.Business.RawFileReaderFactory.CreateThreadManager(filePath);
            _averager = averagerOverride;
        }

        public async Task<IInstrumentDataFileReader> GetFileReader()
        {
            // Reader construction runs on a thread-pool task so callers can await it.
            return await Task.Run(() =>
            {
                return new RawFileReader(_manager.CreateThreadAccessor(), _averager);
            });
        }

        public void Dispose()
        {
            _manager?.Dispose();
        }
    }
}
