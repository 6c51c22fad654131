/*
 * Opens or creates a sequence file and keeps a local list of SampleInformation alongside the
 * writer's own sample collection. The constructor first probes the file with SequenceFileReader.
 * It passes true to the writer factory only when that read succeeded with samples, then mirrors
 * the writer's existing samples into the list. Adding a sample updates both lists, saving goes
 * through the writer, and Dispose releases it.
 */
using System.Collections.Generic;
using System.Linq;
using BrimerelFisher.CommonCore.Data.Business;
using BrimerelFisher.CommonCore.Data.Interfaces;
using BrimerelFisher.CommonCore.RawFileReader;

namespace Welveza.Brimerel
{
    public class SequenceWriter : System.IDisposable
    {
        private List<SampleInformation> _samples;

        private ISequenceFileWriter Writer { get; }

        public SequenceWriter(string filename)
        {
            var seq = SequenceFileReader.OpenSequence(filename);

            if (seq.IsError || seq.Samples == null)
            {
                Writer = SequenceFileWriterFactory.CreateSequenceFileWriter(filename, false);
            }
            else
            {
                Writer = SequenceFileWriterFactory.CreateSequenceFileWriter(filename, true);
            }

            _samples = Writer.Samples.Select(x => new SampleInformation(x)).ToList();
        }

        public void AddSampleToSequence(SampleInformation sample)
        {
            _samples.Add(sample);
            // The local list always gets the sample, even when the writer has no sample collection
            // to add to.
            if (Writer?.Samples != null)
                Writer.Samples.Add(sample.Convert());
        }

        public bool SaveSequence()
        {
            if (Writer == null)
                return false;

            return Writer.Save();
        }

        public void Dispose()
        {
            Writer?.Dispose();
        }

        public IReadOnlyList<SampleInformation> Samples
        {
            get { return _samples; }
        }
    }
}
