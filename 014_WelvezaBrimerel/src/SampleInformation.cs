using System.Linq;
using BrimerelFisher.CommonCore.Data;
using BrimerelFisher.CommonCore.Data.Business;
using StorageSampleType = BrimerelFisher.CommonCore.Data.Business.SampleInformation;

namespace Welveza.Brimerel
{
    /// <summary>
    /// Sequence row for a sample, mirroring the CommonCore SampleInformation so it can be read from
    /// and written back to a sequence file.
    /// </summary>
    public class SampleInformation
    {
        /// <param name="rawFileName">File name for output file (usually derived from sample name)</param>
        /// <param name="sampleId">Identifier assigned by user to the sample. Can be alphanumeric.</param>
        /// <param name="vial">Location of sample on autosampler in row-column format. E.g. 1-1. Numbered from 1.</param>
        /// <param name="injectionVolume">Set to 0 to use default samples injection volume.  Otherwise proved a valid volume for your autosampler.</param>
        /// <param name="sampleType">The type of sample being processed.</param>
        /// <param name="path">Output directory.</param>
        /// <param name="sampleName">User assigned label to sample.</param>
        /// <param name="calibrationLevel">For calibration samples, the level of dilution [1...N].</param>
        /// <param name="calibrationFile">A *.xcalibur_calibration file specifying the calibration used to quantitate this sample.</param>
        public SampleInformation(string rawFileName, string sampleId, string vial, string instrumentMethodFile,
            string processingMethodFile, double injectionVolume,
            SampleType sampleType, string path, string sampleName = "", string calibrationLevel = "", string calibrationFile = "",
            BarcodeStatusType barcodeStatus = BarcodeStatusType.NotRead)
        {
            SampleId = sampleId;
            InstrumentMethodFile = instrumentMethodFile;
            ProcessingMethodFile = processingMethodFile;
            InjectionVolume = injectionVolume;
            SampleName = sampleName;
            SampleType = sampleType;
            RawFileName = rawFileName;
            Vial = vial;
            Path = path;
            CalibrationLevel = calibrationLevel;
            CalibrationFile = calibrationFile;
            BarcodeStatus = barcodeStatus;
            // Twenty empty user text entries, so a new sample never carries a null UserText array.
            UserText = Enumerable.Repeat(string.Empty, 20).ToArray();
        }

        /// <summary>
        /// Copies every field from the stored sample. UserText is the same array instance, not a
        /// copy, so edits through either object show in both.
        /// </summary>
        internal SampleInformation(StorageSampleType sampleInformation)
        {
            Comment = sampleInformation.Comment;
            SampleId = sampleInformation.SampleId;
            SampleName = sampleInformation.SampleName;
            Vial = sampleInformation.Vial;
            InjectionVolume = sampleInformation.InjectionVolume;
            Barcode = sampleInformation.Barcode;
            BarcodeStatus = (BarcodeStatusType)sampleInformation.BarcodeStatus;
            CalibrationLevel = sampleInformation.CalibrationLevel;
            DilutionFactor = sampleInformation.DilutionFactor;
            InstrumentMethodFile = sampleInformation.InstrumentMethodFile;
            RawFileName = sampleInformation.RawFileName;
            CalibrationFile = sampleInformation.CalibrationFile;
            IstdAmount = sampleInformation.IstdAmount;
            RowNumber = sampleInformation.RowNumber;
            Path = sampleInformation.Path;
            ProcessingMethodFile = sampleInformation.ProcessingMethodFile;
            SampleType = (SampleType)sampleInformation.SampleType;
            SampleVolume = sampleInformation.SampleVolume;
            SampleWeight = sampleInformation.SampleWeight;
            UserText = sampleInformation.UserText;
        }

        // ***************
        // User Properties
        // ***************
        public string Comment { get; set; }

        /// <summary>
        /// Identifier assigned by user to the sample. Can be alphanumeric.
        /// </summary>
        public string SampleId { get; set; }

        /// <summary>
        /// User assigned label to sample.
        /// </summary>
        public string SampleName { get; set; }

        /// <summary>
        /// Location of sample on autosampler in row-column format. E.g. 1-1. Numbered from 1.
        /// </summary>
        public string Vial { get; set; }

        /// <summary>
        /// Set to 0 to use default samples injection volume.  Otherwise proved a valid volume for your autosampler.
        /// </summary>
        public double InjectionVolume { get; set; }

        /// <summary>
        /// String representing barcode. Check barcode status for validity.
        /// </summary>
        public string Barcode { get; set; }
        /// <summary>
        /// Defaults to NotRead when built through the public constructor.
        /// </summary>
        public BarcodeStatusType BarcodeStatus { get; set; }

        // *****************
        // Quantitation Data
        // *****************
        public string CalibrationLevel { get; set; }

        /// <summary>
        /// Factor by which this sample is diluted (usually 1.0).
        /// </summary>
        public double DilutionFactor { get; set; }
        public string InstrumentMethodFile { get; set; }
        public string RawFileName { get; set; }
        public string CalibrationFile { get; set; }
        public double IstdAmount { get; set; }

        /// <summary>
        /// Row number for this sample. Starts at 1; 0 indicates no value.
        /// </summary>
        public int RowNumber { get; set; }

        /// <summary>
        /// Directory where .raw files will be stored.
        /// </summary>
        public string Path { get; set; }
        public string ProcessingMethodFile { get; set; }
        public SampleType SampleType { get; set; }
        public double SampleVolume { get; set; }
        public double SampleWeight { get; set; }

        /// <summary>
        /// Length is 20 from the public constructor; from a stored sample it keeps whatever length
        /// that sample had.
        /// </summary>
        public string[] UserText { get; set; }

        /// <summary>
        /// Builds a new CommonCore sample from the current values. UserText is shared by reference
        /// rather than copied, and DilutionFactor, IstdAmount, SampleVolume, SampleWeight, Barcode,
        /// Comment and RowNumber keep their defaults unless set after the public constructor.
        /// </summary>
        internal BrimerelFisher.CommonCore.Data.Business.SampleInformation Convert()
        {
            return new BrimerelFisher.CommonCore.Data.Business.SampleInformation()
            {
                Comment = Comment,
                SampleId = SampleId,
                SampleName = SampleName,
                Vial = Vial,
                InjectionVolume = InjectionVolume,
                Barcode = Barcode,
                BarcodeStatus = (BrimerelFisher.CommonCore.Data.Business.BarcodeStatusType)BarcodeStatus,
                CalibrationLevel = CalibrationLevel,
                DilutionFactor = DilutionFactor,
                InstrumentMethodFile = InstrumentMethodFile,
                RawFileName = RawFileName,
                CalibrationFile = CalibrationFile,
                IstdAmount = IstdAmount,
                RowNumber = RowNumber,
                Path = Path,
                ProcessingMethodFile = ProcessingMethodFile,
                SampleType = (BrimerelFisher.CommonCore.Data.Business.SampleType)SampleType,
                SampleVolume = SampleVolume,
                SampleWeight = SampleWeight,
                UserText = UserText
            };
        }
    }
}
