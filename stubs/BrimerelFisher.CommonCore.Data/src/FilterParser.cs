// Stands in for the vendor data library: scan filter strings and their parser.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BrimerelFisher.CommonCore.Data.Business;
using BrimerelFisher.CommonCore.Data.FilterEnums;
using BrimerelFisher.CommonCore.Data.Interfaces;

namespace BrimerelFisher.CommonCore.RawFileReader
{
    /// <summary>Parses scan filter text.</summary>
    public interface IFilterParser
    {
        /// <summary>The parsed filter, or null when the text is not a valid filter.</summary>
        IScanFilter GetFilterFromString(string filter);
    }

    /// <summary>Makes filter parsers.</summary>
    public static class FilterParserFactory
    {
        public static IFilterParser CreateFilterParser() => new FilterParser();
    }

    /// <summary>A reaction of a filter: precursor m/z, activation and its energy.</summary>
    public class Reaction : IReaction
    {
        public double PrecursorMass { get; set; }
        public double IsolationWidth { get; set; }
        public double CollisionEnergy { get; set; }
        public ActivationType ActivationType { get; set; }
    }

    /// <summary>
    /// A parsed scan filter. Fields that the text does not state are "Any" (MS order Any, no
    /// ranges, no reactions), so a filter can also be used as a pattern to select scans.
    /// </summary>
    public class ScanFilter : IScanEvent
    {
        public MassAnalyzerType MassAnalyzer { get; set; } = MassAnalyzerType.Any;
        public PolarityType Polarity { get; set; } = PolarityType.Any;
        public ScanDataType ScanData { get; set; } = ScanDataType.Any;
        public IonizationModeType IonizationMode { get; set; } = IonizationModeType.Any;
        public ScanModeType ScanMode { get; set; } = ScanModeType.Any;
        public MSOrderType MSOrder { get; set; } = MSOrderType.Any;
        public List<Reaction> Reactions { get; } = new List<Reaction>();
        public List<Range> MassRanges { get; } = new List<Range>();
        public List<double> SourceFragmentations { get; } = new List<double>();
        public List<double> MassCalibrators { get; } = new List<double>();

        public int MassCount => Reactions.Count;
        public IReaction GetReaction(int index) => Reactions[index];
        public int MassRangeCount => MassRanges.Count;
        public IRangeAccess GetMassRange(int index) => MassRanges[index];
        public int SourceFragmentationInfoCount => SourceFragmentations.Count;
        public double GetSourceFragmentationInfo(int index) => SourceFragmentations[index];
        public int MassCalibratorCount => MassCalibrators.Count;
        public double GetMassCalibrator(int index) => MassCalibrators[index];

