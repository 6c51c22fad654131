/*
 * Reads every file in a directory as tab-separated text and lazily yields one PingOutputIon per
 * data row whose column 4 exceeds rSquared, column 5 exceeds minTimeOfDeath and column 3 exceeds
 * minSlope, all compared strictly. Columns 0 to 5 fill scan number, Mz, Frequency, Slope, RSquared
 * and TimeOfDeath, and ion number, segment number and birth time are always zero. Nothing is read
 * until the result is enumerated.
 */
using Welveza.Tools;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;

namespace Welveza.I2MS.IO
{
    public class TruePositive527Parser
    {
        public IEnumerable<PingOutputIon> ParseDirectory(DirectoryInfo directoryInfo, double rSquared, double minTimeOfDeath, double minSlope)
        {
            char separator = '\t';

            foreach (FileInfo fileInfo in directoryInfo.GetFiles())
            {
                using StreamReader stream = new StreamReader(File.OpenRead(fileInfo.FullName));
                // The first line of each file is read and discarded as a header, so a file with
                // only one line yields nothing.
                string line = stream.ReadLine()!;
                while (!stream.EndOfStream)
                {
                    line = stream.ReadLine()!;
                    if (line == null)
                        continue;

                    string[] splits = line.Split(separator);

                    // The filter columns go through double.Parse, so a short row throws
                    // IndexOutOfRangeException and a non-numeric one throws FormatException,
                    // ending the enumeration.
                    if (double.Parse(splits[4], CultureInfo.InvariantCulture) > rSquared && double.Parse(splits[5], CultureInfo.InvariantCulture) > minTimeOfDeath)
                    {
                        if (double.Parse(splits[3], CultureInfo.InvariantCulture) > minSlope)
                        {
                            yield return new PingOutputIon()
                            {
                                ScanNumber = splits[0].GetSafe(0),
                                IonNumber = 0,
                                SegmentNumber = 0,
                                Mz = splits[1].GetSafe(0.0),
                                Frequency = splits[2].GetSafe(0.0),
                                Slope = splits[3].GetSafe(0.0),
                                RSquared = splits[4].GetSafe(0.0),
                                TimeOfBirth = 0.0,
                                TimeOfDeath = splits[5].GetSafe(0.0),
                            };
                        }
                    }
                }
            }
        }
    }
}
