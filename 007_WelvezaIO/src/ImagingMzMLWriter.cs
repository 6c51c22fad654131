/*
 * Writes an imaging mass spectrometry dataset as two outputs: an XML metadata document in the
 * mzML/imzML layout and a binary stream holding the numeric arrays. The public Write entry point
 * opens both writers, emits the root element and the controlled-vocabulary list, and then writes a
 * random GUID as the first 16 bytes of the binary stream. WriteImagingData appends one shared mass
 * array followed by every pixel's intensities. It then rewinds the binary stream, hashes it with
 * SHA-1, and passes the recorded byte offsets, the GUID and the hash to WriteFileDescription,
 * which writes the remaining metadata sections and the per-pixel spectrum list. Because the XML
 * reports the hash and offsets, the binary data is complete before any spectrum element is
 * written.
 */
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;


namespace Welveza.IO;

/// <summary>
/// This class writes imzML files based on the specifications 1.0.0 available from http://imzml.org
/// </summary>
public class ImagingMzMLWriter
{
    /// <summary>
    /// Writes an image dataset to an imzML file.
    /// </summary>
    /// <param name="datasets">Image dataset.</param>
    /// <param name="metaDataFileStream">Output stream of the .imzml (metadata section).</param>
    /// <param name="spectralStream">Output stream of the .ibd (binary spectral data file).</param>
    public void Write(ImageDatasetsCollection datasets, Stream metaDataFileStream, Stream spectralStream)
    {
        // A new GUID on each call ties this metadata to this binary output. The same value becomes
        // the first 16 bytes of the binary stream and the "universally unique identifier" cvParam,
        // so two calls never produce identical outputs.
        Guid uniqueGUID = Guid.NewGuid();

        // With CloseOutput false, disposing the XmlWriter leaves the caller's stream open. The
        // chosen encoding is the one named in the XML declaration. With CheckCharacters off,
        // attribute text such as the source file name is not checked against XML character rules.
        XmlWriterSettings xmlWriterSettings = new()
        {
            CheckCharacters = false,
            CloseOutput = false,
            Encoding = Encoding.GetEncoding("iso-8859-1"),
            Indent = true,
            NewLineOnAttributes = false,
            OmitXmlDeclaration = false,
            ConformanceLevel = ConformanceLevel.Document
        };

        // Ending this block disposes and flushes both writers. Neither writer closes its
        // underlying stream (CloseOutput false, leaveOpen true), so the caller still owns both
        // streams and must dispose them.
        using (XmlWriter xmlWriter = XmlWriter.Create(metaDataFileStream, xmlWriterSettings))
        using (BinaryWriter binaryWriter = new(spectralStream, Encoding.UTF8, true))
        {
            xmlWriter.WriteStartDocument();
            xmlWriter.WriteStartElement("mzML", "http://psi.hupo.org/ms/mzml");
            // This repeats the namespace passed to WriteStartElement. XmlWriter accepts the
            // explicit xmlns attribute only because the two values match, so a change to one must
            // be made to the other.
            xmlWriter.WriteAttributeString("xmlns", "http://psi.hupo.org/ms/mzml");
            xmlWriter.WriteAttributeString("xmlns", "xsi", null, "http://www.w3.org/2001/XMLSchema-instance");
            xmlWriter.WriteAttributeString("xsi", "schemaLocation", null, "http://psi.hupo.org/ms/mzml http://psidev.info/files/ms/mzML/xsd/mzML1.1.0_idx.xsd");
            xmlWriter.WriteAttributeString("version", "1.1");

            // The cvList comes first because every later cvParam refers to its ids MS, UO and IMS
            // through cvRef or unitCvRef.
            WriteCVList(xmlWriter);

            // The GUID is written in Guid.ToByteArray order before WriteImagingData reads the
            // stream position. For a stream that starts empty at position 0, the mass array
            // therefore begins at byte offset 16.
            binaryWriter.Write(uniqueGUID.ToByteArray());

            // On return, all binary data and every XML section inside the root have been written.
            // Only the root element is left to close.
            WriteImagingData(datasets, xmlWriter, binaryWriter, uniqueGUID);

            // WriteFullEndElement closes the mzML root with an explicit end tag, and
            // WriteEndDocument closes anything still open.
            xmlWriter.WriteFullEndElement();
            xmlWriter.WriteEndDocument();
        }
    }

    /// <summary>
    /// Writes an image dataset to an imzML file.
    /// </summary>
    /// <param name="datasets">Image dataset.</param>
    /// <param name="metaDataFile">Path and file name of the .imzml (metadata section).</param>
    /// <param name="spectralFile">Path and file name of the .ibd (binary spectral data file).</param>
    public void Write(ImageDatasetsCollection datasets, string metaDataFile, string spectralFile)
    {
        // FileMode.Create truncates an existing file. A FileStream opened with only a mode has
        // read and write access and can seek, which WriteImagingData needs when it rewinds the
        // spectral file to hash it.
        using (Stream outputMetaDataStream = new FileStream(metaDataFile, FileMode.Create))
        using (Stream outputSpectralStream = new FileStream(spectralFile, FileMode.Create))
        {
            // The stream overload leaves both streams open, so these using blocks close the files
            // after it returns.
            Write(datasets, outputMetaDataStream, outputSpectralStream);
        }
    }

