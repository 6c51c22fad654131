/*
 * Converts scan data from an instrument data file reader into an indexed mzML document.
 * ConvertToMzml drives the conversion. It streams the header sections, every spectrum and an
 * optional total-ion-current chromatogram through one MzmlWriter into a temporary ASCII file.
 * CreateIndexedMzml then wraps that file in an indexedmzML root and appends byte offsets for each
 * spectrum and chromatogram. The public Write* methods must be called in document order, because
 * each one only opens or closes elements on the shared XmlWriter. The spectrum index counter is
 * per writer, so one instance should produce exactly one document.
 */
using Welveza.MassSpectrometry;
using Welveza.SpectralProcessing;
using Welveza.Tools;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Schema;

namespace Welveza.IO.Mzml
{
    /// <summary>
    /// Wraps one XmlWriter and emits mzML elements onto it in call order. Callers are responsible
    /// for pairing each start-element method with its matching end-element method.
    /// </summary>
    public sealed class MzmlWriter : IDisposable
    {
        /// <summary>
        /// Namespace of both the mzML root and the indexedmzML wrapper root; the other elements are
        /// written without an explicit namespace.
        /// </summary>
        private const string mzml = "http://psi.hupo.org/ms/mzml";

        /// <summary>
        /// Created by the constructor and released by Dispose; every element and attribute passes
        /// through the private wrapper methods at the bottom of the class.
        /// </summary>
        private XmlWriter _writer;
        /// <summary>
        /// Zero-based position of the next spectrum. It advances only after a spectrum has been
        /// fully written, so scans skipped by the caller do not leave gaps in the index values.
        /// </summary>
        private int _spectrumIndex;

