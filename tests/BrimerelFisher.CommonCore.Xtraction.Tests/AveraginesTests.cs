/*
 * Builds small averagine tables through NewTable, which must call InitializeTable,
 * AddAveragineElements and CreateTable in that order, then checks the lower, upper and
 * interpolated distribution lookups. It also round-trips tables through the built-in loader, a
 * JSON file and a binary file. The tests that write files put them in the temp folder and delete
 * them in finally blocks, so a failed assert leaves nothing behind.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using BrimerelFisher.CommonCore.Averagine;
using Xunit;

namespace BrimerelFisher.CommonCore.Xtraction.Tests
{
    public class AveraginesTests
    {
        [Fact]
        public void CreatesATableOfAveragineDistributionsAndLooksThemUp()
        {
            // The table reaches 2000 (read back as MaximumMass in the binary test), with entries
            // 1000 apart, so 500 and 1500 fall between stored entries.
            var table = NewTable(new AveraginePerformanceOptions());

            Assert.Equal(5, table.NumberOfElements);
            // below the first computed mass the lower entry is the placeholder at mass 0
            var placeholder = table.GetLowerAveragineDistribution(500);
            Assert.Equal(0.0, placeholder.MonoisotopicMass);
            Assert.Equal(100.0, placeholder.GetIntensity(0));

            var at1000 = table.GetUpperAveragineDistribution(500);
            // Assert.Same checks that it is the same object, not an equal copy: the entry at 1000
            // is the upper bound for 500 and the lower bound for 1500.
            Assert.Same(at1000, table.GetLowerAveragineDistribution(1500));
            // whole atoms are added while they fit, the lightest (H, 1.0078) last
            Assert.InRange(at1000.MonoisotopicMass, 1000 - 1.0079, 1000);
            // Intensities are scaled so that the most abundant isotope peak is 100.
            Assert.Equal(100.0, at1000.GetIntensity(at1000.IndexOfMostAbundant));
            // a C44H70N12O13-like averagine: M+1 is ~ 44 x 1.07 % + 12 x 0.37 % + ... of M
            Assert.InRange(SecondLargest(at1000), 48, 58);

            Assert.InRange(table.GetUpperAveragineDistribution(1500).MonoisotopicMass, 2000 - 1.0079, 2000);
            // at or past the last entry there is nothing to look up
            Assert.Equal(0, table.GetUpperAveragineDistribution(2000).NumberOfEntries);
        }

        [Fact]
        public void ACustomCarbon13ShareShapesTheDistribution()
        {
            var table = NewTable(new AveraginePerformanceOptions { UseCustomCarbonRatio = true, Carbon13Percent = 0 });
            // without 13C only 2H, 15N, 17O, 18O and 33S are left: M+1 drops to ~ 6 % of M
            Assert.InRange(SecondLargest(table.GetUpperAveragineDistribution(500)), 3, 9);
        }

        [Fact]
        public void InterpolationAtATableMassGivesThatEntry()
        {
            var table = Averagines.CreateObject();
            // 5200 is used only to pick a stored entry; interpolating at that entry's own
            // monoisotopic mass should give its intensities back to 3 decimal places.
            var lower = table.GetLowerAveragineDistribution(5200);
            var interpolated = table.GetInterpolatedAveragineDistribution(lower.MonoisotopicMass);
            for (int i = 0; i < interpolated.NumberOfEntries; i++)
            {
                Assert.Equal(lower.GetIntensity(i), interpolated.GetIntensity(i), 3);
            }
        }

        [Fact]
        public void BuiltInAndJsonTablesLoad()
        {
            // An empty path loads the built-in table rather than reading a file.
            var builtIn = Averagines.LoadAveragine("");
            Assert.Equal(100000, builtIn.MaximumMass);
            Assert.Equal(500, builtIn.MassIncrement);

            // The Guid keeps the name unique, so parallel runs do not share a file.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
            try
            {
                NewTable(new AveraginePerformanceOptions()).SaveTableAsJsonString(path);
                var loaded = Averagines.LoadAveragine(path);
                // The friendly name given to InitializeTable survives the JSON round trip.
                Assert.Equal("test", loaded.FriendlyName);
                Assert.Equal(5, loaded.NumberOfElements);
                Assert.InRange(loaded.GetUpperAveragineDistribution(500).MonoisotopicMass, 1000 - 1.0079, 1000);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void BinaryTablesLoadAndMayHoldOnlyTableTypes()
        {
            var path = Path.GetTempFileName();
            try
            {
                Write(path, NewTable(new AveraginePerformanceOptions()));
                var loaded = Averagines.LoadAveragine(path);
                Assert.Equal(2000, loaded.MaximumMass);
                Assert.InRange(loaded.GetUpperAveragineDistribution(500).MonoisotopicMass, 1000 - 1.0079, 1000);

                // A list of Uri is a valid binary graph but not a table type, so the loader must
                // refuse it with a SerializationException.
                Write(path, new System.Collections.Generic.List<Uri> { new Uri("http://localhost/") });
                Assert.Throws<SerializationException>(() => Averagines.LoadAveragine(path));
            }
            finally
            {
                File.Delete(path);
            }
        }

#pragma warning disable SYSLIB0011
        private static void Write(string path, object graph)
        {
            using var stream = File.Create(path);
            new BinaryFormatter().Serialize(stream, graph);
        }
#pragma warning restore SYSLIB0011

        private static Averagines NewTable(AveraginePerformanceOptions options)
        {
            var table = new Averagines();
            table.InitializeTable("test", 2000, 1000);
            table.AddAveragineElements();
            table.CreateTable(options);
            return table;
        }

        private static double SecondLargest(AveragineEntry entry) =>
            Enumerable.Range(0, entry.NumberOfEntries).Select(entry.GetIntensity).OrderByDescending(x => x).ElementAt(1);
    }
}
