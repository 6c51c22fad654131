/*
 * Writes PCML 1.1 for a target and proteoform, TDValidate files with spectra, and an imzML/ibd
 * pair for image data, then checks each output by reading it back. The first two are read with
 * XmlSerializer into their generated types; imzML is read with XDocument and raw byte offsets. A
 * shared helper builds the same modified proteoform for the PCML and TDValidate tests, so the
 * location 4 asserted in both comes from its zero-based index 3. The fixed modification comes from
 * one provider loaded from embedded data.
 */
using System.Security.Cryptography;
using System.Xml.Linq;
using System.Xml.Serialization;
using Welveza.Biochemistry;
using Welveza.IO;
using Welveza.IO.Pcml;
using Welveza.IO.Pcml11;
using Welveza.IO.TDValidate;
using Welveza.MassSpectrometry;
using Welveza.Proteomics;
using Welveza.SpectralProcessing;
using Xunit;

namespace Welveza.IO.Tests;

public class XmlFormatTests
{
    /// <summary>
    /// Created once for the class; it is only used here to look up the fixed modification.
    /// </summary>
    static readonly ICoreInformationProvider Info = InMemoryCoreInformationProvider.CreateFromEmbedded();

    /// <summary>
    /// PEPSIDE with Unimod 1 on the N-terminus and RESID 37 at zero-based index 3, the S, which the
    /// writers store as location 4.
    /// </summary>
    static ChemicalProteoform Proteoform()
    {
        var proteoform = new ChemicalProteoform("PEPSIDE") { NTerminalModification = new ModificationIdentifier("Unimod", 1) };
        proteoform.AddModification(3, new ModificationIdentifier("RESID", 37));
        return proteoform;
    }

    /// <summary>
    /// Deserialises the whole file as T. XmlSerializer throws InvalidOperationException when the
    /// document does not match T's root, so a wrong format fails here instead of returning null.
    /// </summary>
    static T ReadBack<T>(string path)
    {
        using var stream = File.OpenRead(path);
        return (T)new XmlSerializer(typeof(T)).Deserialize(stream)!;
    }

    [Fact]
    public async Task Pcml_1_1_written_from_a_target_reads_back()
    {
        // Reuses the msalign sample, so the precursor mass, fragmentation method and fragments
        // checked below come from that text.
        var target = (await new MsalignReader().ParseText(TextFormatTests.Msalign)).Single();
        // The test asserts that this modification reads back with amino acid "C".
        var fixedMods = new List<IModification> { Info.GetModification(new ModificationIdentifier("Unimod", 4)) };
        var path = Path.GetTempFileName();
        try
        {
            new PcmlWriter().Write(path, target, Proteoform(), fixedMods);
            var pcs = ReadBack<pcsDataSet11>(path);

            var experiment = Assert.Single(pcs.experimentList);
            Assert.Equal(998.985, experiment.observations.precursor.mass);
            Assert.Equal("HCD", experiment.observations.fragmentList.fragmentationMethod);
            // Fragment ids are numbered 1 and 2 in input order, each paired with the mass from the
            // matching msalign line.
            Assert.Equal([(1u, 300.25), (2u, 450.5)], experiment.observations.fragmentList.fragment.Select(x => (x.id, x.mass)));
            Assert.Equal("PEPSIDE", experiment.hypothesis.sequence.Value);
            // Comes from the Unimod 1 N-terminal modification set in Proteoform().
            Assert.Equal(1, experiment.hypothesis.nTerminalModification.modificationID);
            // Locations are written one-based.
            var mod = Assert.Single(experiment.hypothesis.modificationList);
            Assert.Equal(("RESID", 37, 4), (mod.modificationSourceID, mod.modificationID, mod.locationIndex));
            // The proteoform carries no custom modifications, so the list is not written at all.
            Assert.Null(experiment.hypothesis.customModificationList);
            var fixedMod = Assert.Single(pcs.metadata.sampleProcessing.fixedModificationList);
            Assert.Equal(("Unimod", 4, "C"), (fixedMod.modificationSourceID, fixedMod.modificationID, fixedMod.aminoAcid));
            // No tolerance is set anywhere in this test's inputs, so the expected 10 comes from
            // the writer.
            Assert.Equal(10, pcs.metadata.instrument.fragmentTolerance.value);
        }
        finally { File.Delete(path); }
    }