    /// <summary>
    /// Formats the bytes in the order given. For guid.ToByteArray() the text follows the byte
    /// layout stored in the binary file, not the digit order of Guid.ToString().
    /// </summary>
    private string ToHexString(byte[] bytes)
    {
        // The capacity is two digits per byte plus four dashes: exactly 36 characters for a
        // 16-byte GUID. Longer arrays still get only four dashes, because the switch matches only
        // indices 3 to 9.
        StringBuilder string_builder = new(bytes.Length * 2 + 4);

        for (int i = 0; i < bytes.Length; i++)
        {
            // The "x2" format pads to two lowercase digits, so a byte of 10 becomes "0a".
            string_builder.AppendFormat("{0:x2}", bytes[i]);

            // A dash is appended after the bytes at index 3, 5, 7 and 9, giving the 8-4-4-4-12
            // digit groups. Each byte itself is written as two lowercase hex digits.
            switch (i)
            {
                case 3:
                case 5:
                case 7:
                case 9:
                    string_builder.Append('-');
                    break;
            }
        }

        return string_builder.ToString();
    }

    /// <summary>
    /// Writes the "cvList".
    /// </summary>
    private void WriteCVList(XmlWriter xmlWriter)
    {
        xmlWriter.WriteStartElement("cvList");
        xmlWriter.WriteAttributeString("count", "3");

        xmlWriter.WriteStartElement("cv");
        xmlWriter.WriteAttributeString("id", "MS");
        xmlWriter.WriteAttributeString("fullName", "Proteomics Standards Initiative Mass Spectrometry Ontology");
        xmlWriter.WriteAttributeString("version", "1.3.1");
        xmlWriter.WriteAttributeString("URI", "http://psidev.info/ms/mzML/psi-ms.obo");
        xmlWriter.WriteEndElement();

        xmlWriter.WriteStartElement("cv");
        xmlWriter.WriteAttributeString("id", "UO");
        xmlWriter.WriteAttributeString("fullName", "Unit Ontology");
        xmlWriter.WriteAttributeString("version", "1.15");
        xmlWriter.WriteAttributeString("URI", "http://obo.cvs.sourceforge.net/obo/obo/ontology/phenotype/unit.obo");
        xmlWriter.WriteEndElement();

        xmlWriter.WriteStartElement("cv");
        xmlWriter.WriteAttributeString("id", "IMS");
        xmlWriter.WriteAttributeString("fullName", "Imaging MS Ontology");
        xmlWriter.WriteAttributeString("version", "1.0");
        xmlWriter.WriteAttributeString("URI", "http://www.maldi-msi.org/download/imzml/imagingMS.obo");
        xmlWriter.WriteEndElement();

        xmlWriter.WriteEndElement();
    }

    /// <summary>
    /// Writes the whole document.
    /// </summary>
    private void WriteImagingData(ImageDatasetsCollection dataSets, XmlWriter metaDataWriter, BinaryWriter spectralWriter, Guid guid)
    {
        // This is an absolute position in the stream, taken before any mass is written. It is the
        // offset every spectrum later reports for its m/z array.
        long massArrayOffset = spectralWriter.BaseStream.Position;

        foreach (SingleImageData image_data in dataSets.ImageDatas)
            spectralWriter.Write(image_data.Mass);

        // This is the mass offset plus one 8-byte value per image data. For example, 4 image datas
        // after a 16-byte GUID give 16 + 4 × 8 = 48.
        long intensityArrayOffset = spectralWriter.BaseStream.Position;

        // Rows outer, columns inner and image datas innermost makes each pixel's values
        // contiguous. WriteSpectrumList computes offsets in this same order, so the two loops must
        // change together. Intensities are indexed [row, column], that is [j, i].
        for (int j = 0; j < dataSets.YDimensionLength; j++)
            for (int i = 0; i < dataSets.XDimensionLength; i++)
                foreach (SingleImageData image_data in dataSets.ImageDatas)
                    spectralWriter.Write(image_data.Intensities[j, i]);

        // Flushing before Position is moved makes sure every value has reached the stream before
        // it is read back for the hash.
        spectralWriter.Flush();
        spectralWriter.BaseStream.Flush();

        // Rewinding requires a seekable stream. ComputeHash then reads through to the end, which
        // leaves the position at the end of the data.
        spectralWriter.BaseStream.Position = 0; // reset steam to the beginning to calculate hash value

        // The digest covers every byte from the start of the stream: the GUID, the mass array and
        // all intensities.
        byte[] hash = SHA1.Create().ComputeHash(spectralWriter.BaseStream);
        StringBuilder sha1Hash = new();

        foreach (byte b in hash)
        {
            // "X2" gives uppercase digits, so the 20-byte digest becomes a 40-character string.
            // The GUID text, by contrast, is lowercase.
            sha1Hash.Append(b.ToString("X2"));
        }

        // This call comes only after hashing, because the fileContent section written there
        // carries the digest.
        WriteFileDescription(dataSets, metaDataWriter, guid, sha1Hash.ToString(), massArrayOffset, intensityArrayOffset);
    }

