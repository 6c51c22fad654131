/*
 * Reads a calibration CSV into per-charge slope statistics. Leading lines containing '#' become
 * key/value metadata, the next line is the header, and every later line is a data row. When a
 * StandardDeviation column exists, each row is one charge state taken as is. Otherwise rows are
 * grouped by charge and their slopes are reduced to a mean and standard deviation, with a fallback
 * spread for charges that have a single ion.
 */
using MathNet.Numerics.Statistics;
using Welveza.Tools;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Welveza.I2MS.IO
{
    public class CalibrationFileParser
    {
        /// <summary>
        /// Ratio of standard deviation to value when there is a single calibration ion.
        /// </summary>
        public const double FallbackMeanStdDevRatio = 25;

        /// <summary>
        /// Throws on an empty file, a file holding only metadata, missing Slope or Charge columns,
        /// a repeated charge in the StandardDeviation form, or a NaN standard deviation.
        /// </summary>
        public CalibrationFileInfo Parse(string filePath, double fallbackMeanStdDevRatio = FallbackMeanStdDevRatio)
        {
            List<CalibrationChargeState> chargeStates = new List<CalibrationChargeState>();
            Dictionary<string, string>? metadata = null;
            using (StreamReader streamReader = new StreamReader(filePath))
            {
                string? line = streamReader.ReadLine();
                if(line == null)
                {
                    throw new Exception("Calibration file must have at least one line.");
                }

                // A '#' anywhere in the line marks it as metadata, not only a leading one.
                if(line.Contains("#"))
                {
                    metadata = new Dictionary<string, string>();
                    while(line.Contains("#"))
                    {
                        var split = line.Split(':');

                        // For '#Key:Value', Remove drops the first character and split[1] keeps
                        // only the text up to any second colon; a line without ':' throws, and a
                        // repeated key makes Add throw.
                        metadata.Add(split[0].Remove(0, 1), split[1]);
                        line = streamReader.ReadLine();
                        if (line == null)
                        {
                            throw new Exception("Calibration file must have at least one line.");
                        }
                    }
                }

                var header = line.Split(',');

                // A missing column yields -1, which the checks below treat as absent; m/z is
                // optional.
                int mzIndex = header.IndexOf("m/z");
                int slopeIndex = header.IndexOf("Slope");
                int chargeIndex = header.IndexOf("Charge");
                int standardDeviationIndex = header.IndexOf("StandardDeviation");

                if (slopeIndex == -1 || chargeIndex == -1)
                {
                    throw new Exception("Calibration file must have 'Slope' and 'Charge' columns.");
                }

                if (standardDeviationIndex != -1)
                {
                    HashSet<int> set = new HashSet<int>();
                    // Every remaining line is read as a row, so a blank line fails in indexing or
                    // conversion.
                    while(streamReader.Peek() != -1)
                    {
                        line = streamReader.ReadLine();
                        if(line == null)
                        {
                            throw new Exception("Line cannot be null.");
                        }

                        var split = line.Split(',');
                        var slope = Convert.ToDouble(split[slopeIndex], CultureInfo.InvariantCulture);
                        var chargeState = Convert.ToInt32(split[chargeIndex], CultureInfo.InvariantCulture);
                        var standardDeviation = Convert.ToDouble(split[standardDeviationIndex], CultureInfo.InvariantCulture);
                        // Unlike the grouped form, a charge may appear only once here, and these
                        // rows carry no ion list.
                        if(set.Contains(chargeState))
                        {
                            throw new Exception("Multiple charge states with the same charge.");
                        }
                        set.Add(chargeState);

                        chargeStates.Add(new CalibrationChargeState(chargeState, slope, standardDeviation, null));
                    }
                }
                else
                {
                    Dictionary<int, IList<CalibrationIon>> chargeGroup = new Dictionary<int, IList<CalibrationIon>>();

                    while (streamReader.Peek() != -1)
                    {
                        line = streamReader.ReadLine();
                        if (line == null)
                        {
                            throw new Exception("Line cannot be null.");
                        }

                        var split = line.Split(',');
                        // Without an m/z column, each ion's m/z is stored as 0.
                        var mz = mzIndex != -1 ? Convert.ToDouble(split[mzIndex], CultureInfo.InvariantCulture) : 0;
                        var slope = Convert.ToDouble(split[slopeIndex], CultureInfo.InvariantCulture);
                        var chargeState = Convert.ToInt32(split[chargeIndex], CultureInfo.InvariantCulture);

                        if (!chargeGroup.ContainsKey(chargeState)) 
                        {
                            chargeGroup.Add(chargeState, new List<CalibrationIon>());
                        }

                        chargeGroup[chargeState].Add(new CalibrationIon(mz, slope));
                    }

                    foreach (var (charge, ions) in chargeGroup)
                    {
                        // A single slope gives no spread, so the deviation is the slope divided by
                        // the ratio: slope 50 with the default 25 gives 2, and the ion list is
                        // left null.
                        if (ions.Count == 1)
                        {
                            chargeStates.Add(new CalibrationChargeState(charge, ions[0].Slope, ions[0].Slope / fallbackMeanStdDevRatio, null));
                            continue;
                        }
                        // Two or more slopes give a mean and a sample standard deviation, e.g.
                        // slopes 10 and 14 give mean 12 and deviation about 2.83.
                        var (mean, stddev) = MathNet.Numerics.Statistics.Statistics.MeanStandardDeviation(ions.Select(x => x.Slope));

                        if (double.IsNaN(stddev))
                        {
                            throw new Exception($"Standard Deviation could not be calculated for charge state +'{charge}'.");
                        }
                        
                        chargeStates.Add(new CalibrationChargeState(charge, mean, stddev, ions));
                    }
                }
            }

            // metadata is still null here when the file had no '#' lines.
            return new CalibrationFileInfo(metadata!, chargeStates);
        }
    }
}
