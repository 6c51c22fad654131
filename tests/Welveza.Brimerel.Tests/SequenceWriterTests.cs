/*
 * Round-trips one sample through a SequenceWriter .sld file, and reads the sample information
 * stored in a raw file. The first test overwrites a file that is not a sequence, adds a sample,
 * saves, and closes the writer. A second SequenceWriter then reopens the file and every field is
 * compared. Unqualified type names resolve from the enclosing Welveza.Brimerel namespaces. The
 * raw-file content therefore needs the fully qualified Business types.
 */
using System;
using System.Linq;
using Xunit;

namespace Welveza.Brimerel.Tests
{
    public class SequenceWriterTests : IDisposable
    {
        private readonly RawFiles _files = new RawFiles();

        public void Dispose() => _files.Dispose();

        [Fact]
        public void WritesASequenceAndReadsItBack()
        {
            var path = _files.NewPath(".sld");
            // The constructor arguments appear in the same order as the fields checked in the
            // tuples below.
            var sample = new SampleInformation("run1", "S-01", "1-2", "method.meth", "processing.pmd", 5.0,
                SampleType.QC, "data", "Sample one", "3", "cal.xcal", BarcodeStatusType.Read);
            // The tab checks that a tab inside a text field survives the save and the reread.
            sample.UserText[1] = "tab\there";
            // A file that is not a sequence is started afresh.
            System.IO.File.WriteAllText(path, "not a sequence");
            // The using block closes the writer before the file is opened again.
            using (var writer = new SequenceWriter(path))
            {
                Assert.Empty(writer.Samples);
                writer.AddSampleToSequence(sample);
                Assert.True(writer.SaveSequence());
            }

            using var reread = new SequenceWriter(path);
            var read = Assert.Single(reread.Samples);
            Assert.Equal(("run1", "S-01", "1-2", "method.meth", "processing.pmd", 5.0), (read.RawFileName, read.SampleId, read.Vial, read.InstrumentMethodFile, read.ProcessingMethodFile, read.InjectionVolume));
            Assert.Equal((SampleType.QC, BarcodeStatusType.Read), (read.SampleType, read.BarcodeStatus));
            Assert.Equal(("data", "Sample one", "3", "cal.xcal", "tab\there"), (read.Path, read.SampleName, read.CalibrationLevel, read.CalibrationFile, read.UserText[1]));
        }

        [Fact]
        public void ReadsTheSampleOfARawFile()
        {
            var content = RawFiles.Sample();
            // Fully qualified, because the unqualified SampleInformation and SampleType here name
            // the reader-side types.
            content.Sample = new BrimerelFisher.CommonCore.Data.Business.SampleInformation { SampleName = "blank 2", SampleType = BrimerelFisher.CommonCore.Data.Business.SampleType.Blank, Vial = "2-1" };
            using var reader = new RawFileReader(_files.Write(content));

            var sample = reader.GetSampleInformation();

            Assert.Equal(("blank 2", SampleType.Blank, "2-1"), (sample.SampleName, sample.SampleType, sample.Vial));
        }
    }
}
