/*
 * Defines the named deconvolution settings, fills in their defaults and turns them into the
 * engine's attribute object. EnsureDefaultValues stores each value under a string key.
 * GetXtractAttributes reads them back with typed GetParameter calls and adds fixed settings, so
 * each stored value's type must match the type it is read as. The averagine table path falls back
 * to the assembly's directory when the file is not found relative to the working directory.
 */
using System.IO;
using System.Runtime.Serialization;
using BrimerelFisher.CommonCore.Xtraction;

namespace Welveza.Brimerel
{
    [DataContract]
    public class XtractParameters : ParametersBase
    {
        /// <summary>
        /// Each field's value equals its name and is the key under which that setting is stored.
        /// </summary>
        public static string AddRemainderAfterwards = "AddRemainderAfterwards";
        public static string StartCharge = "StartCharge";
        public static string EndCharge = "EndCharge";
        public static string StartMass = "StartMass";
        public static string EndMass = "EndMass";
        public static string ThresholdSignalToNoise = "ThresholdSignalToNoise";
        public static string ResolutionAt400 = "ResolutionAt400";
        public static string RemainderThreshold = "RemainderThreshold";
        public static string MinimumFit = "MinimumFit";
        public static string AnalyzerType = "AnalyzerType";
        public static string AveragineTablePath = "AveragineTablePath";
        public static string IsNegativeIon = "IsNegativeIon";

        public override void EnsureDefaultValues()
        {
            // The stored types must match the later typed reads. For example, ResolutionAt400 is
            // stored as the int 100000 and read with GetParameter<int>, while StartMass is stored
            // as the double 200.0.
            this.SetParameter(AddRemainderAfterwards, true);
            this.SetParameter(StartCharge, 1);
            this.SetParameter(EndCharge, 50);
            this.SetParameter(StartMass, 200.0);
            this.SetParameter(EndMass, 2000.0);
            this.SetParameter(ThresholdSignalToNoise, 3.0);
            this.SetParameter(ResolutionAt400, 100000);
            this.SetParameter(RemainderThreshold, 20);
            this.SetParameter(MinimumFit, 60);
            this.SetParameter(AnalyzerType, XdkAnalyzerType.Analyzer_FT);
            this.SetParameter(IsNegativeIon, false);

            string averaginePath = "AveragineTable_1Point1Meg_quality_10.bavt";
            // The existence check applies only to the relative path. The assembly-directory path
            // is stored without checking, and if that directory is null the relative name is kept.
            if (!File.Exists(averaginePath))
            {
                var assemblyDirectory = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

                if (assemblyDirectory is not null)
                {
                    averaginePath = Path.Combine(assemblyDirectory, averaginePath);
                }
            }

            this.SetParameter(AveragineTablePath, averaginePath);
        }

        internal XtractAttribute GetXtractAttributes()
        {
            // File names are null and several settings are fixed rather than configurable.
            // MaxDeviation is derived from MinimumFit, so the default fit of 60 gives a maximum
            // deviation of 40.
            return new XtractAttribute()
            {
                SpectrumFileName = null,
                ResultFileName = null,
                AveragineTableName = GetParameter(AveragineTablePath),
                SubstitutionStyle = SubstitutionType.Original,
                ThresholdLowestIntensity = 1,
                AddRemainderAfterwards = GetParameter<bool>(AddRemainderAfterwards),
                StartCharge = GetParameter<int>(StartCharge),
                EndCharge = GetParameter<int>(EndCharge),
                StartMass = GetParameter<double>(StartMass),
                EndMass = GetParameter<double>(EndMass),
                ThresholdSN = GetParameter<double>(ThresholdSignalToNoise),
                ResolutionAt400 = GetParameter<int>(ResolutionAt400),
                RemainderThreshold = GetParameter<int>(RemainderThreshold), //default is 20
                MaxDeviation = 100 - GetParameter<int>(MinimumFit), //Goal fitness or Minimum fitness (1 -100)
                ResolutionDistribution = GetResolutionDistribution(GetParameter<XdkAnalyzerType>(AnalyzerType)),
                TryCharges = false,
                LowDeviationFirst = false,
                OptionalSets = 0,
                IsNegativeIon = GetParameter<bool>(IsNegativeIon),
            };
        }

        /// <summary>
        /// Any value outside the four named cases, such as an integer cast to XdkAnalyzerType,
        /// falls back to the FT distribution.
        /// </summary>
        private ResolutionDistribution GetResolutionDistribution(XdkAnalyzerType analyzerType)
        {
            switch (analyzerType)
            {
                case XdkAnalyzerType.Analyzer_FT: return ResolutionDistribution.Analyzer_FT;
                case XdkAnalyzerType.Analyzer_OT: return ResolutionDistribution.Analyzer_OT;
                case XdkAnalyzerType.Analyzer_Sector: return ResolutionDistribution.Analyzer_Sector;
                case XdkAnalyzerType.Analyzer_Quad: return ResolutionDistribution.Analyzer_Quad;
                default: return ResolutionDistribution.Analyzer_FT;
            }
        }
    }
}
