using System;
namespace BrimerelFisher.CommonCore.Element
{
    using System.Threading.Tasks;
    using BrimerelFisher.CommonCore.Data.Business;

    /// <summary>
    /// Single point on the pattern curve.
    /// </summary>
    [Serializable]
    public struct PatternPoint : IComparable<PatternPoint>
    {
        /// <summary>
        /// Arrays at least this long, in a 64-bit process with threads allowed, are split and
        /// sorted on worker tasks; shorter ranges, and pieces that drop below it, use the
        /// single-threaded quick sort.
        /// </summary>
        private const int SmallArray = 5000;

        /// <summary>
        /// Gets or sets the mass at a point.
        /// </summary>
        ///
        /// <value>
        /// The mass.
        /// </value>
        public double Mass { get; set; }

        /// <summary>
        /// Gets or sets the abundance at a point.
        /// </summary>
        ///
        /// <value>
        /// The abundance.
        /// </value>
        public double Abundance { get; set; }

        /// <summary>
        /// Equality.
        /// </summary>
        ///
        /// <param name="left">
        /// The left.
        /// </param>
        /// <param name="right">
        /// The right.
        /// </param>
        ///
        /// <returns>
        /// true if the parameters are considered equivalent.
        /// </returns>
        public static bool operator ==(PatternPoint left, PatternPoint right)
        {
            // Equality compares both Abundance and Mass exactly, while CompareTo looks only at
            // Mass, so two points can compare as 0 yet be unequal.
            return left.Equals(right);
        }

        /// <summary>
        /// Inequality.
        /// </summary>
        ///
        /// <param name="left">
        /// The left.
        /// </param>
        /// <param name="right">
        /// The right.
        /// </param>
        ///
        /// <returns>
        /// true if the parameters are not considered equivalent.
        /// </returns>
        public static bool operator !=(PatternPoint left, PatternPoint right)
        {
            return !left.Equals(right);
        }

        /// <summary>
        /// Compare Abundances of two points.
        /// </summary>
        ///
        /// <param name="arg1">
        /// Left side of comparison.
        /// </param>
        /// <param name="arg2">
        /// Right side of comparison.
        /// </param>
        ///
        /// <returns>
        /// one of -1, 0 or 1 depending on the parameters.
        /// </returns>
        internal static int CompareAbundances(PatternPoint arg1, PatternPoint arg2)
        {
            return arg1.Abundance.CompareTo(arg2.Abundance);
        }