    [Fact]
    public void TDValidate_file_reads_back_with_its_spectra()
    {
        // Both spectra are built directly from arrays. The profile one has zero-intensity points
        // on each side of its peak.
        var ms1 = new CentroidSpectrum([500.0, 500.5, 501.0], [10.0, 20.0, 5.0], null);
        var ms2 = new ProfileSpectrum([200.0, 200.01, 200.02], [0.0, 7.5, 0.0]);
        var path = Path.GetTempFileName();
        try
        {
            // Arguments in order: the precursor spectrum info, the fragment spectrum info, the
            // proteoform hypotheses and the user parameters.
            TDValidateUtility.WriteTDValidateFile(path,
                new TDValidateSpectrumInfo { Spectrum = ms1, ScanInfos = [new ScanInfo(11, 60.0)] },
                new TDValidateSpectrumInfo { Spectrum = ms2, FragmentationMethodId = "ETD", CalibrationPpm = 1.5 },
                [new TDValidateChemicalProteoformInfo(Proteoform(), "TST", "P99999")], [new("tolerance", "10 ppm")]);
            var data = ReadBack<pvsDataSet10>(path);

            Assert.Equal(("tolerance", "10 ppm"), (data.metadata.parameters.userParam[0].name, data.metadata.parameters.userParam[0].value));
            var experiment = Assert.Single(data.experimentList);
            var hypothesis = Assert.Single(experiment.hypothesisList).proteoform;
            // The UniProt id comes from the TDValidateChemicalProteoformInfo, and location 4 is
            // the one-based form of index 3.
            Assert.Equal(("P99999", "PEPSIDE", 4), (hypothesis.sequence.UniProtID, hypothesis.sequence.Value, hypothesis.modificationList.Single().locationIndex));

            // Observations follow the argument order: the precursor spectrum first, then the
            // fragment spectrum.
            var precursor = experiment.observationList[0].spectrum;
            // The ScanInfo's 60.0 is written as "60".
            Assert.Equal("60", precursor.scanList.scan.Single().cvParam.Single().value);
            // The spectrum is rebuilt from the stored arrays; for ms1 the centroid type and both
            // arrays survive.
            var read1 = precursor.GetSpectrum();
            Assert.IsAssignableFrom<ICentroidSpectrum>(read1);
            Assert.Equal(ms1.GetMz(), read1.GetMz());
            Assert.Equal(ms1.GetIntensity(), read1.GetIntensity());

            var fragment = experiment.observationList[1];
            Assert.Equal(1.5, fragment.calibrationOffset.value);
            // ETD is written as an activation cvParam with accession MS:1000598.
            Assert.Equal("MS:1000598", fragment.spectrum.precursorList.precursor.Single().activation.cvParam[0].accession);
            var read2 = fragment.spectrum.GetSpectrum();
            Assert.IsAssignableFrom<IProfileSpectrum>(read2);
            // For the profile spectrum only intensities are compared, including the zero flanks.
            Assert.Equal(ms2.GetIntensity(), read2.GetIntensity());
        }
        finally { File.Delete(path); }
    }

    [Fact]
    public void TDValidate_rejects_unknown_fragmentation_and_missing_source_file()
    {
        var ms = new CentroidSpectrum([500.0], [10.0], null);
        var path = Path.GetTempFileName();
        // The file is filled beforehand so the final check can tell whether either failed call
        // overwrote it.
        File.WriteAllText(path, "old");
        try
        {
            // "XYZ" is not a fragmentation method the writer accepts.
            Assert.Throws<TopDownException>(() => TDValidateUtility.WriteTDValidateFile(path,
                new TDValidateSpectrumInfo { Spectrum = ms }, new TDValidateSpectrumInfo { Spectrum = ms, FragmentationMethodId = "XYZ" },
                new TDValidateChemicalProteoformInfo(Proteoform())));
            // Here the precursor points to an instrument data file that does not exist, and no
            // fragment spectrum is given.
            Assert.Throws<TopDownException>(() => TDValidateUtility.WriteTDValidateFile(path,
                new TDValidateSpectrumInfo { Spectrum = ms, InstrumentDataPath = path + ".missing" }, null,
                new TDValidateChemicalProteoformInfo(Proteoform())));
            // Nothing is written when building the document fails.
            Assert.Equal("old", File.ReadAllText(path));
        }
        finally { File.Delete(path); }
    }