        /// <summary>
        /// The XmlWriter is created with default settings apart from encoding and indentation, so
        /// disposing it does not close the caller's stream.
        /// </summary>
        public MzmlWriter(Stream stream, Encoding encoding)
        {
            _writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = encoding, Indent = true });
        }

        /// <summary>
        /// Returns the peaks for one scan in the requested representation. Profile data is read
        /// directly. Centroid data is read directly when the file has it; if the reader throws
        /// NoCentroidSpectrumException, the profile data is centroided on the fly instead. Any
        /// other peak type throws. A null result from the reader is passed through, and callers
        /// treat it as a scan to skip.
        /// </summary>
        private static async Task<IMzSpectrum?> GetScanDataWithAutoCentroiding(IInstrumentDataFileReader fileReader, ICentroider? centroider, int scanNumber, PeakDataType peakDataType)
        {
            if (peakDataType == PeakDataType.Profile)
            {
                return await fileReader.GetProfileScanData(scanNumber);
            }
            else if (peakDataType == PeakDataType.Centroid)
            {
                try
                {
                    return await fileReader.GetCentroidScanData(scanNumber);
                }
                catch (NoCentroidSpectrumException)
                {
                    // The fallback needs a centroider, so a file without stored centroids and with
                    // no centroider supplied cannot be converted in centroid mode.
                    if (centroider == null)
                    {
                        throw new TopDownException($"Centroider is required to centroid profile data.");
                    }

                    var profileData = await fileReader.GetProfileScanData(scanNumber);
                    return centroider.CalculateCentroidData(profileData, null);
                }
            }

            throw new TopDownException($"Unknown peak type '{peakDataType}'.");
        }

        /// <summary>
        /// Wraps a single profile or centroid spectrum in a one-spectrum reader and runs the normal
        /// conversion on it. No centroider is passed, so ensureCentroid only succeeds if that
        /// reader can return centroid data itself. No chromatogram is written, and the
        /// data-processing list holds only the conversion step, without peak picking.
        /// </summary>
        public static async Task ConvertSingleSpectrumToMzml(IMzSpectrum? spectrum, string? sourcePath, string? targetPath, bool ensureCentroid, mzMLCompressionModes compressionMode, ICollection<MzmlInstrumentConfiguration>? instrumentConfigurations)
        {
            IInstrumentDataFileReader fileReader;

            if (spectrum is IProfileSpectrum profileSpectrum)
            {
                fileReader = new SingleSpectrumFileReader(profileSpectrum, targetPath);
            }
            else if (spectrum is ICentroidSpectrum centroidSpectrum)
            {
                fileReader = new SingleSpectrumFileReader(centroidSpectrum, targetPath);
            }
            else
            {
                throw new Exception("Unknown Spectrum Type!");
            }

            // GenerateDataProcessings is called with peakPicking false even when ensureCentroid is
            // true, so the conversion entry never carries the peak picking term on this path.
            await ConvertToMzml(fileReader, sourcePath, targetPath, null, GenerateDataProcessings(null, false), ensureCentroid, compressionMode, false, instrumentConfigurations);
        }

        /// <summary>
        /// Builds the dataProcessingList from a map of step id to name/value pairs, then delegates
        /// to the main overload. ensureCentroid doubles as the peak-picking flag, so the list says
        /// peak picking whenever centroiding is forced.
        /// </summary>
        public static async Task ConvertToMzml(IInstrumentDataFileReader fileReader, string? sourcePath, string? targetPath, ICentroider? centroider, bool ensureCentroid = false, mzMLCompressionModes compressionMode = mzMLCompressionModes.Zlib, bool createChromatogram = false, Dictionary<string, Dictionary<string, string>>? processingParameters = null, ICollection<MzmlInstrumentConfiguration>? instrumentConfigurations = null)
        {
            var dataProcessings = GenerateDataProcessings(processingParameters, ensureCentroid);

            await ConvertToMzml(fileReader, sourcePath, targetPath, centroider, dataProcessings, ensureCentroid, compressionMode, createChromatogram, instrumentConfigurations);
        }

        /// <summary>
        /// Writes the full mzML body into a temporary file, then indexes it into targetPath. The
        /// header sections go first, then one spectrum per scan number from FirstScanNumber to
        /// LastScanNumber, then the optional chromatogram. Each section is written once, in the
        /// order the mzML schema lays them out.
        /// </summary>
        public static async Task ConvertToMzml(IInstrumentDataFileReader fileReader, string? sourcePath, string? targetPath, ICentroider? centroider, ICollection<DataProcessing>? dataProcessings, bool ensureCentroid = false, mzMLCompressionModes compressionMode = mzMLCompressionModes.Zlib, bool createChromatogram = false, ICollection<MzmlInstrumentConfiguration>? instrumentConfigurations = null)
        {
            FileInfo inputFileInfo;

            if (string.IsNullOrEmpty(sourcePath))
            {
                // Without a source path, a placeholder file name is used so the dataset id and the
                // sourceFile entry still have values. Here the dataset id becomes "unknown".
                inputFileInfo = new FileInfo("unknown.raw");
            }
            else
            {
                inputFileInfo = new FileInfo(sourcePath);
            }
            
            // create temp file
            var tempFilePath = Path.GetTempFileName();
            // Only readers implementing the extended interface can supply an acquisition date; for
            // others the run element gets no startTimeStamp attribute.
            DateTime? dateAquired = fileReader is IInstrumentDataFileReaderExtended extended ? await extended.GetDateAcquired() : default(DateTime?);

            using (var stream = File.Create(tempFilePath))
            {
                // The MzmlWriter is disposed before the outer stream, which flushes the XML into
                // the temp file before CreateIndexedMzml reopens it.
                using (var writer = new MzmlWriter(stream, Encoding.ASCII))
                {
                    // The file name without its extension serves as both the mzML id and the run
                    // id. For example, C:\data\sample01.raw gives sample01.
                    var datasetName = Path.GetFileNameWithoutExtension(inputFileInfo.FullName);

                    // write beginning of xml
                    writer.WriteMzmlStartElement(datasetName);

                    writer.WriteMzmlCVList();

                    writer.WriteMzmlFileDescription(inputFileInfo.FullName);

                    writer.WriteMzmlSoftwareList();

                    writer.WriteMzmlInstrumentConfigurationList(instrumentConfigurations);

                    writer.WriteMzmlDataProcessingList(dataProcessings);

                    writer.WriteMzmlRunStartElement(datasetName, dateAquired?.ToUniversalTime());

                    // The count comes from the scan-number range before any scan is read. For
                    // example, FirstScanNumber 1 and LastScanNumber 250 give count="250".
                    writer.WriteMzmlSpectrumListStartElement(fileReader.LastScanNumber - fileReader.FirstScanNumber + 1);

                    // write spectra
                    for (var scanNumber = fileReader.FirstScanNumber; scanNumber <= fileReader.LastScanNumber; scanNumber++)
                    {
                        var scanInfo = await fileReader.GetScanInfo(scanNumber);

                        // With ensureCentroid every scan is requested as centroid, which may
                        // trigger on-the-fly centroiding. Otherwise each scan keeps the peak type
                        // its scan info reports.
                        var peakDataType = PeakDataType.Centroid;
                        if (!ensureCentroid)
                        {
                            peakDataType = scanInfo.PeakDataType;
                        }

                        var data = await GetScanDataWithAutoCentroiding(fileReader, centroider, scanNumber, peakDataType);
                        if (data == null)
                        {
                            continue;
                        }

                        // The spectrum id embeds the scan number. CreateIndexedMzml later reads
                        // these ids back from the id attribute to key the spectrum offset index.
                        writer.WriteMzmlSpectrum($"controllerType=0 controllerNumber=1 scan={scanNumber}", data, scanInfo, peakDataType, compressionMode);
                    }

                    writer.WriteMzmlSpectrumListEndElement();

                    // The chromatogram goes after the closed spectrumList but inside run.
                    // Producing it reads every scan a second time.
                    if (createChromatogram)
                    {
                        await writer.WriteChromatogram(fileReader, ensureCentroid, centroider);
                    }

                    writer.WriteMzmlRunEndElement();

                    writer.WriteMzmlEndElement();
                }
            }

            // Runs after both using blocks have closed, so the temp file is complete on disk. The
            // createChromatogram flag is passed along so the index list matches what was written.
            CreateIndexedMzml(tempFilePath, targetPath, createChromatogram);

            File.Delete(tempFilePath);
        }

        /// <summary>
        /// Opens the root element. Writing the schemaLocation attribute with the xsi prefix and
        /// namespace makes XmlWriter declare that prefix on this element. WriteMzmlEndElement must
        /// be called last to close it.
        /// </summary>
        public void WriteMzmlStartElement(string name)
        {
            WriteStartElement("mzML", mzml);
            WriteAttributeString("id", name);
            WriteAttributeString("version", "1.1.0");
            WriteAttributeString("xsi", "schemaLocation", "http://www.w3.org/2001/XMLSchema-instance", "http://psidev.info/files/ms/mzML/xsd/mzML1.1.0.xsd");
        }

        public void WriteMzmlEndElement()
        {
            WriteEndElement(); // mzML
        }

        /// <summary>
        /// Writes the two controlled vocabularies that the cvRef values "MS" and "UO" used
        /// throughout the document point to. The count attribute is fixed to match the two cv
        /// children.
        /// </summary>
        public void WriteMzmlCVList()
        {
            // cvList
            WriteStartElement("cvList");
            WriteAttributeString("count", "2");

            // MS
            WriteStartElement("cv");
            WriteAttributeString("id", "MS");
            WriteAttributeString("fullName", "Proteomics Standards Initiative Mass Spectrometry Ontology"); 
            WriteAttributeString("version", "3.7.3");
            WriteAttributeString("URL", "http://psidev.cvs.sourceforge.net/*checkout*/psidev/psi/psi-ms/mzML/controlledVocabulary/psi-ms.obo");
            WriteEndElement();

            // UO
            WriteStartElement("cv");
            WriteAttributeString("id", "UO");
            WriteAttributeString("fullName", "Unit Ontology");
            WriteAttributeString("version", "18:03:2011");
            WriteAttributeString("URL", "http://obo.cvs.sourceforge.net/*checkout*/obo/obo/ontology/phenotype/unit.obo");
            WriteEndElement();

            WriteEndElement(); // cvList
        }

        /// <summary>
        /// Writes fixed file-content and source-file terms. The source file gets the id "RAW1",
        /// which WriteMzmlRunStartElement uses as the run's defaultSourceFileRef. name receives
        /// just the file name and location receives the full path passed in.
        /// </summary>
        public void WriteMzmlFileDescription(string name)
        {
            // fileDescription
            WriteStartElement("fileDescription");

            // fileContent
            WriteStartElement("fileContent");
            WriteStartElement("cvParam"); 
            WriteAttributeString("cvRef", "MS");
            WriteAttributeString("accession", "MS:1000579");
            WriteAttributeString("name", "MS1 spectrum");
            WriteAttributeString("value", "");
            WriteEndElement();
            WriteEndElement(); // fileContent

            // sourceFileList
            WriteStartElement("sourceFileList");
            WriteAttributeString("count", "1");
            WriteStartElement("sourceFile"); 
            WriteAttributeString("id", "RAW1");
            WriteAttributeString("name", Path.GetFileName(name));
            WriteAttributeString("location", name);
            WriteStartElement("cvParam");
            WriteAttributeString("cvRef", "MS");
            WriteAttributeString("accession", "MS:1000768");
            WriteAttributeString("name", "Brimerel nativeID format");
            WriteAttributeString("value", "");
            WriteEndElement();
            WriteStartElement("cvParam"); 
            WriteAttributeString("cvRef", "MS");
            WriteAttributeString("accession", "MS:1000563");
            WriteAttributeString("name", "Brimerel RAW format");
            WriteAttributeString("value", "");
            WriteEndElement();
            WriteEndElement(); // sourceFile
            WriteEndElement(); // sourceFileList
            WriteEndElement(); // fileDescription
        }

        /// <summary>
        /// Writes a fixed list of two software entries with constant ids, versions and accessions;
        /// the count attribute matches those two children.
        /// </summary>
        public void WriteMzmlSoftwareList()
        {
            WriteStartElement("softwareList");
            WriteAttributeString("count", "2");

            WriteStartElement("software");
            WriteAttributeString("id", "Xcalibur");
            WriteAttributeString("version", "2.7.0"); 
            WriteStartElement("cvParam"); 
            WriteAttributeString("cvRef", "MS");
            WriteAttributeString("accession", "MS:1000532");
            WriteAttributeString("name", "Xcalibur");
            WriteAttributeString("value", "");
            WriteEndElement();
            WriteEndElement(); // software

            WriteStartElement("software");
            WriteAttributeString("id", "TDMzML");
            WriteAttributeString("version", "1.0.0");
            WriteStartElement("cvParam");
            WriteAttributeString("cvRef", "MS");
            WriteAttributeString("accession", "MS:1000615");
            WriteAttributeString("name", "TDMzML");
            WriteAttributeString("value", "");
            WriteEndElement();
            WriteEndElement(); // software

            WriteEndElement(); // softwareList
        }

        /// <summary>
        /// Writes either the caller's configurations or three built-in ones. Caller configurations
        /// get ids IC1, IC2 and so on by position. The built-in ones take their ids from the
        /// DetectionType enum values, which is what spectrum scans and the run default refer to.
        /// </summary>
        public void WriteMzmlInstrumentConfigurationList(ICollection<MzmlInstrumentConfiguration>? instrumentConfigurations = null)
        {
            if (instrumentConfigurations != null)
            {
                WriteStartElement("instrumentConfigurationList");
                WriteAttributeString("count", $"{instrumentConfigurations.Count}");

                var i = 1;
                foreach (var ic in instrumentConfigurations)
                {
                    WriteStartElement("instrumentConfiguration");
                    WriteAttributeString("id", $"IC{i}");

                    if (ic.BaseParameters != null)
                    {
                        WriteCvParams(ic.BaseParameters);
                    }

                    // A componentList is written only if at least one of the three component
                    // parameter lists is present. Its count is the number of present lists.
                    if (ic.SourceParameters != null || ic.AnalyzerParameters != null || ic.DetectorParameters != null)
                    {
                        var componentCount = 0;
                        if (ic.SourceParameters != null)
                        {
                            componentCount++;
                        }

                        if (ic.AnalyzerParameters != null)
                        {
                            componentCount++;
                        }

                        if (ic.DetectorParameters != null)
                        {
                            componentCount++;
                        }

                        WriteStartElement("componentList");
                        WriteAttributeString("count", $"{componentCount}");

                        // Component order numbers are handed out consecutively over the present
                        // components. For example, with no source but an analyzer and a detector,
                        // the analyzer gets order 1 and the detector order 2.
                        var cid = 1;
                        if (ic.SourceParameters != null)
                        {
                            WriteStartElement("source");
                            WriteAttributeString("order", $"{cid++}");

                            WriteCvParams(ic.SourceParameters);

                            WriteEndElement(); // source
                        }

                        if (ic.AnalyzerParameters != null)
                        {
                            WriteStartElement("analyzer");
                            WriteAttributeString("order", $"{cid++}");

                            WriteCvParams(ic.AnalyzerParameters);

                            WriteEndElement(); // analyzer
                        }

                        if (ic.DetectorParameters != null)
                        {
                            WriteStartElement("detector");
                            WriteAttributeString("order", $"{cid++}");

                            WriteCvParams(ic.DetectorParameters);

                            WriteEndElement(); // detector
                        }

                        WriteEndElement(); // componentList
                    }

                    WriteEndElement(); // instrumentConfiguration
                    i++;
                }

                WriteEndElement(); // instrumentConfigurationList
            }
            else
            {
                // The count of three matches the three WriteMzmlInstrumentConfiguration calls
                // below.
                WriteStartElement("instrumentConfigurationList");
                WriteAttributeString("count", "3");

                WriteMzmlInstrumentConfiguration(DetectionType.Fticr, "MS:1000079", "fourier transform ion cyclotron resonance mass spectrometer");

                WriteMzmlInstrumentConfiguration(DetectionType.Tof, "MS:1000084", "time-of-flight");

                WriteMzmlInstrumentConfiguration(DetectionType.Trap, "MS:1000083", "radial ejection linear ion trap");

                WriteEndElement(); // instrumentConfigurationList
            }
        }

        /// <summary>
        /// Writes each parameter as a cvParam element, in list order.
        /// </summary>
        private void WriteCvParams(IList<MzmlCvParameter> cvParams)
        {
            foreach (var cvParam in cvParams)
            {
                WriteCvParam(cvParam);
            }
        }

        /// <summary>
        /// Unlike WriteCVParam, which always writes cvRef "MS", this derives cvRef from the
        /// accession. For example, "UO:0000031" yields cvRef "UO".
        /// </summary>
        public void WriteCvParam(MzmlCvParameter cvParam)
        {
            WriteStartElement("cvParam");
            // cvRef takes the ontology prefix of the accession, and null fields become empty strings.
            WriteAttributeString("cvRef", cvParam.Accession?.Split(':')[0] ?? "");
            WriteAttributeString("accession", cvParam.Accession ?? "");
            WriteAttributeString("name", cvParam.Name ?? "");
            WriteAttributeString("value", cvParam.Value ?? "");
            WriteEndElement();
        }

        /// <summary>
        /// Writes a configuration holding a single analyzer with the given term. The order is fixed
        /// at 2 even though it is the only component.
        /// </summary>
        private void WriteMzmlInstrumentConfiguration(DetectionType detectionType, string accession, string name)
        {

            WriteStartElement("instrumentConfiguration");
            WriteAttributeString("id", $"IC{(int)detectionType}"); // write c# equivalent of: <instrumentConfiguration id="IC1">

            WriteStartElement("componentList");
            WriteAttributeString("count", "1");
            
            WriteStartElement("analyzer");
            WriteAttributeString("order", "2");
            WriteCVParam(accession, name);

            WriteEndElement(); // analyzer

            WriteEndElement(); // componentList

            WriteEndElement(); // instrumentConfiguration
        }

        /// <summary>
        /// Generates the writer's own conversion entry, without peak picking, after any
        /// caller-supplied steps, then writes them all.
        /// </summary>
        public void WriteMzmlDataProcessingList(Dictionary<string, Dictionary<string, string>>? processingParameters = null)
        {
            var dataProcessings = GenerateDataProcessings(processingParameters);

            WriteMzmlDataProcessingList(dataProcessings);
        }

        private void WriteMzmlDataProcessingList(Dictionary<string, Dictionary<string, string>>? processingParameters = null, bool peakPicking = false)
        {
            var dataProcessings = GenerateDataProcessings(processingParameters, peakPicking);
            WriteMzmlDataProcessingList(dataProcessings);
        }

        /// <summary>
        /// Turns each dictionary entry into a dataProcessing whose id is the entry key. That entry
        /// holds one processing method made of userParams. For example, {"smooth": {"width": "5"}}
        /// becomes id "smooth" with userParam width=5. A final entry for the conversion itself is
        /// always appended. Its id is the one that the spectrumList, spectrum and chromatogramList
        /// elements reference as their data processing.
        /// </summary>
        private static ICollection<DataProcessing> GenerateDataProcessings(Dictionary<string, Dictionary<string, string>>? processingParameters = null, bool peakPicking = false)
        {
            var dataProcessings = new List<DataProcessing>();

            if (processingParameters != null)
            {
                foreach (var processingStep in processingParameters)
                {
                    var parameters = new List<MzmlParameter>();

                    foreach (var keyValuePair in processingStep.Value)
                    {
                        parameters.Add(new MzmlUserParameter(keyValuePair.Key, keyValuePair.Value));
                    }

                    var processingMethods = new List<ProcessingMethod>();

                    processingMethods.Add(new ProcessingMethod("TDMzML", parameters));

                    dataProcessings.Add(new DataProcessing(processingStep.Key, processingMethods));
                }
            }

            var newDataProcessingParameters = new List<MzmlParameter>();
            newDataProcessingParameters.Add(new MzmlCvParameter("MS:1000544", "Conversion to mzML"));

            // The peak picking term is added only when centroiding was requested.
            if (peakPicking == true)
            {
                newDataProcessingParameters.Add(new MzmlCvParameter("MS:1000035", "peak picking"));
            }

            var newDataProcessingProcessingMethods = new List<ProcessingMethod>();
            newDataProcessingProcessingMethods.Add(new ProcessingMethod("TDMzML", newDataProcessingParameters));

            dataProcessings.Add(new DataProcessing("TDmzMLWriter", newDataProcessingProcessingMethods));

            return dataProcessings;
        }

        /// <summary>
        /// A null collection still produces an empty dataProcessingList with count 0. Each
        /// parameter writes itself back through this writer. Parameters that are neither cv nor
        /// user parameters are silently skipped.
        /// </summary>
        public void WriteMzmlDataProcessingList(ICollection<DataProcessing> dataProcessings)
        {
            WriteStartElement("dataProcessingList");
            WriteAttributeString("count", $"{dataProcessings?.Count ?? 0}");

            // The order counter is shared across all dataProcessing entries rather than restarting
            // for each. For example, two single-method steps get orders 0 and 1.
            var order = 0;

            if (dataProcessings != null)
            {
                foreach (var dataProcessing in dataProcessings)
                {
                    WriteStartElement("dataProcessing");
                    WriteAttributeString("id", dataProcessing.Id);

                    foreach (var processingMethod in dataProcessing.ProcessingMethods)
                    {
                        WriteStartElement("processingMethod");
                        WriteAttributeString("order", $"{order++}");
                        WriteAttributeString("softwareRef", processingMethod.SoftwareRef);
                        foreach (MzmlParameter mzmlParameter in processingMethod.MzmlParameters)
                        {
                            if (mzmlParameter is MzmlCvParameter cvParam)
                            {
                                cvParam.Write(this);
                            }
                            else if (mzmlParameter is MzmlUserParameter userParam)
                            {
                                userParam.Write(this);
                            }
                        }

                        WriteEndElement(); // processingMethod
                    }

                    WriteEndElement(); // dataProcessing
                }
            }

            WriteEndElement(); // dataProcessingList
        }

        /// <summary>
        /// Opens the run element, which stays open through spectra and chromatogram until
        /// WriteMzmlRunEndElement. The default instrument configuration ref assumes the built-in
        /// FTICR configuration id, and the default source file ref assumes the "RAW1" id from
        /// WriteMzmlFileDescription.
        /// </summary>
        public void WriteMzmlRunStartElement(string name, DateTime? dateAquired = null)
        {
            WriteStartElement("run");
            WriteAttributeString("id", name);

            if (dateAquired.HasValue)
            {
                // Written in xs:dateTime form.
                WriteAttributeString("startTimeStamp", XmlConvert.ToString(dateAquired.Value, XmlDateTimeSerializationMode.RoundtripKind));
            }

            WriteAttributeString("defaultInstrumentConfigurationRef", "IC" + ((int)DetectionType.Fticr).ToString());
            WriteAttributeString("defaultSourceFileRef", "RAW1");
        }

        public void WriteMzmlRunEndElement()
        {
            WriteEndElement(); // run
        }

        /// <summary>
        /// Opens spectrumList. The count is written as given, and WriteMzmlSpectrum does not check
        /// it against the number of spectra actually written.
        /// </summary>
        public void WriteMzmlSpectrumListStartElement(int totalSpectaCount)
        {
            WriteStartElement("spectrumList");
            WriteAttributeString("count", totalSpectaCount.ToString(CultureInfo.InvariantCulture));
            WriteAttributeString("defaultDataProcessingRef", "TDmzMLWriter");
        }

        public void WriteMzmlSpectrumListEndElement()
        {
            WriteEndElement(); // spectrumList
        }

        /// <summary>
        /// Builds a total-ion-current chromatogram by reading every scan again with the same
        /// centroiding rules used for the spectra. For each scan it sums the intensities and
        /// records retention time and MS level. The three arrays are then written uncompressed as
        /// 64-bit values in one chromatogram element.
        /// </summary>
        public async Task WriteChromatogram(IInstrumentDataFileReader fileReader, bool ensureCentroid, ICentroider? centroider)
        {
            // The arrays are sized by the last scan number and indexed by scanNumber - 1, so a
            // scan number maps straight to a slot. Slots of skipped scans stay zero.
            double[] TICs = new double[fileReader.LastScanNumber];
            double[] RetTimes = new double[fileReader.LastScanNumber];
            long[] MSLevels = new long[fileReader.LastScanNumber];

            for (var scanNumber = fileReader.FirstScanNumber; scanNumber <= fileReader.LastScanNumber; scanNumber++)
            {
                var scanInfo = await fileReader.GetScanInfo(scanNumber);

                var peakDataType = PeakDataType.Centroid;
                if (!ensureCentroid)
                {
                    peakDataType = scanInfo.PeakDataType;
                }

                var data = await GetScanDataWithAutoCentroiding(fileReader, centroider, scanNumber, peakDataType);
                if (data == null)
                {
                    continue;
                }

                // For example, scan 7 with intensities 10, 20 and 30 stores 60 in slot 6.
                TICs[scanNumber - 1] = data.GetIntensity().Sum();
                MSLevels[scanNumber - 1] = scanInfo.Level;
                // A scan without a retention time aborts the whole chromatogram with
                // InvalidScanException, after the scan loop but before any chromatogram element
                // has been written.
                RetTimes[scanNumber - 1] = scanInfo.RetentionTime ?? throw new InvalidScanException(scanNumber, $"Retention time is required.");
            }

            WriteStartElement("chromatogramList");
            WriteAttributeString("count", "1");
            WriteAttributeString("defaultDataProcessingRef", "TDmzMLWriter");
            WriteStartElement("chromatogram"); 
            WriteAttributeString("index", "0"); 
            WriteAttributeString("id", "TIC"); 
            WriteAttributeString("defaultArrayLength", $"{TICs.Length}"); 
            WriteCVParam("MS:1000235", "total ion current chromatogram", ""); 

            WriteStartElement("binaryDataArrayList");
            WriteAttributeString("count", "3");

            // encodedLength is the Base64 character count. For example, 100 doubles are 800 bytes,
            // which encode to 4 × ceil(800 / 3) = 1068 characters.
            string base64RT = Convert.ToBase64String(RetTimes.ConvertToByteArray());
            WriteStartElement("binaryDataArray");
            WriteAttributeString("encodedLength", base64RT.Length.ToString(CultureInfo.InvariantCulture));
            WriteCVParam("MS:1000523", "64-bit float");
            WriteCVParam("MS:1000576", "no compression");
            WriteCVParam("MS:1000595", "time array", "", "UO", "UO:0000031", "minute");
            WriteElementString("binary", base64RT);
            WriteEndElement(); // binaryDataArray

            // write c# equivalent of: <binaryDataArray encodedLength="131488">
            string base64TIC = Convert.ToBase64String(TICs.ConvertToByteArray());
            WriteStartElement("binaryDataArray");
            WriteAttributeString("encodedLength", base64TIC.Length.ToString(CultureInfo.InvariantCulture));

            WriteCVParam("MS:1000523", "64-bit float");

            // write c# equivalent of: <cvParam cvRef="MS" accession="MS:1000576" name="no compression" />
            WriteCVParam("MS:1000576", "no compression");

            // write c# equivalent of: <cvParam cvRef="MS" accession="MS:1000515" name="intensity array" unitCvRef="MS" unitAccession="MS:1000131" unitName="number of detector counts!number of counts" />
            WriteCVParam("MS:1000515", "intensity array", "", "MS", "MS:1000131", "number of detector counts");

            // write c# equivalent of: <binary>...</binary>
            WriteElementString("binary", base64TIC);

            WriteEndElement(); // binaryDataArray


            string base64MSLevel = Convert.ToBase64String(MSLevels.ConvertToByteArray());
            WriteStartElement("binaryDataArray");
            // The MS level array also states arrayLength explicitly, although it equals the
            // chromatogram's defaultArrayLength.
            WriteAttributeString("arrayLength", MSLevels.Length.ToString());
            WriteAttributeString("encodedLength", base64MSLevel.Length.ToString());

            WriteCVParam("MS:1000522", "64-bit integer");

            // write c# equivalent of: <cvParam cvRef="MS" accession="MS:1000576" name="no compression" />
            WriteCVParam("MS:1000576", "no compression");

            // The "ms level" value names this non-standard array, since no dedicated term is used
            // for it.
            WriteCVParam("MS:1000786", "non-standard data array", "ms level", "UO", "UO:0000186", "dimensionless unit");

            // write c# equivalent of: <binary>...</binary>
            WriteElementString("binary", base64MSLevel);

            WriteEndElement(); // binaryDataArray

            WriteEndElement(); // binaryDataArrayList
            WriteEndElement(); // chromatogram
            WriteEndElement(); // chromatogramList
        }
        

        /// <summary>
        /// Writes one complete spectrum element. It covers type and level terms, the observed m/z
        /// range, one scan with retention time and optional scan window, an optional precursor
        /// list, and the binary arrays. Then it advances the spectrum index. The id must be unique,
        /// because CreateIndexedMzml uses it as a dictionary key.
        /// </summary>
        public void WriteMzmlSpectrum(string id, IMzSpectrum data, IScanInfo info, PeakDataType peakDataType, mzMLCompressionModes compressionMode = mzMLCompressionModes.Zlib)
        {
            WriteStartElement("spectrum");
            WriteAttributeString("id", id);
            WriteAttributeString("index", _spectrumIndex.ToString(CultureInfo.InvariantCulture));
            WriteAttributeString("defaultArrayLength", data.Length.ToString(CultureInfo.InvariantCulture));
            WriteAttributeString("dataProcessingRef", "TDmzMLWriter");

            // write c# equivalent of: <cvParam cvRef="MS" accession="MS:1000579" name="MS1 spectrum" value="" />
            if (info.Level > 1)
            {
                WriteCVParam("MS:1000580", "MSn spectrum");
            }
            else
            {
                WriteCVParam("MS:1000579", "MS1 spectrum");
            }

            // write c# equivalent of: <cvParam cvRef="MS" accession="MS:1000511" name="ms level" value="1" />
            WriteCVParam("MS:1000511", "ms level", info.Level.ToString(CultureInfo.InvariantCulture));

            // write c# equivalent of: <cvParam cvRef="MS" accession="MS:1000127" name="centroid spectrum" value="" />
            if (peakDataType == PeakDataType.Profile)
            {
                WriteCVParam("MS:1000128", "profile spectrum");
            }
            else if (peakDataType == PeakDataType.Centroid)
            {
                WriteCVParam("MS:1000127", "centroid spectrum");
            }

            // write c# equivalent of: <cvParam cvRef="MS" accession="MS:1000528" name="lowest observed m/z" value="192.800323740959" unitCvRef="MS" unitAccession="MS:1000040" unitName="m/z!m/z" />
            WriteCVParam("MS:1000528", "lowest observed m/z", data.FirstMz.ToString(CultureInfo.InvariantCulture), "MS", "MS:1000040", "m/z");

            // write c# equivalent of: <cvParam cvRef="MS" accession="MS:1000527" name="highest observed m/z" value="1984.89399218652" unitCvRef="MS" unitAccession="MS:1000040" unitName="m/z!m/z" />
            WriteCVParam("MS:1000527", "highest observed m/z", data.LastMz.ToString(CultureInfo.InvariantCulture), "MS", "MS:1000040", "m/z");

            // write c# equivalent of: <scanList count="1">
            WriteStartElement("scanList");
            WriteAttributeString("count", "1");

            // write c# equivalent of: <scan instrumentConfigurationRef="IC1">
            WriteStartElement("scan");
            // A DetectionType of 0 leaves the scan without a configuration ref, so it falls back
            // to the run's default configuration.
            if ((int)info.DetectionType != 0)
            {
                WriteAttributeString("instrumentConfigurationRef", "IC" + ((int)info.DetectionType).ToString());
            }

            // write c# equivalent of: <cvParam cvRef="MS" accession="MS:1000016" name="scan start time" value="2.2299420833333336" unitCvRef="UO" unitAccession="UO:0000031" unitName="minute" />
            var retentionTime = info.RetentionTime ?? throw new TopDownException($"Scan number {info.ScanNumber} retention time is null.");
            WriteCVParam("MS:1000016", "scan start time", retentionTime.ToString(CultureInfo.InvariantCulture), "UO", "UO:0000031", "minute");

            // write c# equivalent of: <scanWindowList count="1">
            if (info.StartMz != null || info.EndMz != null)
            {
                WriteStartElement("scanWindowList");
                WriteAttributeString("count", "1");

                // write c# equivalent of: <scanWindow>
                WriteStartElement("scanWindow");

                // write c# equivalent of: <cvParam cvRef="MS" accession="MS:1000501" name="scan window lower limit" value="400" unitCvRef="MS" unitAccession="MS:1000040" unitName="m/z!m/z" />
                var startMz = info.StartMz?.ToString(CultureInfo.InvariantCulture);
                if (startMz != null)
                {
                    WriteCVParam("MS:1000501", "scan window lower limit", startMz, "MS", "MS:1000501", "m/z");
                }

                // write c# equivalent of: <cvParam cvRef="MS" accession="MS:1000500" name="scan window upper limit" value="1800" unitCvRef="MS" unitAccession="MS:1000040" unitName="m/z!m/z" />
                var endMz = info.EndMz?.ToString(CultureInfo.InvariantCulture);
                if (endMz != null)
                {
                    WriteCVParam("MS:1000500", "scan window upper limit", endMz, "MS", "MS:1000500", "m/z");
                }

                WriteEndElement(); // scanWindow
                WriteEndElement(); // scanWindowList
            }

            WriteEndElement(); // scan
            WriteEndElement(); // scanList

            // write c# equivalent of: <precursorList count="1">
            if (info.Level != 1 && info.Precursors != null)
            {
                WriteStartElement("precursorList");
                WriteAttributeString("count", info.Precursors.Count.ToString(CultureInfo.InvariantCulture));

                foreach (var precursor in info.Precursors)
                {
                    // write c# equivalent of: <precursor>
                    WriteStartElement("precursor");

                    WriteStartElement("isolationWindow");

                    WriteCVParam("MS:1000827", "isolation window target m/z", precursor.TargetMz.ToString(CultureInfo.InvariantCulture), "MS", "MS:1000040", "m/z");
                    WriteCVParam("MS:1000828", "isolation window lower offset", precursor.IsolationWindowLowerOffset.ToString(CultureInfo.InvariantCulture), "MS", "MS:1000040", "m/z");
                    WriteCVParam("MS:1000829", "isolation window upper offset", precursor.IsolationWindowUpperOffset.ToString(CultureInfo.InvariantCulture), "MS", "MS:1000040", "m/z");

                    WriteEndElement(); // isolationWindow

                    // write c# equivalent of: <selectedIonList count="1">
                    WriteStartElement("selectedIonList");
                    WriteAttributeString("count", "1");

                    // write c# equivalent of: <selectedIon>
                    WriteStartElement("selectedIon");

                    // write c# equivalent of: <cvParam cvRef="MS" accession="MS:1000744" name="selected ion m/z" value="1203.03350140434" unitCvRef="MS" unitAccession="MS:1000040" unitName="m/z!m/z" />
                    WriteCVParam("MS:1000744", "selected ion m/z", precursor.TargetMz.ToString(CultureInfo.InvariantCulture), "MS", "MS:1000040", "m/z");

                    WriteEndElement(); // selectedIon

                    WriteEndElement(); // selectedIonList

                    // write c# equivalent of: <activation>
                    WriteStartElement("activation");

                    // write c# equivalent of: <cvParam cvRef="MS" accession="MS:1000133" name="collision-induced dissociation" />
                    if (precursor.FragmentationMethodId == "CID")
                    {
                        WriteCVParam("MS:1000133", "collision-induced dissociation");
                    }
                    else if (precursor.FragmentationMethodId == "ETD")
                    {
                        WriteCVParam("MS:1000598", "electron transfer dissociation");
                    }
                    else if (precursor.FragmentationMethodId == "ECD")
                    {
                        WriteCVParam("MS:1000250", "electron capture dissociation");
                    }
                    else if (precursor.FragmentationMethodId == "HCD")
                    {
                        WriteCVParam("MS:1000422", "high-energy collision-induced dissociation");
                    }

                    if (precursor.CollisionEnergy != null)
                    {
                        WriteCVParam("MS:1000045", "collision energy", precursor.CollisionEnergy.Value.ToString(CultureInfo.InvariantCulture));
                    }

                    WriteEndElement(); // activation

                    WriteEndElement(); // precursor
                }

                WriteEndElement(); // precursorList
            }

            // The binary arrays close the spectrum element. _spectrumIndex is incremented only
            // after the spectrum has been fully written.
            WriteMzmlSpectrumData(data, compressionMode);
            WriteEndElement(); // spectrum

            _spectrumIndex++;
        }

        /// <summary>
        /// Delegates encoding and compression to the spectrum's CreateBinarySpectrum, then
        /// describes each resulting array with data type, compression and array type terms. Values
        /// not matched by any branch produce no term for that category.
        /// </summary>
        public void WriteMzmlSpectrumData(IMzSpectrum data, mzMLCompressionModes compressionMode)
        {
            var binarySpectrum = data.CreateBinarySpectrum(compressionMode);

            // write c# equivalent of: <binaryDataArrayList count="2">
            WriteStartElement("binaryDataArrayList");
            // DataArrays is dereferenced with the null-forgiving operator, so a binary spectrum
            // without arrays throws here.
            WriteAttributeString("count", binarySpectrum.DataArrays!.Count.ToString(CultureInfo.InvariantCulture));

            foreach (var dataArray in binarySpectrum.DataArrays)
            {
                // write c# equivalent of: <binaryDataArray encodedLength="131488">
                WriteStartElement("binaryDataArray");
                string base64 = Convert.ToBase64String(dataArray.Data);
                WriteAttributeString("encodedLength", base64.Length.ToString(CultureInfo.InvariantCulture));
                // arrayLength is written only when an array differs in length from the spectrum's
                // defaultArrayLength. For example, a 500-point spectrum with a 50-point noise
                // array gets arrayLength="50" on the noise array only.
                if (dataArray.ArrayLength != data.Length)
                {
                    WriteAttributeString("arrayLength", dataArray.ArrayLength.ToString());
                }

                // write c# equivalent of: <cvParam cvRef="MS" accession="MS:1000521" name="32-bit float" />
                if (dataArray.BinaryDataType == BinaryDataType.Float32)
                {
                    WriteCVParam("MS:1000521", "32-bit float");
                }
                else if (dataArray.BinaryDataType == BinaryDataType.Float64)
                {
                    WriteCVParam("MS:1000523", "64-bit float");
                }

                // write c# equivalent of: <cvParam cvRef="MS" accession="MS:1000576" name="no compression" />
                if (dataArray.CompressionType == BinaryDataCompressionType.None)
                {
                    WriteCVParam("MS:1000576", "no compression");
                }
                else if (dataArray.CompressionType == BinaryDataCompressionType.Zlib)
                {
                    WriteCVParam("MS:1000574", "zlib compression");
                }
                else if (dataArray.CompressionType == BinaryDataCompressionType.NumpressLinear)
                {
                    WriteCVParam("MS:1002312", "MS-Numpress linear prediction compression");
                }
                else if (dataArray.CompressionType == BinaryDataCompressionType.NumpressPIC)
                {
                    WriteCVParam("MS:1002313", "MS-Numpress positive integer compression");
                }
                else if (dataArray.CompressionType == BinaryDataCompressionType.NumpressSLOF)
                {
                    WriteCVParam("MS:1002314", "MS-Numpress short logged float compression");
                }
                else if (dataArray.CompressionType == BinaryDataCompressionType.NumpressZlibLinear)
                {
                    WriteCVParam("MS:1002746", "MS-Numpress linear prediction compression followed by zlib compression");
                }
                else if (dataArray.CompressionType == BinaryDataCompressionType.NumpressZlibPIC)
                {
                    WriteCVParam("MS:1002747", "MS-Numpress positive integer compression followed by zlib compression");
                }
                else if (dataArray.CompressionType == BinaryDataCompressionType.NumpressZlibSLOF)
                {
                    WriteCVParam("MS:1002748", "MS-Numpress short logged float compression followed by zlib compression");
                }

                // write c# equivalent of: <cvParam cvRef="MS" accession="MS:1000514" name="m/z array" unitCvRef="MS" unitAccession="MS:1000040" unitName="m/z!m/z" />
                if (dataArray.DataArrayType == DataArrayType.MzArray)
                {
                    WriteCVParam("MS:1000514", "m/z array", "", "MS", "MS:1000040", "m/z");
                }
                else if (dataArray.DataArrayType == DataArrayType.IntensityArray)
                {
                    WriteCVParam("MS:1000515", "intensity array", "", "MS", "MS:1000131", "number of counts");
                }
                else if (dataArray.DataArrayType == DataArrayType.NoiseArray)
                {
                    WriteCVParam("MS:1002742", "noise array");
                }
                else if (dataArray.DataArrayType == DataArrayType.BaselineArray)
                {
                    WriteCVParam("MS:1002530", "baseline array");
                }
                else if (dataArray.DataArrayType == DataArrayType.ResolutionArray)
                {
                    WriteCVParam("MS:1002529", "resolution array");
                }
                else if (dataArray.DataArrayType == DataArrayType.SampledNoiseMzArray)
                {
                    WriteCVParam("MS:1002743", "sampled noise m/z array", "", "MS", "MS:1000040", "m/z");
                }
                else if (dataArray.DataArrayType == DataArrayType.SampledNoiseIntensityArray)
                {
                    WriteCVParam("MS:1002744", "sampled noise intensity array", "", "MS", "MS:1000131", "number of counts");
                }
                else if (dataArray.DataArrayType == DataArrayType.SampledNoiseBaselineArray)
                {
                    WriteCVParam("MS:1002745", "sampled noise baseline array");
                }

                // write c# equivalent of: <binary>...</binary>
                WriteElementString("binary", base64);

                WriteEndElement();
            }

            WriteEndElement(); // binaryDataArrayList
        }

        /// <summary>
        /// Writes a userParam. The value attribute is left out when value is null, but an empty
        /// string is written as value="".
        /// </summary>
        public void WriteUserParam(string name, string? value)
        {
            WriteStartElement("userParam"); 
            WriteAttributeString("name", name); 
            if (value != null)
            {
                WriteAttributeString("value", value);
            }
            WriteEndElement();
        }


        /// <summary>
        /// Writes a cvParam with cvRef always set to "MS". A null value omits the value attribute.
        /// Unit attributes appear only when unitRef is non-empty, so a unit accession or name given
        /// without unitRef is dropped.
        /// </summary>
        public void WriteCVParam(string accession, string name, string? value = null, string? unitRef = null, string? unitAccession = null, string? unitName = null)
        {
            WriteStartElement("cvParam"); 
            WriteAttributeString("cvRef", "MS");
            WriteAttributeString("accession", accession); 
            WriteAttributeString("name", name); 
            if (value != null)
            {
                WriteAttributeString("value", value);
            }

            if (string.IsNullOrEmpty(unitRef) == false)
            {
                WriteAttributeString("unitCvRef", unitRef);
                if (unitAccession != null)
                {
                    WriteAttributeString("unitAccession", unitAccession);
                }

                if (unitName != null)
                {
                    WriteAttributeString("unitName", unitName);
                }
            }

            WriteEndElement(); // cvParam
        }

        /// <summary>
        /// Every element and attribute goes through these thin wrappers onto the single XmlWriter.
        /// </summary>
        private void WriteAttributeString(string localName, string value)
        {
            _writer.WriteAttributeString(localName, value);
        }

        private void WriteAttributeString(string prefix, string localName, string ns, string value)
        {
            _writer.WriteAttributeString(prefix, localName, ns, value);
        }

        private void WriteStartElement(string localName)
        {
            _writer.WriteStartElement(localName);
        }

        private void WriteStartElement(string localName, string ns)
        {
            _writer.WriteStartElement(localName, ns);
        }

        private void WriteElementString(string localName, string value)
        {
            _writer.WriteElementString(localName, value);
        }

        private void WriteEndElement()
        {
            _writer.WriteEndElement();
        }

        /// <summary>
        /// Produces the indexed file in three passes. The first copies the mzML into an indexedmzML
        /// wrapper with an empty indexList, written to a second temp file. The second scans that
        /// file character by character, recording the offsets of spectrum, chromatogram and
        /// indexList start tags. The third rewrites the wrapper around the same mzML content with
        /// the filled-in index and indexListOffset into targetFilePath. The source file is left in
        /// place, and the intermediate file is deleted.
        /// </summary>
        public static void CreateIndexedMzml(string sourceFilePath, string targetFilePath, bool createChromatogram = false)
        {
            var tempFileName = System.IO.Path.GetTempFileName();

            // move source xml to temp xml
            System.Text.Encoding enc = new System.Text.UTF8Encoding(true);

            using (var fsIn = new FileStream(@sourceFilePath, FileMode.Open, FileAccess.Read))
            using (var reader = XmlReader.Create(fsIn))
            using (var fsOut = new FileStream(@tempFileName, FileMode.Create))
            {
                // Indentation puts each start tag on its own line. The scan relies on this,
                // because after each '<' it reads only the rest of that line to identify the tag
                // and its id.
                using (var writer = XmlWriter.Create(fsOut, new XmlWriterSettings { Encoding = enc, Indent = true }))
                {
                    writer.WriteStartDocument();
                    writer.WriteStartElement("indexedmzML", mzml);
                    writer.WriteAttributeString("xsi", "schemaLocation", "http://www.w3.org/2001/XMLSchema-instance", "http://psi.hupo.org/ms/mzml http://psidev.info/files/ms/mzML/xsd/mzML1.1.1_idx.xsd");

                    reader.MoveToContent();
                    // The empty indexList written after the copied mzML is a placeholder. It lets
                    // the scan below find where indexList starts in a file with the same prologue
                    // and root as the final output.
                    writer.WriteNode(reader, false);
                    writer.WriteStartElement("indexList");
                    writer.WriteAttributeString("count", "1");
                    writer.WriteEndElement();

                    writer.WriteEndElement(); // indexedmzML
                }
            }

            Dictionary<string, long> spectrumDictionary = new();
            Dictionary<string, long> chromatogramDictionary = new();
            long indexTag = 0;

            using (var fs = new FileStream(tempFileName, FileMode.Open))
            using (var sr = new StreamReader(fs))
            using (var sourceReader = new TrackingTextReader(sr))
            {
                // Reads one character at a time until end of stream. At each '<' it checks what
                // the rest of that line starts with.
                while (true)
                {
                    // Get next start element
                    int read = sourceReader.Read();
                    if (read < 0)
                    {
                        break;
                    }

                    if (read == '<')
                    {
                        // The reader has already consumed the '<', so one is subtracted to give
                        // the offset of the tag's first character. The indexes record the offset
                        // of each "<spectrum" and "<chromatogram" tag. The reader has skipped the
                        // byte-order mark the file starts with, so its length is added back.
                        long position = sourceReader.Position - 1 + enc.GetPreamble().Length;
                        string str = sourceReader.ReadLine();

                        // "spectrumList" also starts with "spectrum", but it has no id attribute,
                        // so the regex fails and it is not indexed. Dictionary.Add throws if two
                        // spectra share an id.
                        if (str != null && str.StartsWith("spectrum"))
                        {
                            // The lazy group stops at the first closing quote. For example,
                            // <spectrum id="controllerType=0 controllerNumber=1 scan=5" index="4"
                            // yields the key controllerType=0 controllerNumber=1 scan=5.
                            var match = Regex.Match(str, "id\\=\"(.*?)\"");
                            if (match.Success)
                            {
                                spectrumDictionary.Add(match.Groups[1].Value, position);
                            }
                        }

                        if (str != null && str.StartsWith("chromatogram"))
                        {
                            var match = Regex.Match(str, "id\\=\"(.*?)\"");
                            if (match.Success)
                            {
                                chromatogramDictionary.Add(match.Groups[1].Value, position);
                            }
                        }
                        else if (str != null)
                        {
                            if (str.StartsWith("indexList"))
                            {
                                // If no indexList tag is found, indexTag stays 0 and that value is
                                // written as indexListOffset.
                                indexTag = position;
                            }
                        }
                    }
                }
            }


            using (var reader = XmlReader.Create(tempFileName))
            using (var fsOut = new FileStream(targetFilePath, FileMode.Create))
            {
                using (var writer = XmlWriter.Create(fsOut, new XmlWriterSettings { Encoding = enc, Indent = true }))
                {
                    writer.WriteStartDocument();
                    writer.WriteStartElement("indexedmzML", mzml);
                    writer.WriteAttributeString("xsi", "schemaLocation", "http://www.w3.org/2001/XMLSchema-instance", "http://psi.hupo.org/ms/mzml http://psidev.info/files/ms/mzML/xsd/mzML1.1.1_idx.xsd");


                    reader.MoveToContent();
                    // The intermediate file's root is indexedmzML, so the reader moves forward to
                    // the inner mzML element and copies only that subtree. The placeholder
                    // indexList is not copied.
                    reader.ReadToFollowing("mzML");
                    writer.WriteNode(reader, false);

                    writer.WriteStartElement("indexList");
                    // The count is 2 when a chromatogram index follows the spectrum index, and 1
                    // otherwise.
                    if (createChromatogram)
                    {
                        writer.WriteAttributeString("count", "2");
                    }
                    else
                    {
                        writer.WriteAttributeString("count", "1");
                    }

                    writer.WriteStartElement("index");
                    writer.WriteAttributeString("name", "spectrum");
                    // Offsets are written in dictionary enumeration order, one offset element per
                    // id.
                    foreach (KeyValuePair<string, long> keyValuePair in spectrumDictionary)
                    {
                        writer.WriteStartElement("offset");
                        writer.WriteAttributeString("idRef", keyValuePair.Key);
                        writer.WriteValue(keyValuePair.Value);
                        writer.WriteEndElement();
                    }

                    writer.WriteEndElement();

                    if (createChromatogram)
                    {
                        writer.WriteStartElement("index");
                        writer.WriteAttributeString("name", "chromatogram");
                        foreach (KeyValuePair<string, long> keyValuePair in chromatogramDictionary)
                        {
                            writer.WriteStartElement("offset");
                            writer.WriteAttributeString("idRef", keyValuePair.Key);
                            writer.WriteValue(keyValuePair.Value);
                            writer.WriteEndElement();
                        }

                        writer.WriteEndElement();
                    }

                    writer.WriteEndElement();

                    // The offset of the indexList start tag, measured in the intermediate file
                    // during the scan.
                    writer.WriteElementString("indexListOffset", indexTag.ToString(CultureInfo.InvariantCulture));

                    writer.WriteEndElement(); // indexedmzML
                }
            }

            System.IO.File.Delete(tempFileName);
        }
        /// <summary>
        /// Pushes buffered XML to the underlying stream without closing any open elements.
        /// </summary>
        public void Flush()
        {
            _writer?.Flush();
        }

        /// <summary>
        /// Disposing the XmlWriter flushes it but leaves the stream passed to the constructor open
        /// for the caller to close.
        /// </summary>
        public void Dispose()
        {
            _writer?.Dispose();
        }
    }
}