    /// <summary>
    /// Writes the metadata sections that sit between cvList and run, in the order fixed here, and
    /// then the run. Ids written here, such as "spectrum1", "scan1", "mzArray", "intensityArray",
    /// "sample1", "sf1", "instrument configuration" and "data processing", are referenced by plain
    /// strings in WriteRun and WriteSpectrumList. Renaming one side requires renaming the other.
    /// </summary>
    private void WriteFileDescription(ImageDatasetsCollection dataset, XmlWriter xmlWriter, Guid guid, string sha1Hash, long massArrayOffset, long intensityArrayOffset)
    {
        xmlWriter.WriteStartElement("fileDescription");

        xmlWriter.WriteStartElement("fileContent");

        // WriteCVParams opens no element of its own; its cvParams land directly inside the
        // fileContent element opened above.
        WriteCVParams(xmlWriter, guid, sha1Hash);

        xmlWriter.WriteStartElement("cvParam");
        xmlWriter.WriteAttributeString("cvRef", "MS");
        xmlWriter.WriteAttributeString("accession", "MS:1000127");
        xmlWriter.WriteAttributeString("name", "centroid spectrum");
        xmlWriter.WriteAttributeString("value", string.Empty);
        xmlWriter.WriteEndElement();

        // This closes fileContent, so the sourceFileList goes inside fileDescription. The end
        // element that follows it closes fileDescription.
        xmlWriter.WriteEndElement();
        // The run's defaultSourceFileRef names the "sf1" source file written here.
        WriteSourceFile(dataset, xmlWriter);
        xmlWriter.WriteEndElement();

        xmlWriter.WriteStartElement("referenceableParamGroupList");
        // The count "4" matches the four group writers called below and must be kept in step with
        // them by hand.
        xmlWriter.WriteAttributeString("count", "4");

        WriteMzRef(xmlWriter);
        WriteIntRef(xmlWriter);
        WriteScanRef(xmlWriter);
        WriteSpectrumRef(xmlWriter);

        xmlWriter.WriteEndElement();

        WriteSampleList(xmlWriter);

        WriteSoftwareList(xmlWriter);

        WriteScanSettingsList(dataset, xmlWriter);

        // The id "instrument configuration" is referenced by the run's
        // defaultInstrumentConfigurationRef and by each scan's instrumentConfigurationRef.
        xmlWriter.WriteStartElement("instrumentConfigurationList");
        xmlWriter.WriteAttributeString("count", "1");
        xmlWriter.WriteStartElement("instrumentConfiguration");
        xmlWriter.WriteAttributeString("id", "instrument configuration");
        xmlWriter.WriteEndElement();
        xmlWriter.WriteEndElement();

        // The id "data processing" is referenced by the spectrumList's defaultDataProcessingRef.
        xmlWriter.WriteStartElement("dataProcessingList");
        xmlWriter.WriteAttributeString("count", "0");
        xmlWriter.WriteStartElement("dataProcessing");
        xmlWriter.WriteAttributeString("id", "data processing");
        xmlWriter.WriteEndElement();
        xmlWriter.WriteEndElement();

        // The run is written last, still inside the mzML root opened by Write.
        WriteRun(dataset, xmlWriter, massArrayOffset, intensityArrayOffset);
    }

