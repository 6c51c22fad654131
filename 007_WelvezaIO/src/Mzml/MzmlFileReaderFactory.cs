/*
 * Builds one mzML reader up front and keeps it as a template that holds the path, centroider and
 * averager. Create must be called to get a factory, because the constructor is private.
 * GetFileReader then opens a new read stream on the stored path for each call and asks the
 * template to clone itself onto that stream.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Welveza.SpectralProcessing;

namespace Welveza.IO.Mzml
{
    public class MzmlFileReaderFactory : IInstrumentDataFileReaderFactory, IDisposable
    {
        private MzmlFileReader _reader;
        public string FilePath { get; }
        public ICentroider? Centroider { get; }
        public IAverager Averager { get; }

        private MzmlFileReaderFactory(MzmlFileReader reader)
        {
            _reader = reader;
            Centroider = reader._centroider;
            // An absent reader path becomes an empty string here. GetFileReader still checks the
            // reader's own path, so a null path is only reported when a reader is requested.
            FilePath = reader.FilePath ?? string.Empty;
            Averager = reader._averager;
        }


        public static async Task<MzmlFileReaderFactory> Create(
            string filePath, 
            ICentroider? centroider, 
            IAverager averager, 
            bool calculateIndices = true,
            bool forceSequentialIndicesFromOne = false,
            CancellationToken token = default)
        {
            using MzmlFileReader reader = await MzmlFileReader.Create(filePath, centroider, averager, calculateIndices, forceSequentialIndicesFromOne, token);

            return new MzmlFileReaderFactory(reader);
        }

        public async Task<IInstrumentDataFileReader> GetFileReader()
        {
            await Task.CompletedTask;

            if (_reader.FilePath == null)
            {
                throw new InvalidOperationException("File path is null.");
            }

            // A fresh stream is opened on every call, so readers handed out separately never share
            // one stream position.
            StreamSubStreamFactory streamFactory = new StreamSubStreamFactory(File.OpenRead(_reader.FilePath));


            return _reader.CloneWithNewStreamFactory(streamFactory);
        }


        public void Dispose()
        {
        }
    }

    
}