        /// <summary>
        /// True when this filter, used as a pattern, selects a scan with the given filter: every
        /// field this filter states equals the scan's (masses within 0.001).
        /// </summary>
        public bool Matches(ScanFilter scan)
        {
            if (MassAnalyzer != MassAnalyzerType.Any && MassAnalyzer != scan.MassAnalyzer) return false;
            if (Polarity != PolarityType.Any && Polarity != scan.Polarity) return false;
            if (ScanData != ScanDataType.Any && ScanData != scan.ScanData) return false;
            if (IonizationMode != IonizationModeType.Any && IonizationMode != scan.IonizationMode) return false;
            if (ScanMode != ScanModeType.Any && ScanMode != scan.ScanMode) return false;
            if (MSOrder != MSOrderType.Any && MSOrder != scan.MSOrder) return false;
            const double tolerance = 0.001;
            if (Reactions.Count > 0)
            {
                if (Reactions.Count != scan.Reactions.Count) return false;
                for (int i = 0; i < Reactions.Count; i++)
                {
                    if (Math.Abs(Reactions[i].PrecursorMass - scan.Reactions[i].PrecursorMass) > tolerance) return false;
                    if (Reactions[i].ActivationType != scan.Reactions[i].ActivationType) return false;
                }
            }
            if (MassRanges.Count > 0)
            {
                if (MassRanges.Count != scan.MassRanges.Count) return false;
                for (int i = 0; i < MassRanges.Count; i++)
                {
                    if (Math.Abs(MassRanges[i].Low - scan.MassRanges[i].Low) > tolerance || Math.Abs(MassRanges[i].High - scan.MassRanges[i].High) > tolerance) return false;
                }
            }
            if (SourceFragmentations.Count > 0)
            {
                if (SourceFragmentations.Count != scan.SourceFragmentations.Count) return false;
                for (int i = 0; i < SourceFragmentations.Count; i++)
                {
                    if (Math.Abs(SourceFragmentations[i] - scan.SourceFragmentations[i]) > 0.01) return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Parser of filter text such as "FTMS + p NSI d Full ms2 831.6206@hcd27.00 [80.0000-1324.0000]".
    /// Tokens (space separated, any order before the MS order): analyzer (FTMS, ITMS, TOF, TOFMS,
    /// ASTMS, TQMS, SQMS, SECTOR), polarity (+, -), data type (p, c), ionization (EI, CI, FAB, ESI,
    /// APCI, NSI, FD, MALDI, GD, PSI, CNSI), scan mode (Full, Zoom, SIM, SRM, CRM, Q1MS, Q3MS),
    /// "sid=energy", the flag "d" (dependent scan), then the MS order (ms, ms2 ... ms10), the
    /// precursors (mass@activation energy, activations may repeat: 781.36@cid35.00@cid35.00;
    /// activations cid, mpd, ecd, pqd, etd, hcd, sa, ptr, netd, nptr, uvpd, ir) and mass ranges
    /// in brackets ([low-high] or [low-high, low-high]). Numbers use the invariant culture.
    /// </summary>
    public class FilterParser : IFilterParser
    {
        private static readonly Dictionary<string, MassAnalyzerType> Analyzers = new Dictionary<string, MassAnalyzerType>(StringComparer.OrdinalIgnoreCase)
        {
            { "FTMS", MassAnalyzerType.MassAnalyzerFTMS }, { "ITMS", MassAnalyzerType.MassAnalyzerITMS },
            { "TOF", MassAnalyzerType.MassAnalyzerTOFMS }, { "TOFMS", MassAnalyzerType.MassAnalyzerTOFMS },
            { "ASTMS", MassAnalyzerType.MassAnalyzerASTMS }, { "TQMS", MassAnalyzerType.MassAnalyzerTQMS },
            { "SQMS", MassAnalyzerType.MassAnalyzerSQMS }, { "SECTOR", MassAnalyzerType.MassAnalyzerSector },
        };

        internal static readonly Dictionary<string, IonizationModeType> Ionizations = new Dictionary<string, IonizationModeType>(StringComparer.OrdinalIgnoreCase)
        {
            { "EI", IonizationModeType.ElectronImpact }, { "CI", IonizationModeType.ChemicalIonization },
            { "FAB", IonizationModeType.FastAtomBombardment }, { "ESI", IonizationModeType.ElectroSpray },
            { "APCI", IonizationModeType.AtmosphericPressureChemicalIonization }, { "NSI", IonizationModeType.NanoSpray },
            { "FD", IonizationModeType.FieldDesorption },
            { "MALDI", IonizationModeType.MatrixAssistedLaserDesorptionIonization }, { "GD", IonizationModeType.GlowDischarge },
            { "PSI", IonizationModeType.PaperSprayIonization }, { "CNSI", IonizationModeType.CardNanoSprayIonization },
        };

        private static readonly Dictionary<string, ScanModeType> ScanModes = new Dictionary<string, ScanModeType>(StringComparer.OrdinalIgnoreCase)
        {
            { "Full", ScanModeType.Full }, { "Zoom", ScanModeType.Zoom }, { "SIM", ScanModeType.SIM }, { "SRM", ScanModeType.SRM },
            { "CRM", ScanModeType.CRM }, { "Q1MS", ScanModeType.Q1MS }, { "Q3MS", ScanModeType.Q3MS },
        };

        private static readonly Dictionary<string, ActivationType> Activations = new Dictionary<string, ActivationType>(StringComparer.OrdinalIgnoreCase)
        {
            { "cid", ActivationType.CollisionInducedDissociation }, { "mpd", ActivationType.MultiPhotonDissociation },
            { "ecd", ActivationType.ElectronCaptureDissociation }, { "pqd", ActivationType.PQD },
            { "etd", ActivationType.ElectronTransferDissociation }, { "hcd", ActivationType.HigherEnergyCollisionalDissociation },
            { "sa", ActivationType.SAactivation }, { "ptr", ActivationType.ProtonTransferReaction },
            { "netd", ActivationType.NegativeElectronTransferDissociation }, { "nptr", ActivationType.NegativeProtonTransferReaction },
            { "uvpd", ActivationType.UltraVioletPhotoDissociation }, { "ir", ActivationType.ModeC },
        };

        public IScanFilter GetFilterFromString(string filter) => Parse(filter);

        /// <summary>The parsed filter, or null when the text is not a valid filter.</summary>
        public static ScanFilter Parse(string filter)
        {
            if (string.IsNullOrWhiteSpace(filter)) return null;
            var result = new ScanFilter();
            try
            {
                string text = filter.Trim();
                // Mass ranges first: the bracket content may hold spaces after commas.
                while (true)
                {
                    int open = text.IndexOf('[');
                    if (open < 0) break;
                    int close = text.IndexOf(']', open);
                    if (close < 0) return null;
                    foreach (var part in text.Substring(open + 1, close - open - 1).Split(','))
                    {
                        var range = ParseRange(part.Trim());
                        if (range == null) return null;
                        result.MassRanges.Add(range);
                    }
                    text = text.Substring(0, open) + " " + text.Substring(close + 1);
                }

                bool orderSeen = false;
                foreach (var token in text.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (!orderSeen)
                    {
                        if (Analyzers.TryGetValue(token, out var analyzer)) { result.MassAnalyzer = analyzer; continue; }
                        if (token == "+") { result.Polarity = PolarityType.Positive; continue; }
                        if (token == "-") { result.Polarity = PolarityType.Negative; continue; }
                        if (token == "p") { result.ScanData = ScanDataType.Profile; continue; }
                        if (token == "c") { result.ScanData = ScanDataType.Centroid; continue; }
                        if (token == "d") continue;
                        if (Ionizations.TryGetValue(token, out var ionization)) { result.IonizationMode = ionization; continue; }
                        if (ScanModes.TryGetValue(token, out var mode)) { result.ScanMode = mode; continue; }
                        if (token.StartsWith("sid=", StringComparison.OrdinalIgnoreCase))
                        {
                            result.SourceFragmentations.Add(ParseNumber(token.Substring(4)));
                            continue;
                        }
                        if (token.StartsWith("ms", StringComparison.OrdinalIgnoreCase))
                        {
                            string level = token.Substring(2);
                            int order = level.Length == 0 ? 1 : int.Parse(level, NumberStyles.Integer, CultureInfo.InvariantCulture);
                            if (order < 1 || order > 10) return null;
                            result.MSOrder = (MSOrderType)order;
                            orderSeen = true;
                            continue;
                        }
                        return null;
                    }

                    // After the MS order: precursors "mass@act energy@act energy".
                    var parts = token.Split('@');
                    if (parts.Length < 2) return null;
                    double precursor = ParseNumber(parts[0]);
                    for (int i = 1; i < parts.Length; i++)
                    {
                        string code = new string(parts[i].TakeWhile(char.IsLetter).ToArray());
                        if (!Activations.TryGetValue(code, out var activation)) return null;
                        string energy = parts[i].Substring(code.Length);
                        result.Reactions.Add(new Reaction
                        {
                            PrecursorMass = precursor,
                            ActivationType = activation,
                            CollisionEnergy = energy.Length > 0 ? ParseNumber(energy) : 0,
                        });
                    }
                }
            }
            catch (FormatException)
            {
                return null;
            }
            catch (OverflowException)
            {
                return null;
            }
            return result;
        }

        private static Range ParseRange(string text)
        {
            // The separator is the first '-' after the first character (a low mass is never negative).
            if (text.Length < 3) return null;
            int dash = text.IndexOf('-', 1);
            if (dash < 0) return null;
            return new Range(ParseNumber(text.Substring(0, dash)), ParseNumber(text.Substring(dash + 1)));
        }

        private static double ParseNumber(string text)
        {
            return double.Parse(text.Trim(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture);
        }
    }
}