    [Fact]
    public void Imzml_pair_points_into_the_ibd_and_carries_its_hash()
    {
        // Two masses over a 2 x 2 grid, intensities[y, x].
        var images = new List<SingleImageData>
        {
            new(100.0, new double[,] { { 1, 2 }, { 3, 4 } }),
            new(200.0, new double[,] { { 5, 6 }, { 7, 8 } }),
        };
        var meta = new MemoryStream();
        var ibd = new MemoryStream();
        // The writer fills both streams in one call: XML metadata into meta and binary data into
        // ibd.
        new ImagingMzMLWriter().Write(new ImageDatasetsCollection(images, 2, 2, 10, 10, "run.raw", "C:/data"), meta, ibd);

        // The hash, the identifier and every offset below are checked against this single array,
        // which is 96 bytes for this input.
        var bytes = ibd.ToArray();
        // GUID, 2 masses, 4 pixels x 2 intensities, 8 bytes each.
        Assert.Equal(16 + 2 * 8 + 8 * 8, bytes.Length);
        // XDocument.Parse takes a string, so the bytes are decoded first; Latin1 maps each byte to
        // one character.
        var doc = XDocument.Parse(System.Text.Encoding.Latin1.GetString(meta.ToArray()));
        // Every element lookup must be qualified with this namespace, or Descendants finds
        // nothing.
        XNamespace ns = "http://psi.hupo.org/ms/mzml";
        // Returns the value of the first cvParam in document order, among all descendants, that
        // has the given accession. First throws if there is none.
        string Param(XElement e, string accession) => e.Descendants(ns + "cvParam").First(x => (string)x.Attribute("accession") == accession).Attribute("value")!.Value;

        var content = doc.Descendants(ns + "fileContent").Single();
        // Convert.ToHexString gives uppercase hex, so the written hash must use the same case to
        // be equal.
        Assert.Equal(Convert.ToHexString(SHA1.HashData(bytes)), Param(content, "IMS:1000091"));
        // The identifier is the first 16 bytes in file order, in 8-4-4-4-12 groups.
        Assert.Equal(new Guid(bytes.AsSpan(0, 16), bigEndian: true).ToString(), Param(content, "IMS:1000080"));
        Assert.Equal("run.raw", (string)doc.Descendants(ns + "sourceFile").Single().Attribute("name"));

        var spectra = doc.Descendants(ns + "spectrum").ToList();
        // One spectrum per pixel of the 2 x 2 grid.
        Assert.Equal(4, spectra.Count);
        // Pixel x=2, y=1 (Scan=2) holds the intensities 2 and 6.
        var arrays = spectra[1].Descendants(ns + "binaryDataArray").ToList();
        Assert.Equal("2", Param(spectra[1], "IMS:1000050"));
        // The second array's offset param gives a byte position in ibd; the two intensities for
        // this pixel are stored back to back from there.
        long offset = long.Parse(Param(arrays[1], "IMS:1000102"));
        Assert.Equal([2.0, 6.0], [BitConverter.ToDouble(bytes, (int)offset), BitConverter.ToDouble(bytes, (int)offset + 8)]);
        // The first array of the same spectrum starts at the first mass, 100.0. The byte count
        // above leaves room for only one copy of the two masses.
        Assert.Equal(100.0, BitConverter.ToDouble(bytes, int.Parse(Param(arrays[0], "IMS:1000102"))));
    }
}