        /// <summary>
        /// Compare Masses of two points.
        /// </summary>
        ///
        /// <param name="arg1">
        /// Left side of comparison.
        /// </param>
        /// <param name="arg2">
        /// Right side of comparison.
        /// </param>
        ///
        /// <returns>
        /// one of -1, 0 or 1 depending on the parameters.
        /// </returns>
        internal static int CompareMasses(PatternPoint arg1, PatternPoint arg2)
        {
            return arg1.Mass.CompareTo(arg2.Mass);
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        ///
        /// <param name="obj">
        /// The object to compare with the current object.
        /// </param>
        ///
        /// <returns>
        /// true if the specified object is equal to the current object; otherwise, false.
        /// </returns>
        public override bool Equals(object obj)
        {
            if (!(obj is PatternPoint p))
            {
                return false;
            }

            // Exact double comparison: points that differ only by rounding are not equal.
            return Abundance == p.Abundance && Mass == p.Mass;
        }

        /// <summary>
        /// Serves as a hash function for this type.
        /// </summary>
        ///
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object"/>.
        /// </returns>
        public override int GetHashCode()
        {
            // Mass is scaled so nearby masses hash apart, e.g. mass 100.5 and abundance 2 give
            // (int)(2 + 1005000) = 1005002; the cast truncates toward zero, and equal points
            // always hash equal.
            return (int)(Abundance + (Mass * 10000));
        }

        /// <summary>
        /// Compares the current instance with another object of the same type and returns an
        /// integer that indicates whether the current instance precedes, follows, or occurs in
        /// the same position in the sort order as the other object.
        /// </summary>
        ///
        /// <param name="other">
        /// An object to compare with this instance.
        /// </param>
        ///
        /// <returns>
        /// A value that indicates the relative order of the objects being compared. The return
        /// value has these meanings: Less than zero: This instance precedes <paramref
        /// name="other"/> in the sort order.,Zero: This instance occurs in the same position in
        /// the sort order as <paramref name="other"/>.,Greater than zero: This instance follows
        /// <paramref name="other"/> in the sort order.
        /// </returns>
        public int CompareTo(PatternPoint other)
        {
            double oMass = other.Mass;
            if (Mass < oMass)
            {
                return -1;
            }

            // Masses that are NaN never compare less or equal, so they fall through to 1 and their
            // sort position is not well defined.
            return Mass == oMass ? 0 : 1;
        }

        /// <summary>
        /// Compute a mass range for plotting a pattern.
        /// </summary>
        /// <param name="simData">
        /// The pattern to display.
        /// </param>
        /// <param name="expand">
        /// The proportion by which the mass window is widened.
        /// </param>
        /// <returns>
        /// The range.
        /// </returns>
        public static Range CreatePlotRange(PatternPoint[] simData, double expand = 0.03)
        {
            if ((simData == null) || (simData.Length == 0))
            {
                // With no data a fixed 0 to 100 window is returned so a plot always has an axis.
                return new Range(0.0d, 100.0d);
            }

            // The first and last points are taken as the extremes, so the array must already be in
            // mass order.
            double minimumMass = simData[0].Mass;
            double maximumMass = simData[simData.Length - 1].Mass;

            return Simulation.CreateMassWindow(minimumMass, maximumMass, expand);
        }

        /// <summary>
        /// Sorts the points in mass order.
        /// </summary>
        ///
        /// <param name="simData">
        /// The simulated data.
        /// </param>
        /// <param name="threadsPermitted">
        /// True to allow threads permitted.
        /// </param>
        public static void SortInMassOrder(PatternPoint[] simData, bool threadsPermitted = true)
        {
            SortInMassOrder(simData, 0, simData.Length, threadsPermitted);
        }

        /// <summary>
        /// Sorts the points in mass order.
        /// </summary>
        ///
        /// <param name="simData">
        /// The simulated data.
        /// </param>
        /// <param name="startIndex">
        /// Zero-based start index of the.
        /// </param>
        /// <param name="length">
        /// The length.
        /// </param>
        /// <param name="threadsPermitted">
        /// True to allow threads permitted.
        /// </param>
        public static void SortInMassOrder(PatternPoint[] simData, int startIndex, int length, bool threadsPermitted = true)
        {
            // small arrays, no threads or a 32-bit process sort all at once.
            if (threadsPermitted && Environment.Is64BitProcess && length >= SmallArray)
            {
                // The merge buffer is a quarter of the range, e.g. 20000 points give a 5000-point
                // buffer, which is shared out among the tasks by halving.
                int bufferLength = length >> 2;
                PatternPoint[] buffer = new PatternPoint[bufferLength];
                PerformReursiveThreadSort(simData, startIndex, length, buffer, 0, bufferLength);
            }
            else
            {
                // A zero length gives right = start - 1, so the quick sort does nothing.
                Sort(simData, startIndex, length);
            }
        }

        /// <summary>
        /// Sorts the points in abundance order.
        /// </summary>
        ///
        /// <param name="input">
        /// Array containing the data.
        /// </param>
        /// <param name="startIndex">
        /// The start index within the array.
        /// </param>
        /// <param name="length">
        /// The number of elements to sort.
        /// </param>
        public static void SortInAbundanceOrder(PatternPoint[] input, int startIndex, int length)
        {
            // Sorts ascending by abundance, so the most abundant point ends up last.
            QuickSortAbundance(input, startIndex, startIndex + length - 1);
        }

        /// <summary>
        /// Quick sort array by Abundance.
        /// </summary>
        ///
        /// <param name="input">
        /// Array to sort.
        /// </param>
        /// <param name="left">
        /// Left most index.
        /// </param>
        /// <param name="right">
        /// Right most index.
        /// </param>
        private static void QuickSortAbundance(PatternPoint[] input, int left, int right)
        {
            // Recurses on the left partition and loops on the right one, so only one side adds
            // stack depth.
            while (left < right)
            {
                int first;
                PatternPoint temp;
                PatternPoint key;
                double keyFloat;
                int iLm1;
                int k;

                int i0 = right - 1;
                first = left;

                // if array has only two elements.
                if (i0 == first)
                {
                    // With exactly two elements a single compare-and-swap finishes the range.
                    if (input[left].Abundance > input[right].Abundance)
                    {
                        PatternPoint temp1 = input[left];
                        input[left] = input[right];
                        input[right] = temp1;
                    }

                    return;
                }

                // The middle element is the pivot; it is parked at the right end and written back
                // into its final slot after partitioning.
                int middle = (left + right) / 2;

                key = input[middle];
                keyFloat = key.Abundance;

                // swaps middle element with right most element.
                input[middle] = input[right];

                iLm1 = left;
                k = left;

                // partitions element.
                while (k < i0)
                {
                    // The loop is unrolled by two; i0 = right - 1 keeps the second read at or
                    // below right - 1, so the slot holding the parked pivot is never compared.
                    if (input[k].Abundance <= keyFloat)
                    {
                        temp = input[k];
                        input[k] = input[iLm1];
                        input[iLm1] = temp;
                        iLm1++;
                    }

                    k++;

                    // Strict less-than here sends equal keys at alternate positions to the right
                    // side, so runs of equal abundances split evenly.
                    if (input[k].Abundance < keyFloat)
                    {
                        temp = input[k];
                        input[k] = input[iLm1];
                        input[iLm1] = temp;
                        iLm1++;
                    }

                    k++;
                }

                // Handles the one element left over when the count before right is odd.
                while (k < right)
                {
                    if (input[k].Abundance <= keyFloat)
                    {
                        temp = input[k];
                        input[k] = input[iLm1];
                        input[iLm1] = temp;
                        iLm1++;
                    }

                    k++;
                }

                // iLm1 is the first element above the pivot; it moves to the right end and the
                // pivot takes its slot, which is then final.
                input[right] = input[iLm1];
                input[iLm1] = key;

                // recursively sorts using QuickSort algorithm.
                QuickSortAbundance(input, left, iLm1 - 1);
                left = iLm1 + 1;
            }
        }

        /// <summary>
        /// Performs recursive merge sort to divide and conquer the task
        /// </summary>
        ///
        /// <param name="simData">
        /// The simulated data.
        /// </param>
        /// <param name="startIndex">
        /// Zero-based start index of the.
        /// </param>
        /// <param name="length">
        /// The length.
        /// </param>
        /// <param name="buffer">
        /// Sufficient space for split data to be copied from the target to speed up merge.
        /// </param>
        /// <param name="bufferStart">
        /// Zero-based start index of the buffer area.
        /// </param>
        /// <param name="bufferLength">
        /// The buffer length, a 4th of the target data's length.
        /// </param>
        /// <param name="depth">
        /// The depth of the recursive calls to control multi-threaded sorts.
        /// </param>
        private static void PerformReursiveThreadSort(PatternPoint[] simData, int startIndex, int length, PatternPoint[] buffer, int bufferStart, int bufferLength, int depth = 0)
        {
            // Recursion stops below SmallArray or after four levels, so at most 16 pieces are
            // sorted at once.
            if ((length < SmallArray) || depth > 3)
            {
                Sort(simData, startIndex, length);
            }
            else
            {
                // The left half gets floor(length/2), e.g. 10001 splits into 5000 and 5001, and
                // each half gets its own part of the buffer so the tasks never share buffer slots.
                int pieceLength = length >> 1;
                int pieceBufferLength = bufferLength >> 1;

                // The left half runs on another task while this thread sorts the right half.
                Task firstPiece = Task.Factory.StartNew(() => PerformReursiveThreadSort(simData, startIndex, pieceLength, buffer, bufferStart, pieceBufferLength, depth + 1));

                int rightLength = length - pieceLength;
                int rightPieceStart = startIndex + pieceLength;
                int rightBufferStart = bufferStart + pieceBufferLength;

                // run this method from 2nd piece of array
                PerformReursiveThreadSort(simData, rightPieceStart, rightLength, buffer, rightBufferStart, bufferLength - pieceBufferLength, depth + 1);

                // must wait for this thread to complete, after 2nd piece has been sorted
                firstPiece.Wait();

                // Both halves must be sorted before the merge, which is why the wait comes first.
                MergeArrayParts(simData, startIndex, length, pieceLength, rightPieceStart, buffer, bufferStart, bufferLength);
            }
        }

        /// <summary>
        /// Merge array parts taking advantage of data space available.
        /// </summary>
        ///
        /// <param name="simData">
        /// The simulated data.
        /// </param>
        /// <param name="startIndex">
        /// Zero-based start index of the.
        /// </param>
        /// <param name="length">
        /// The length.
        /// </param>
        /// <param name="splitLength">
        /// The split length.
        /// </param>
        /// <param name="secondDataStarts">
        /// The second data starts.
        /// </param>
        /// <param name="buffer">
        /// Sufficient space for split data to be copied from the target to speed up merge.
        /// </param>
        /// <param name="bufferStart">
        /// Zero-based start index of the buffer area.
        /// </param>
        /// <param name="bufferLength">
        /// Size of the buffer.
        /// </param>
        private static void MergeArrayParts(PatternPoint[] simData, int startIndex, int length, int splitLength, int secondDataStarts, PatternPoint[] buffer, int bufferStart, int bufferLength)
        {
            // buffer will be copied pack within simData to shift results a constant amount:
            // This is a proportion of the buffer
            int maxShiftOnInternalCopy = (2 * bufferLength) / 3;

            // Only the first half is copied out; the second half is merged in place from simData.
            int firstDataLength = splitLength;

            // we want one part of the array in single buffer
            // the larger of the 2 parts can be sorted with release many pre emptive pauses.
            int firstBufferFill = Math.Min(bufferLength, firstDataLength);

            Array.Copy(simData, startIndex, buffer, bufferStart, firstBufferFill);

            // When the whole first half fits in the buffer, one overlapped merge finishes; writes
            // never pass the next unread right-half slot because the buffered items fill the gap.
            if (firstBufferFill == firstDataLength)
            {
                // no more data: second and last chunk in place. can merge in at once
                int remaining = startIndex + length - secondDataStarts;
                MergeDataOverlapped(buffer, bufferStart, firstBufferFill, simData, startIndex, secondDataStarts, remaining);
                return;
            }

            // position always the next index free for writing in simData
            int filledCount = startIndex;

            // size of the area in simData where the next merge may write
            int mergeHoleLength = bufferLength;

            // length of unmerged in buffer:
            // this is normally sufficient to merge a 2nd chunk. not always needed
            int unmergedLength = bufferLength;

            // need more merge cycles to complete. 
            int mergedSoFar = 0;

            // a start index for when the secondData area is in sync with simData: no copying needed for 2nd half of data;
            // this is just the 2nd chunk being built up. For residual merges, RHS already in place naturally.
            int extendingDataStarts = bufferLength + startIndex;

            // this is the remaining data of the first part still held in simData
            int dataRemainingInSimData = firstDataLength - bufferLength;

            // this grows to track when the secondData area has caught up with overwriting simData
            int extendBufferShift = 0;

            while (true)
            {
                // Each pass may write only into the merge hole, the slots whose original data has
                // already been read, so the unread part of the first half is never overwritten.
                Tuple<int, int> section1Merges = MergeDataFromBuffer(buffer, bufferStart, unmergedLength, simData, filledCount, mergeHoleLength, secondDataStarts, startIndex + length - 1);

                int lhsConsumed = section1Merges.Item1;

                mergedSoFar += lhsConsumed;

                // merged in eveything before 2nd data.
                if (mergedSoFar >= firstDataLength)
                {
                    return;
                }
                else
                {
                    if (lhsConsumed > 0)
                    {
                        // has to slide back within buffer, 
                        int newBufferFill = unmergedLength - lhsConsumed;

                        // Unconsumed buffered points slide to the buffer start so it can be
                        // refilled at the end.
                        Array.Copy(buffer, lhsConsumed + bufferStart, buffer, bufferStart, newBufferFill);
                        unmergedLength = newBufferFill;
                    }

                    // if buffer not filled, fill from existing unmerged data already in data.
                    int addFromResidenceCount = Math.Min(bufferLength - unmergedLength, dataRemainingInSimData);

                    if (addFromResidenceCount > 0)
                    {
                        Array.Copy(simData, extendingDataStarts, buffer, unmergedLength + bufferStart, addFromResidenceCount);
                        unmergedLength += addFromResidenceCount;
                        extendingDataStarts += addFromResidenceCount;
                        dataRemainingInSimData -= addFromResidenceCount;
                    }

                    // now buffer doubles again in size the the LHS of data being merged in.
                    int rhsConsumed = section1Merges.Item2;
                    // Right-half consumption moves its start and the write position forward
                    // together.
                    secondDataStarts += rhsConsumed;

                    // the main merging position needs a bit of a sanity check before we start pushing newest intakes
                    filledCount += lhsConsumed + rhsConsumed;

                    // final destination of data moved on;
                    if (dataRemainingInSimData <= 0)
                    {
                        // no more data to pull in: over write with merge.
                        // filledCount must be set correctly, which it is
                        break;
                    }

                    // have to let space open at start of simData to let merged data collect. this means the final merge lands correctly.

                    extendBufferShift += rhsConsumed;

                    // The residual first-half data is only moved up after the shift exceeds two
                    // thirds of the buffer, so the copies happen rarely and move a batch at a
                    // time.
                    if (extendBufferShift > maxShiftOnInternalCopy)
                    {
                        // has to be an internal copy as we have to let more results in, already merges in.
                        Array.Copy(simData, extendingDataStarts, simData, extendingDataStarts + extendBufferShift, dataRemainingInSimData);
                        extendingDataStarts += extendBufferShift;
                        extendBufferShift = 0;
                    }

                    // merge hole can reduce accordingly outside the area merge head will overwrite.
                    mergeHoleLength = extendingDataStarts - 1 - filledCount + 1;
                }
            }

            // data in buffer can are final 1/2 of merge.
            int finalCount = startIndex + length - secondDataStarts;

            // The buffer now holds every unmerged first-half point and the rest of the right half
            // follows in place.
            MergeDataOverlapped(buffer, bufferStart, unmergedLength, simData, filledCount, secondDataStarts, finalCount);
        }

        /// <summary>
        /// Merges the data from buffer.
        /// </summary>
        ///
        /// <param name="part1">
        /// The part 1.
        /// </param>
        /// <param name="part1Start">
        /// The LHS parts data start.
        /// </param>
        /// <param name="part1Length">
        /// The length parts data.
        /// </param>
        /// <param name="results">
        /// The results.
        /// </param>
        /// <param name="mergeHoleStart">
        /// Zero-based start index of the resultants area where the merge can take.
        /// </param>
        /// <param name="mergeHoleLength">
        /// Length of the resultants where the merge can take place.
        /// </param>
        /// <param name="secondDataStart">
        /// The 2nd index of the data to be merged in so far.
        /// </param>
        /// <param name="secondDataEnd">
        /// The final index of the array to be merged in.
        /// </param>
        ///
        /// <returns>
        /// A Tuple{int,int} where item1 is the amount of part1 or buffer consumed. until all of
        /// the buffer is merged we MUST repopulate with residual data. Item2 is the amount of
        /// data consumed from the 2nd part of the merge. This makes the next indices of the data
        /// to be merged. Also the caller may have to del with pushing part1 data from further
        /// back to the higher indices.
        /// </returns>
        private static Tuple<int, int> MergeDataFromBuffer(PatternPoint[] part1, int part1Start, int part1Length, PatternPoint[] results, int mergeHoleStart, int mergeHoleLength, int secondDataStart, int secondDataEnd)
        {
            // Writes stop at mergeHoleEnd even when both inputs still have data; the caller
            // refills and loops.
            int mergeHoleEnd = mergeHoleStart + mergeHoleLength;

            int part1Index = part1Start;
            int pastPart1 = part1Start + part1Length;

            int writePos = mergeHoleStart;

            int secondDataIndex = secondDataStart;
            // secondDataEnd is inclusive, hence the + 1.
            int secondDataLength = secondDataEnd - secondDataStart + 1;
            int pastSecondData = secondDataStart + secondDataLength;

            // nothing to be merged
            if (part1Length == 0)
            {
                return new Tuple<int, int>(0, 0);
            }

            // read and write takes place at the part1 buffer on LHS
            // the main challenge is that we must manage overwritting part2 of the merge
            // point to the first read

            // no need to check this repeated, until we have less than the merge hold size.
            if (secondDataLength == 0)
            {
                // only a comparison or 2 should be consumed in this case.
                int constConsumed = Math.Min(mergeHoleLength, part1Length);

                // just case a laggart is here moving it up the stack
                Array.Copy(part1, part1Start, results, writePos, constConsumed);

                return new Tuple<int, int>(constConsumed, 0);
            }

            PatternPoint readChk = part1[part1Index];
            PatternPoint readMerge = results[secondDataIndex];

            double mechkVal = readChk.Mass;
            double mergeVal = readMerge.Mass;

            while (writePos < mergeHoleEnd)
            {
                // Strict less-than takes the right-half point first on equal masses, so this merge
                // is not stable.
                if (mechkVal < mergeVal)
                {
                    // capture a valid PatternPoint
                    results[writePos++] = readChk;

                    // we are at the end of data brought into buffer
                    if (++part1Index >= pastPart1)
                    {
                        break;
                    }

                    readChk = part1[part1Index];
                    mechkVal = readChk.Mass;
                }
                else
                {
                    // capture a valid PatternPoint
                    results[writePos++] = readMerge;

                    // Right-half points are read from results, the same array that is written,
                    // which holds only while writePos stays at or below secondDataIndex.
                    if (++secondDataIndex < pastSecondData)
                    {
                        readMerge = results[secondDataIndex];
                        mergeVal = readMerge.Mass;
                    }
                    else
                    {
                        // break out when the right hand side of a merge needs data but there is no more data
                        // add any residual
                        int remainLHS = pastPart1 - part1Index;
                        int stillRecord = mergeHoleEnd - writePos;
                        int lastConsumed = Math.Min(remainLHS, stillRecord);
                        Array.Copy(part1, part1Index, results, writePos, lastConsumed);
                        part1Index += lastConsumed;

                        // no moe LHS data to consume, and no more to check
                        break;
                    }
                }
            }

            // The caller uses both counts to slide the buffer and advance the write and read
            // positions.
            int part1Consumed = part1Index - part1Start;
            int part2Consumed = secondDataIndex - secondDataStart;

            return new Tuple<int, int>(part1Consumed, part2Consumed);
        }

        /// <summary>
        /// Merge data. Field length2 holds results from a merge and is a wee bit further
        /// advanced than part1.
        /// </summary>
        ///
        /// <param name="part1">
        /// Array for partition 1, indexed contiguously.
        /// </param>
        /// <param name="part1Start">
        /// The 1st index of partition 1.
        /// </param>
        /// <param name="part1Filled">
        /// Number of items in partition 1.
        /// </param>
        /// <param name="results">
        /// Array containing the second part of the merge and the place where the results are
        /// written.
        /// </param>
        /// <param name="startIndex">
        /// Zero-based index of where the result is to be written.
        /// </param>
        /// <param name="secondData">
        /// The 2nd index of the data to be merged in so far.
        /// </param>
        /// <param name="length2">
        /// The number of items remaining in the second merge partition.
        /// </param>
        private static void MergeDataOverlapped(PatternPoint[] part1, int part1Start, int part1Filled, PatternPoint[] results, int startIndex, int secondData, int length2)
        {
            int part1Index = part1Start;
            int secondDataIndex = secondData;

            // position always the next index free for writing in simData
            int writePos = startIndex;

            int pastPart1 = part1Start + part1Filled;
            int pastSecondData = secondData + length2;

            int releventCount = part1Filled;

            // nothing to be merged
            if (releventCount == 0)
            {
                return;
            }

            // With no right-half data the whole buffer is copied to the target directly.
            if (length2 == 0)
            {
                // just case a laggart is here moving it up the stack
                Array.Copy(part1, part1Start, results, startIndex, releventCount);
                return;
            }

            PatternPoint readChk = part1[part1Index];
            PatternPoint readMerge = results[secondDataIndex];

            double mechkVal = readChk.Mass;
            double mergeVal = readMerge.Mass;

            while (true)
            {
                // There is no bound on writePos; the caller must make part1Filled + length2 fit
                // between startIndex and the end of the right half.
                if (mechkVal < mergeVal)
                {
                    // capture a valid PatternPoint
                    results[writePos++] = readChk;

                    // we are at the end of data brought into buffer
                    if (++part1Index >= pastPart1)
                    {
                        break;
                    }

                    readChk = part1[part1Index];
                    mechkVal = readChk.Mass;
                }
                else
                {
                    // capture a valid PatternPoint
                    results[writePos++] = readMerge;

                    if (++secondDataIndex >= pastSecondData)
                    {
                        // the entire end of the part1 buffer gets copied in,
                        // as it is all virgin ground, and all done at the end of the unmerged data
                        Array.Copy(part1, part1Index, results, writePos, pastPart1 - part1Index);

                        // duty is done
                        break;
                    }

                    readMerge = results[secondDataIndex];
                    mergeVal = readMerge.Mass;
                }
            }
        }

        /// <summary>
        /// Sorts the input elements into ascending order.
        /// </summary>
        ///
        /// <param name="input">
        /// Array containing the data.
        /// </param>
        /// <param name="start">
        /// The start index within the array.
        /// </param>
        /// <param name="length">
        /// The number of elements to sort.
        /// </param>
        private static void Sort(PatternPoint[] input, int start, int length)
        {
            QuickSort(input, start, start + length - 1);
        }

        /// <summary>
        /// Quick sort array by Mass.
        /// </summary>
        ///
        /// <param name="input">
        /// Array to sort.
        /// </param>
        /// <param name="left">
        /// Left most index.
        /// </param>
        /// <param name="right">
        /// Right most index.
        /// </param>
        private static void QuickSort(PatternPoint[] input, int left, int right)
        {
            while (left < right)
            {
                int first;
                PatternPoint temp;
                PatternPoint key;
                double keyFloat;
                int iLm1;
                int k;

                int i0 = right - 1;
                first = left;

                // if array has only two elements.
                if (i0 == first)
                {
                    if (input[left].Mass > input[right].Mass)
                    {
                        PatternPoint temp1 = input[left];
                        input[left] = input[right];
                        input[right] = temp1;
                    }

                    return;
                }

                int middle = (left + right) / 2;

                key = input[middle];
                keyFloat = key.Mass;

                // swaps middle element with right most element.
                input[middle] = input[right];

                iLm1 = left;
                k = left;

                // partitions element.
                while (k < i0)
                {
                    if (input[k].Mass <= keyFloat)
                    {
                        temp = input[k];
                        input[k] = input[iLm1];
                        input[iLm1] = temp;
                        iLm1++;
                    }

                    k++;

                    if (input[k].Mass <= keyFloat)
                    {
                        temp = input[k];
                        input[k] = input[iLm1];
                        input[iLm1] = temp;
                        iLm1++;
                    }

                    k++;
                }

                while (k < right)
                {
                    if (input[k].Mass <= keyFloat)
                    {
                        temp = input[k];
                        input[k] = input[iLm1];
                        input[iLm1] = temp;
                        iLm1++;
                    }

                    k++;
                }

                input[right] = input[iLm1];
                input[iLm1] = key;

                // recursively sorts using QuickSort algorithm.
                QuickSort(input, left, iLm1 - 1);
                left = iLm1 + 1;
            }
        }
    }
}