    private void WriteRun(ImageDatasetsCollection dataset, XmlWriter xmlWriter, long massArrayOffset, long intensityArrayOffset)
    {
        // The run's attributes reference ids defined earlier: "sf1" from WriteSourceFile and
        // "sample1" from WriteSampleList.
        xmlWriter.WriteStartElement("run");
        xmlWriter.WriteAttributeString("defaultInstrumentConfigurationRef", "instrument configuration");
        xmlWriter.WriteAttributeString("defaultSourceFileRef", "sf1");
        xmlWriter.WriteAttributeString("id", "Experiment01");
        xmlWriter.WriteAttributeString("sampleRef", "sample1");
        // The timestamp is local time without a zone offset, given to the second with a literal
        // 'T' between date and time.
        xmlWriter.WriteAttributeString("startTimeStamp", DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss"));

        WriteSpectrumList(dataset, xmlWriter, massArrayOffset, intensityArrayOffset);

        xmlWriter.WriteEndElement();
    }

    /// <summary>
    /// Describes the acquisition pattern with fixed cvParams and the image grid with values taken
    /// from the dataset. The pixel counts written here are the same bounds WriteSpectrumList loops
    /// over, so the largest position x or y written there equals the matching count here.
    /// </summary>
    private static void WriteScanSettingsList(ImageDatasetsCollection dataset, XmlWriter xmlWriter)
    {
        xmlWriter.WriteStartElement("scanSettingsList");
        xmlWriter.WriteAttributeString("count", "1");
        xmlWriter.WriteStartElement("scanSettings");
        xmlWriter.WriteAttributeString("id", "scansettings1");

        xmlWriter.WriteStartElement("cvParam");
        xmlWriter.WriteAttributeString("cvRef", "IMS");
        xmlWriter.WriteAttributeString("accession", "IMS:1000401");
        xmlWriter.WriteAttributeString("name", "top down");
        xmlWriter.WriteAttributeString("value", string.Empty);
        xmlWriter.WriteEndElement();

        xmlWriter.WriteStartElement("cvParam");
        xmlWriter.WriteAttributeString("cvRef", "IMS");
        xmlWriter.WriteAttributeString("accession", "IMS:1000410");
        xmlWriter.WriteAttributeString("name", "flyback");
        xmlWriter.WriteAttributeString("value", string.Empty);
        xmlWriter.WriteEndElement();

        xmlWriter.WriteStartElement("cvParam");
        xmlWriter.WriteAttributeString("cvRef", "IMS");
        xmlWriter.WriteAttributeString("accession", "IMS:1000480");
        xmlWriter.WriteAttributeString("name", "horizontal line scan");
        xmlWriter.WriteAttributeString("value", string.Empty);
        xmlWriter.WriteEndElement();

        xmlWriter.WriteStartElement("cvParam");
        xmlWriter.WriteAttributeString("cvRef", "IMS");
        xmlWriter.WriteAttributeString("accession", "IMS:1000042");
        xmlWriter.WriteAttributeString("name", "max count of pixel x");
        // InvariantCulture keeps the digits free of culture-specific formatting.
        xmlWriter.WriteAttributeString("value", dataset.XDimensionLength.ToString(CultureInfo.InvariantCulture));
        xmlWriter.WriteEndElement();

        xmlWriter.WriteStartElement("cvParam");
        xmlWriter.WriteAttributeString("cvRef", "IMS");
        xmlWriter.WriteAttributeString("accession", "IMS:1000043");
        xmlWriter.WriteAttributeString("name", "max count of pixel y");
        xmlWriter.WriteAttributeString("value", dataset.YDimensionLength.ToString(CultureInfo.InvariantCulture));
        xmlWriter.WriteEndElement();

        xmlWriter.WriteStartElement("cvParam");
        xmlWriter.WriteAttributeString("cvRef", "IMS");
        xmlWriter.WriteAttributeString("accession", "IMS:1000046");
        xmlWriter.WriteAttributeString("name", "pixel size x");
        // InvariantCulture makes the decimal separator always '.', whatever culture the machine
        // uses. The unit is fixed as micrometer, so the dataset's pixel sizes are written as they
        // are and labelled with that unit.
        xmlWriter.WriteAttributeString("value", dataset.XPixelSize.ToString(CultureInfo.InvariantCulture));
        xmlWriter.WriteAttributeString("unitCvRef", "UO");
        xmlWriter.WriteAttributeString("unitAccession", "UO:0000017");
        xmlWriter.WriteAttributeString("unitName", "micrometer");
        xmlWriter.WriteEndElement();

        xmlWriter.WriteStartElement("cvParam");
        xmlWriter.WriteAttributeString("cvRef", "IMS");
        xmlWriter.WriteAttributeString("accession", "IMS:1000047");
        xmlWriter.WriteAttributeString("name", "pixel size y");
        xmlWriter.WriteAttributeString("value", dataset.YPixelSize.ToString(CultureInfo.InvariantCulture));
        xmlWriter.WriteAttributeString("unitCvRef", "UO");
        xmlWriter.WriteAttributeString("unitAccession", "UO:0000017");
        xmlWriter.WriteAttributeString("unitName", "micrometer");
        xmlWriter.WriteEndElement();

        xmlWriter.WriteEndElement();
        xmlWriter.WriteEndElement();
    }

    /// <summary>
    /// Writes an empty software list with a count of 0.
    /// </summary>
    private static void WriteSoftwareList(XmlWriter xmlWriter)
    {
        xmlWriter.WriteStartElement("softwareList");
        xmlWriter.WriteAttributeString("count", "0");
        xmlWriter.WriteEndElement();
    }

    /// <summary>
    /// The sample id "sample1" is what the run's sampleRef points to.
    /// </summary>
    private static void WriteSampleList(XmlWriter xmlWriter)
    {
        xmlWriter.WriteStartElement("sampleList");
        xmlWriter.WriteAttributeString("count", "1");
        xmlWriter.WriteStartElement("sample");
        xmlWriter.WriteAttributeString("id", "sample1");
        xmlWriter.WriteAttributeString("name", "sample1");

        xmlWriter.WriteStartElement("cvParam");
        xmlWriter.WriteAttributeString("cvRef", "MS");
        xmlWriter.WriteAttributeString("accession", "MS:1000001");
        xmlWriter.WriteAttributeString("name", "sample number");
        xmlWriter.WriteAttributeString("value", "1");
        xmlWriter.WriteEndElement();

        xmlWriter.WriteEndElement();
        xmlWriter.WriteEndElement();
    }

    /// <summary>
    /// The group "spectrum1" is referenced by every spectrum element, so these four cvParams apply
    /// to each pixel's spectrum.
    /// </summary>
    private static void WriteSpectrumRef(XmlWriter xmlWriter)
    {
        xmlWriter.WriteStartElement("referenceableParamGroup");
        xmlWriter.WriteAttributeString("id", "spectrum1");

        xmlWriter.WriteStartElement("cvParam");
        xmlWriter.WriteAttributeString("cvRef", "MS");
        xmlWriter.WriteAttributeString("accession", "MS:1000579");
        xmlWriter.WriteAttributeString("name", "MS1 spectrum");
        xmlWriter.WriteAttributeString("value", string.Empty);
        xmlWriter.WriteEndElement();

        xmlWriter.WriteStartElement("cvParam");
        xmlWriter.WriteAttributeString("cvRef", "MS");
        xmlWriter.WriteAttributeString("accession", "MS:1000511");
        xmlWriter.WriteAttributeString("name", "ms level");
        xmlWriter.WriteAttributeString("value", "1");
        xmlWriter.WriteEndElement();

        xmlWriter.WriteStartElement("cvParam");
        xmlWriter.WriteAttributeString("cvRef", "MS");
        xmlWriter.WriteAttributeString("accession", "MS:1000128");
        xmlWriter.WriteAttributeString("name", "profile spectrum");
        xmlWriter.WriteAttributeString("value", string.Empty);
        xmlWriter.WriteEndElement();

        xmlWriter.WriteStartElement("cvParam");
        xmlWriter.WriteAttributeString("cvRef", "MS");
        xmlWriter.WriteAttributeString("accession", "MS:1000130");
        xmlWriter.WriteAttributeString("name", "positive scan");
        xmlWriter.WriteAttributeString("value", string.Empty);
        xmlWriter.WriteEndElement();

        xmlWriter.WriteEndElement();
    }

    /// <summary>
    /// The group "scan1" is referenced by the scan element inside every spectrum.
    /// </summary>
    private static void WriteScanRef(XmlWriter xmlWriter)
    {
        xmlWriter.WriteStartElement("referenceableParamGroup");
        xmlWriter.WriteAttributeString("id", "scan1");

        xmlWriter.WriteStartElement("cvParam");
        xmlWriter.WriteAttributeString("cvRef", "MS");
        xmlWriter.WriteAttributeString("accession", "MS:1000093");
        xmlWriter.WriteAttributeString("name", "increasing m/z scan");
        xmlWriter.WriteAttributeString("value", string.Empty);
        xmlWriter.WriteEndElement();

        xmlWriter.WriteStartElement("cvParam");
        xmlWriter.WriteAttributeString("cvRef", "MS");
        xmlWriter.WriteAttributeString("accession", "MS:1000095");
        xmlWriter.WriteAttributeString("name", "linear");
        xmlWriter.WriteAttributeString("value", string.Empty);
        xmlWriter.WriteEndElement();

        xmlWriter.WriteStartElement("cvParam");
        xmlWriter.WriteAttributeString("cvRef", "MS");
        xmlWriter.WriteAttributeString("accession", "MS:1000512");
        xmlWriter.WriteAttributeString("name", "filter string");
        xmlWriter.WriteAttributeString("value", string.Empty);
        xmlWriter.WriteEndElement();

        xmlWriter.WriteEndElement();
    }

    /// <summary>
    /// "external data" true tells readers the values live in the binary output rather than in the
    /// XML. "64-bit float" must agree with the 8-byte size that WriteSpectrumList assumes for each
    /// value.
    /// </summary>
    private static void WriteIntRef(XmlWriter xmlWriter)
    {
        xmlWriter.WriteStartElement("referenceableParamGroup");
        xmlWriter.WriteAttributeString("id", "intensityArray");

        xmlWriter.WriteStartElement("cvParam");
        xmlWriter.WriteAttributeString("cvRef", "MS");
        xmlWriter.WriteAttributeString("accession", "MS:1000576");
        xmlWriter.WriteAttributeString("name", "no compression");
        xmlWriter.WriteAttributeString("value", string.Empty);
        xmlWriter.WriteEndElement();

        xmlWriter.WriteStartElement("cvParam");
        xmlWriter.WriteAttributeString("cvRef", "MS");
        xmlWriter.WriteAttributeString("accession", "MS:1000515");
        xmlWriter.WriteAttributeString("name", "intensity array");
        xmlWriter.WriteAttributeString("value", string.Empty);
        xmlWriter.WriteAttributeString("unitCvRef", "MS");
        xmlWriter.WriteAttributeString("unitAccession", "MS:1000131");
        xmlWriter.WriteAttributeString("unitName", "number of counts");
        xmlWriter.WriteEndElement();

        xmlWriter.WriteStartElement("cvParam");
        xmlWriter.WriteAttributeString("cvRef", "IMS");
        xmlWriter.WriteAttributeString("accession", "IMS:1000101");
        xmlWriter.WriteAttributeString("name", "external data");
        xmlWriter.WriteAttributeString("value", "true");
        xmlWriter.WriteEndElement();

        xmlWriter.WriteStartElement("cvParam");
        xmlWriter.WriteAttributeString("cvRef", "MS");
        xmlWriter.WriteAttributeString("accession", "MS:1000523");
        xmlWriter.WriteAttributeString("name", "64-bit float");
        xmlWriter.WriteAttributeString("value", string.Empty);
        xmlWriter.WriteEndElement();

        xmlWriter.WriteEndElement();
    }

    /// <summary>
    /// This group mirrors the intensity group for the m/z array. It is referenced as "mzArray" by
    /// the first binaryDataArray of each spectrum.
    /// </summary>
    private static void WriteMzRef(XmlWriter xmlWriter)
    {
        xmlWriter.WriteStartElement("referenceableParamGroup");
        xmlWriter.WriteAttributeString("id", "mzArray");

        xmlWriter.WriteStartElement("cvParam");
        xmlWriter.WriteAttributeString("cvRef", "MS");
        xmlWriter.WriteAttributeString("accession", "MS:1000576");
        xmlWriter.WriteAttributeString("name", "no compression");
        xmlWriter.WriteAttributeString("value", string.Empty);
        xmlWriter.WriteEndElement();

        xmlWriter.WriteStartElement("cvParam");
        xmlWriter.WriteAttributeString("cvRef", "MS");
        xmlWriter.WriteAttributeString("accession", "MS:1000514");
        xmlWriter.WriteAttributeString("name", "m/z array");
        xmlWriter.WriteAttributeString("value", string.Empty);
        xmlWriter.WriteAttributeString("unitCvRef", "MS");
        xmlWriter.WriteAttributeString("unitAccession", "MS:1000040");
        xmlWriter.WriteAttributeString("unitName", "m/z");
        xmlWriter.WriteEndElement();

        xmlWriter.WriteStartElement("cvParam");
        xmlWriter.WriteAttributeString("cvRef", "IMS");
        xmlWriter.WriteAttributeString("accession", "IMS:1000101");
        xmlWriter.WriteAttributeString("name", "external data");
        xmlWriter.WriteAttributeString("value", "true");
        xmlWriter.WriteEndElement();

        xmlWriter.WriteStartElement("cvParam");
        xmlWriter.WriteAttributeString("cvRef", "MS");
        xmlWriter.WriteAttributeString("accession", "MS:1000523");
        xmlWriter.WriteAttributeString("name", "64-bit float");
        xmlWriter.WriteAttributeString("value", string.Empty);
        xmlWriter.WriteEndElement();

        xmlWriter.WriteEndElement();

    }

    /// <summary>
    /// Writes five cvParams into the already open fileContent element. The GUID goes out as
    /// lowercase, dashed hex in ToByteArray byte order, and the SHA-1 digest as the uppercase hex
    /// string built by WriteImagingData.
    /// </summary>
    private void WriteCVParams(XmlWriter xmlWriter, Guid guid, string sha1Hash)
    {
        xmlWriter.WriteStartElement("cvParam");
        xmlWriter.WriteAttributeString("cvRef", "MS");
        xmlWriter.WriteAttributeString("accession", "MS:1000579");
        xmlWriter.WriteAttributeString("name", "MS1 spectrum");
        xmlWriter.WriteAttributeString("value", string.Empty);
        xmlWriter.WriteEndElement();

        xmlWriter.WriteStartElement("cvParam");
        xmlWriter.WriteAttributeString("cvRef", "MS");
        xmlWriter.WriteAttributeString("accession", "MS:1000128");
        xmlWriter.WriteAttributeString("name", "profile spectrum");
        xmlWriter.WriteAttributeString("value", string.Empty);
        xmlWriter.WriteEndElement();

        xmlWriter.WriteStartElement("cvParam");
        xmlWriter.WriteAttributeString("cvRef", "IMS");
        xmlWriter.WriteAttributeString("accession", "IMS:1000080");
        xmlWriter.WriteAttributeString("name", "universally unique identifier");
        // As an example, a GUID whose ToString() is "00112233-4455-6677-8899-aabbccddeeff" comes
        // out as "33221100-5544-7766-8899-aabbccddeeff". That text matches the 16 bytes at the
        // start of the binary output.
        string hex_string = ToHexString(guid.ToByteArray());
        Console.WriteLine(hex_string);
        xmlWriter.WriteAttributeString("value", hex_string);
        xmlWriter.WriteEndElement();

        xmlWriter.WriteStartElement("cvParam");
        xmlWriter.WriteAttributeString("cvRef", "IMS");
        xmlWriter.WriteAttributeString("accession", "IMS:1000091");
        xmlWriter.WriteAttributeString("name", "ibd SHA-1");
        xmlWriter.WriteAttributeString("value", sha1Hash);
        xmlWriter.WriteEndElement();

        xmlWriter.WriteStartElement("cvParam");
        xmlWriter.WriteAttributeString("cvRef", "IMS");
        // "continuous" matches the layout in which every spectrum points to the same shared mass
        // array offset.
        xmlWriter.WriteAttributeString("accession", "IMS:1000030");
        xmlWriter.WriteAttributeString("name", "continuous");
        xmlWriter.WriteAttributeString("value", string.Empty);
        xmlWriter.WriteEndElement();
    }

    /// <summary>
    /// Writes a single source file entry with id "sf1", whose name and location are copied from the
    /// dataset. Its SHA-1 cvParam is written with an empty value.
    /// </summary>
    private static void WriteSourceFile(ImageDatasetsCollection dataset, XmlWriter xmlWriter)
    {
        xmlWriter.WriteStartElement("sourceFileList");
        xmlWriter.WriteAttributeString("count", "1");
        xmlWriter.WriteStartElement("sourceFile");
        xmlWriter.WriteAttributeString("id", "sf1");
        xmlWriter.WriteAttributeString("name", dataset.SourceFileName);
        xmlWriter.WriteAttributeString("location", dataset.SourceFileLocation);
        xmlWriter.WriteStartElement("cvParam");
        xmlWriter.WriteAttributeString("cvRef", "MS");
        xmlWriter.WriteAttributeString("accession", "MS:1000563");
        xmlWriter.WriteAttributeString("name", "Brimerel RAW file");
        xmlWriter.WriteAttributeString("value", string.Empty);
        xmlWriter.WriteEndElement();
        xmlWriter.WriteStartElement("cvParam");
        xmlWriter.WriteAttributeString("cvRef", "MS");
        xmlWriter.WriteAttributeString("accession", "MS:1000569");
        xmlWriter.WriteAttributeString("name", "SHA-1");
        xmlWriter.WriteAttributeString("value", string.Empty);
        xmlWriter.WriteEndElement();
        xmlWriter.WriteEndElement();
        xmlWriter.WriteEndElement();
    }

    /// <summary>
    /// Writes one spectrum per pixel in row-major order. Each spectrum records where its two arrays
    /// sit in the binary output; no array values are written into the XML.
    /// </summary>
    private void WriteSpectrumList(ImageDatasetsCollection dataset, XmlWriter xmlWriter, long massArrayOffset, long intensityArrayOffset)
    {
        // The spectrum count is the number of pixels; a grid 3 wide and 2 high gives 6.
        int count = dataset.XDimensionLength * dataset.YDimensionLength;

        // This is 8 bytes, the size matching the "64-bit float" declared in both array groups.
        int doubleSize = sizeof(Double);

        xmlWriter.WriteStartElement("spectrumList");
        xmlWriter.WriteAttributeString("count", count.ToString(CultureInfo.InvariantCulture));
        xmlWriter.WriteAttributeString("defaultDataProcessingRef", "data processing");

        // The number of image datas equals both the length of the shared mass array and the number
        // of intensity values per pixel.
        int dataLength = dataset.ImageDatas.Count;

        for (int j = 0; j < dataset.YDimensionLength; j++)
        {
            for (int i = 0; i < dataset.XDimensionLength; i++)
            {
                // The id is 1-based and the index 0-based. With a width of 3, row j = 1 and column
                // i = 2 give 1 × 3 + 1 + 2 = 6, so the id is "Scan=6" and the index is 5.
                int spectrumIndex = j * dataset.XDimensionLength + 1 + i;

                xmlWriter.WriteStartElement("spectrum");
                xmlWriter.WriteAttributeString("id", "Scan=" + spectrumIndex.ToString(CultureInfo.InvariantCulture));
                // The array length and encodedLength are written as 0 and the binary elements are
                // left empty. Readers take the real sizes from the external length cvParams.
                xmlWriter.WriteAttributeString("defaultArrayLength", "0");
                xmlWriter.WriteAttributeString("index", (spectrumIndex - 1).ToString(CultureInfo.InvariantCulture));

                xmlWriter.WriteStartElement("referenceableParamGroupRef");
                xmlWriter.WriteAttributeString("ref", "spectrum1");
                xmlWriter.WriteEndElement();

                xmlWriter.WriteStartElement("scanList");
                xmlWriter.WriteAttributeString("count", "1");

                xmlWriter.WriteStartElement("cvParam");
                xmlWriter.WriteAttributeString("cvRef", "MS");
                xmlWriter.WriteAttributeString("accession", "MS:1000795");
                xmlWriter.WriteAttributeString("name", "no combination");
                xmlWriter.WriteAttributeString("value", string.Empty);
                xmlWriter.WriteEndElement();

                xmlWriter.WriteStartElement("scan");
                xmlWriter.WriteAttributeString("instrumentConfigurationRef", "instrument configuration");

                xmlWriter.WriteStartElement("referenceableParamGroupRef");
                xmlWriter.WriteAttributeString("ref", "scan1");
                xmlWriter.WriteEndElement();


                xmlWriter.WriteStartElement("cvParam");
                xmlWriter.WriteAttributeString("cvRef", "IMS");
                xmlWriter.WriteAttributeString("accession", "IMS:1000050");
                xmlWriter.WriteAttributeString("name", "position x");
                // Pixel positions are 1-based: column index i = 0 is written as position x 1.
                xmlWriter.WriteAttributeString("value", (i + 1).ToString(CultureInfo.InvariantCulture));
                xmlWriter.WriteEndElement();

                xmlWriter.WriteStartElement("cvParam");
                xmlWriter.WriteAttributeString("cvRef", "IMS");
                xmlWriter.WriteAttributeString("accession", "IMS:1000051");
                xmlWriter.WriteAttributeString("name", "position y");
                xmlWriter.WriteAttributeString("value", (j + 1).ToString(CultureInfo.InvariantCulture));
                xmlWriter.WriteEndElement();

                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();

                xmlWriter.WriteStartElement("binaryDataArrayList");
                xmlWriter.WriteAttributeString("count", "2");

                xmlWriter.WriteStartElement("binaryDataArray");
                xmlWriter.WriteAttributeString("encodedLength", "0");

                xmlWriter.WriteStartElement("referenceableParamGroupRef");
                xmlWriter.WriteAttributeString("ref", "mzArray");
                xmlWriter.WriteEndElement();

                xmlWriter.WriteStartElement("cvParam");
                xmlWriter.WriteAttributeString("cvRef", "IMS");
                xmlWriter.WriteAttributeString("accession", "IMS:1000103");
                xmlWriter.WriteAttributeString("name", "external array length");
                // Every spectrum reports the same m/z offset and length, because a single mass
                // array is shared by all pixels.
                xmlWriter.WriteAttributeString("value", dataLength.ToString(CultureInfo.InvariantCulture));
                xmlWriter.WriteEndElement();

                xmlWriter.WriteStartElement("cvParam");
                xmlWriter.WriteAttributeString("cvRef", "IMS");
                xmlWriter.WriteAttributeString("accession", "IMS:1000102");
                xmlWriter.WriteAttributeString("name", "external offset");
                xmlWriter.WriteAttributeString("value", massArrayOffset.ToString(CultureInfo.InvariantCulture));
                xmlWriter.WriteEndElement();

                xmlWriter.WriteStartElement("cvParam");
                xmlWriter.WriteAttributeString("cvRef", "IMS");
                xmlWriter.WriteAttributeString("accession", "IMS:1000104");
                xmlWriter.WriteAttributeString("name", "external encoded length");
                // The encoded length is in bytes: 4 image datas give 4 × 8 = 32.
                xmlWriter.WriteAttributeString("value", (dataLength * doubleSize).ToString(CultureInfo.InvariantCulture));
                xmlWriter.WriteEndElement();

                xmlWriter.WriteStartElement("binary");
                xmlWriter.WriteEndElement();

                xmlWriter.WriteEndElement();


                xmlWriter.WriteStartElement("binaryDataArray");
                xmlWriter.WriteAttributeString("encodedLength", "0");

                xmlWriter.WriteStartElement("referenceableParamGroupRef");
                xmlWriter.WriteAttributeString("ref", "intensityArray");
                xmlWriter.WriteEndElement();

                xmlWriter.WriteStartElement("cvParam");
                xmlWriter.WriteAttributeString("cvRef", "IMS");
                xmlWriter.WriteAttributeString("accession", "IMS:1000103");
                xmlWriter.WriteAttributeString("name", "external array length");
                xmlWriter.WriteAttributeString("value", dataLength.ToString(CultureInfo.InvariantCulture));
                xmlWriter.WriteEndElement();

                // This offset follows the pixel-major layout of WriteImagingData. With a width of
                // 3, 4 image datas and intensity data starting at 48, pixel j = 1, i = 1 starts at
                // 48 + (3 + 1) × 4 × 8 = 176. The multiplication by dataLength and doubleSize is
                // done in long arithmetic after the cast.
                long offset = intensityArrayOffset + ((long)(j * dataset.XDimensionLength) + i) * dataLength * doubleSize;

                xmlWriter.WriteStartElement("cvParam");
                xmlWriter.WriteAttributeString("cvRef", "IMS");
                xmlWriter.WriteAttributeString("accession", "IMS:1000102");
                xmlWriter.WriteAttributeString("name", "external offset");
                xmlWriter.WriteAttributeString("value", offset.ToString(CultureInfo.InvariantCulture));
                xmlWriter.WriteEndElement();

                xmlWriter.WriteStartElement("cvParam");
                xmlWriter.WriteAttributeString("cvRef", "IMS");
                xmlWriter.WriteAttributeString("accession", "IMS:1000104");
                xmlWriter.WriteAttributeString("name", "external encoded length");
                xmlWriter.WriteAttributeString("value", (dataLength * doubleSize).ToString(CultureInfo.InvariantCulture));
                xmlWriter.WriteEndElement();

                xmlWriter.WriteStartElement("binary");
                xmlWriter.WriteEndElement();

                xmlWriter.WriteEndElement();

                // These two end elements close binaryDataArrayList and then the spectrum.
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
            }
        }

        // This closes the spectrumList after every pixel's spectrum has been written.
        xmlWriter.WriteEndElement();
    }

    /// <summary>
    /// Swaps bytes 0↔3, 1↔2, 4↔5 and 6↔7 of ToByteArray's layout. This reverses the first three
    /// fields, so the bytes then follow the digit order of Guid.ToString(); the last eight bytes
    /// are unchanged.
    /// </summary>
    private byte[] GetLittleEndianGuid(Guid guid)
    {
        byte[] array = guid.ToByteArray();

        byte tmp;

        tmp = array[0];
        array[0] = array[3];
        array[3] = tmp;

        tmp = array[1];
        array[1] = array[2];
        array[2] = tmp;

        tmp = array[4];
        array[4] = array[5];
        array[5] = tmp;

        tmp = array[6];
        array[6] = array[7];
        array[7] = tmp;

        return array;
    }
}
