using System;
using System.Linq;
using Welveza.MassSpectrometry;

namespace Welveza.SpectralProcessing
{
    /// <summary>
    /// Utility methods for scan filter object
    /// </summary>
    public static class ScanFilterUtility
    {
        /// <summary>
        /// Write a scan filter instance to an MSFileReader compatible scan filter string.
        /// </summary>
        /// <param name="scanFilter"></param>
        /// <returns>A string that can be set as the <see cref="MSFileReader.IXRawFile7.GetFilterForScanNumber"/> property.</returns>
        public static string WriteString(this IScanFilterRules scanFilter)
        {
            // optionally include Phase: Polarization (2 MS2 only), Corona: Registered (2 MS2 only), LMmode: (not supported by QS or TS models), Source: (not supported by QS), Source Type: (not supported by QS)
            // Sample for Brimerel Orbitrap Exploris
            // FTMS + c NSI Full ms [350-3000] @hcd27
            // FTMS + p NSI d Full ms2 831.6206@hcd27.00 [80-1324]

            // Sample for LTQ
            // ms3 781.36@cid35.00@cid35.00

            if (scanFilter == null)
            {
                // This is an extension method, so a null receiver reaches this line rather than
                // failing at the call.
                throw new ArgumentException("Scan filter cannot be null.");
            }
            var text = new System.Collections.Generic.List<string>();
            string filterString;

            switch (scanFilter.DetectionType)
            {
                case DetectionType.FTMS:
                    text.Add("FTMS");
                    break;
                case DetectionType.ITMS:
                    text.Add("ITMS");
                    break;
                case DetectionType.TOF:
                    text.Add("TOF");
                    break;
                // An unset or unlisted detection type writes no analyser token.
                default:
                    break;
            }

            // Negative or positive mode filter
            if (scanFilter.IsNegativeMode != null)
            {
                text.Add(scanFilter.IsNegativeMode.Value ? "-" : "+");
            }

            switch (scanFilter.PeakDataType)
            {
                case Welveza.PeakDataType.Profile:
                    filterString = "p";
                    break;
                case Welveza.PeakDataType.Centroid:
                    filterString = "c";
                    break;
                default:
                    filterString = null;
                    break;
            }
            if (filterString != null)
            {
                text.Add(filterString);
            }

            if (scanFilter.IonizationMode != null)
            {
                text.Add(scanFilter.IonizationMode);
            }

            // Scan mode filter (All, Zoom, SIM, SRM, MRM, CRM, Q1MS or Q3MS)
            if (scanFilter.ScanMode != ScanMode.Full && scanFilter.ScanMode != null)
            {
                string value = scanFilter?.ScanMode?.ToString();
                if (value != null)
                {
                    text.Add(value);
                }
            }

            // Source fragmentation energy filter
            if (scanFilter?.SourceFragmentationEnergy > 0)
            {
                // N2 formatting uses the current culture, so group and decimal separators can vary
                // by locale.
                text.Add($"sid={scanFilter.SourceFragmentationEnergy:N2}");
            }

            // Levels above 1 are written with their number, for example ms2 or ms3.
            filterString = $"ms{scanFilter?.Level}";
            if (scanFilter?.Level == 1)
            {
                // Shorthand for referring to an MS1 is just "ms"
                filterString = $"ms";
            }

            text.Add(filterString);

            // Write precursors
            if (scanFilter?.Precursors?.Any() == true)
            {
                // Precursors are written in list order, which follows the MSn stages.
                foreach (var precursorInfo in scanFilter.Precursors)
                {
                    // A precursor with no fragmentation method is left out of the text.
                    if (!string.IsNullOrEmpty(precursorInfo.FragmentationMethodId))
                    {
                        string segment;
                        if (FragmentationMethod.IsLaserPowerBasedFragmentation(precursorInfo.FragmentationMethodId))
                        {
                            // IR-ETciD, IR-ETD, IR-EThcD, IRMPD
                            if (FragmentationMethod.IsElectronBasedFragmentation(precursorInfo.FragmentationMethodId))
                            {
                                if (FragmentationMethod.IsCollisionBasedFragmentation(precursorInfo.FragmentationMethodId))
                                {
                                    // IR-ETciD, IR-EThcD
                                    var collisionMethod = precursorInfo.FragmentationMethodId switch
                                    {
                                        "IR-ETciD" => "cid",
                                        "IR-EThcD" => "hcd",
                                        _ => throw new NotSupportedException(precursorInfo.FragmentationMethodId)
                                    };
                                    segment = $"{precursorInfo.TargetMz:F4}@etd{precursorInfo.ReactionTime:F2}@{collisionMethod}{precursorInfo.CollisionEnergy:F2}@ir{precursorInfo.LaserPower:F2}";
                                }
                                else
                                {
                                    // IR-ETD
                                    segment = $"{precursorInfo.TargetMz:F4}@etd{precursorInfo.ReactionTime:F2}@ir{precursorInfo.LaserPower:F2}";
                                }
                            }
                            else
                            {
                                // IRMPD
                                segment = $"{precursorInfo.TargetMz:F4}@ir{precursorInfo.LaserPower:F2}";
                            }
                        }
                        else if (FragmentationMethod.IsCollisionBasedFragmentation(precursorInfo.FragmentationMethodId) && FragmentationMethod.IsElectronBasedFragmentation(precursorInfo.FragmentationMethodId))
                        {
                            // EThcD, ETciD
                            string collisionMethod = precursorInfo.FragmentationMethodId switch
                            {
                                "ETciD" => "cid",
                                "EThcD" => "hcd",
                                _ => throw new NotSupportedException(precursorInfo.FragmentationMethodId)
                            };
                            // The two activations are chained on one token for the same target m/z.
                            segment = $"{precursorInfo.TargetMz:F4}@etd{precursorInfo.ReactionTime:F2}@{collisionMethod}{precursorInfo.CollisionEnergy:F2}";
                        }
                        else
                        {
                            // 8.94@etd100.00 
                            // 633.5@hcd28.00
                            // 831.6206@hcd27.00 
                            // 781.36@cid35.00@cid35.00 
                            // 1047.5@cid35.00@etd100.00
                            segment = $"{precursorInfo.TargetMz:F4}@{precursorInfo.FragmentationMethodId.ToLower()}{(precursorInfo.CollisionEnergy ?? precursorInfo.ReactionTime):F2}";
                        }
                        text.Add(segment);
                    }
                }
            }

            // Mass range filter
            if (scanFilter?.MzRange != null)
            {
                // Bounds use four decimals; a range of 350 to 3000 gives [350.0000-3000.0000].
                var precursor = $"[{scanFilter?.MzRange?.Min:F4}-{scanFilter?.MzRange?.Max:F4}]";
                text.Add(precursor);
            }

            // Tokens are joined by single spaces in a fixed order: analyser, polarity, peak type,
            // ionization, scan mode, sid, ms level, precursors, range.
            return string.Join(" ", text);
        }
    }
}
