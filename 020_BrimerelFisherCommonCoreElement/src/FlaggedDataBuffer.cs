/*
 * Holds a profile of mass and intensity bins with one flag per 50-bin group, so a pass can skip
 * groups that are not flagged. NormalizeBins divides each mass bin by its intensity inside flagged
 * groups only. FastPeakList then walks the whole buffer, merging each unbroken run of non-zero
 * intensities into one peak whose abundance is the run's sum and whose mass is the
 * intensity-weighted mean.
 */
using System;
using System.Collections.Generic;

namespace BrimerelFisher.CommonCore.Element
{
    internal class FlaggedDataBuffer
    {
        internal const int BufferGroupStep = 50;

        public FlaggedDataBuffer(int length, bool useBufferPooling = false)
        {
            // The pooled path takes a buffer from ProfileBufferPool instead of allocating a new
            // one.
            Buffer = useBufferPooling ? ProfileBufferPool.Allocate(length) : new ProfileBuffer(length);
            Length = length;
            // One flag per started group of BufferGroupStep bins: a length of 120 gives 120/50+1 =
            // 3 flags, covering 0–49, 50–99 and 100–119.
            var size = length / BufferGroupStep + 1;
            BufferGroup = new bool[size];
        }

        public ProfileBuffer Buffer { get; set; }

        public bool Normalized { get; set; }

        public int Length { get; set; }

        public bool[] BufferGroup { get; set; }

        public void NormalizeBins()
        {
            var buffer = Buffer;
            var massArray = buffer.MassArray;
            var intensityArray = buffer.IntensityArray;
            var useGroup = BufferGroup;
            int index;
            var length = Length;
            var limit = length;
            var bufferIndex = 0;
            // index moves on by one group and bufferIndex by one flag on each pass, keeping the
            // two in step.
            for (index = 0; index < limit; bufferIndex++)
            {
                if (useGroup[bufferIndex])
                {
                    var innerLimit = Math.Min(length, index + BufferGroupStep);
                    int subIndex;
                    // Each unrolled pass touches subIndex through subIndex+3, so stopping below
                    // innerLimit-3 keeps the last of them inside the group; for the group 100–119,
                    // passes start at 100, 104 … 116 and the tail loop has nothing left.
                    int qLimit = innerLimit - 3;
                    // improve the loop by trying four indices at a time
                    for (subIndex = index; subIndex < qLimit; subIndex++)
                    {
                        // Bins with zero intensity keep their mass value, which avoids dividing by
                        // zero.
                        if (intensityArray[subIndex] != 0)
                        {
                            massArray[subIndex] /= intensityArray[subIndex];
                        }

                        if (intensityArray[++subIndex] != 0)
                        {
                            massArray[subIndex] /= intensityArray[subIndex];
                        }

                        if (intensityArray[++subIndex] != 0)
                        {
                            massArray[subIndex] /= intensityArray[subIndex];
                        }

                        if (intensityArray[++subIndex] != 0)
                        {
                            massArray[subIndex] /= intensityArray[subIndex];
                        }
                    }

                    // Handles the up to three bins left over when the group size is not a multiple
                    // of four.
                    for (; subIndex < innerLimit; subIndex++)
                    {
                        if (intensityArray[subIndex] != 0.0)
                        {
                            massArray[subIndex] /= intensityArray[subIndex];
                        }
                    }
                }

                index += BufferGroupStep;
            }

            Normalized = true;
        }
    }

    internal static class FastPeakList
    {
        // quick as poss, don't clean up, flag drops or special point fragment info.
        public static SimulationResult[] CreateFastPeakList(FlaggedDataBuffer buffer, int estimatedPeaks)
        {
            var length = buffer.Length;
            var dataBuffer = buffer.Buffer;
            // estimatedPeaks only sets the starting capacity; the list grows past it.
            var peaks = new List<PatternPoint>(estimatedPeaks);

            var inPeak = false;
            var count = 0;
            for (var index = 0; index < length; index++)
            {
                var mass = dataBuffer.MassArray[index];
                var intensity = dataBuffer.IntensityArray[index];

                // A zero intensity ends the current run, so peaks split by a single empty bin stay
                // apart; any non-zero value, including a negative one, extends the run.
                if (intensity != 0.0)
                {
                    // check to see whether two peaks are "nearly" adjacent
                    if (inPeak)
                    {
                        // Integrate the width of the peak
                        var peakPoint = count - 1;
                        var thisIntensity = intensity;
                        var peakIntensity = peaks[peakPoint].Abundance;
                        var totalIntensity = peakIntensity + thisIntensity;
                        var mean = mass;
                        // Running weighted mean: bins (100.0, 2) then (100.1, 6) give abundance 8
                        // and mass (200.0 + 600.6) / 8 = 100.075.
                        mean = (peaks[peakPoint].Mass * peakIntensity + mean * thisIntensity) / totalIntensity;

                        // add to the peak
                        peaks[peakPoint] = new PatternPoint { Abundance = totalIntensity, Mass = mean };
                    }
                    else
                    {
                        // Start a new peak by adding a new entry
                        peaks.Add(new PatternPoint { Abundance = intensity, Mass = mass });
                        inPeak = true;
                        ++count;
                    }
                }
                else
                {
                    inPeak = false;
                }
            }

            var pointCount = peaks.Count;
            var peakPoints = new SimulationResult[pointCount];
            var spectrum = new PatternPoint[pointCount];
            peaks.CopyTo(spectrum);

            for (var index = 0; index < pointCount; index++)
            {
                var massPoint = spectrum[index];
                peakPoints[index].Mass = massPoint.Mass;
                peakPoints[index].Abundance = massPoint.Abundance;
            }

            return peakPoints;
        }
    }
}
