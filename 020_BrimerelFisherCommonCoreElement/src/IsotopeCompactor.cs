/*
 * Shrinks the per-element isotope tables of an ElementList chain so that later counting and
 * pattern building have fewer entries to handle. Each table is copied into a PatternPoint array,
 * sorted by mass, grouped within a tolerance scaled from monoMass, and written back in abundance
 * order through ReplaceIsotopes. Some element pairs are also folded into one table, by direct
 * convolution for small tables or by mass binning for large ones, and the absorbed element is then
 * unlinked from the Next chain. Pruning divides the cutoff by the product of the largest
 * abundances of the other linked elements, and treats each table's last entry as its largest.
 */
using System;

namespace BrimerelFisher.CommonCore.Element
{
    internal class IsotopeCompactor
    {
        /// <summary>
        /// Forwarded to each mass sort; the combination count inside ConvoluteTables always runs
        /// single-threaded.
        /// </summary>
        private readonly bool _mayUseThreads;

        public IsotopeCompactor(bool mayUseThreads)
        {
            _mayUseThreads = mayUseThreads;
        }

        /// <summary>
        /// Compacts each multi-isotope table in place and returns maxIonCombinations reduced by the
        /// shrinkage. When both a C and an H table were found, it then folds H and N into C, and O
        /// into S. The object at position 0 is never dropped: when the absorbed element sits there,
        /// the next element's data and link are copied into it instead, so element 0 stays the
        /// first object of the chain.
        /// </summary>
        public long CompactCloseElementMasses(ElementList list, long maxIonCombinations, double massTolerance, double monoMass, double cutoff)
        {
            var elementArray = list.ToArray();
            // Positions of the single-letter C, H, N, O and S tables; -1 means not found. Later
            // decrements can push an unfound index further below zero with no effect, because
            // every use checks for >= 0.
            var cIndex = -1;
            var hIndex = -1;
            var nIndex = -1;
            var oIndex = -1;
            var sIndex = -1;


            for (var elementIndex = 0; elementIndex < elementArray.Length; elementIndex++)
            {
                var element = elementArray[elementIndex];
                int size = element._tableElementsAllocated;
                // A table with one entry has nothing to group.
                if (size <= 1)
                {
                    continue;
                }

                // An element with a single isotope is left alone.
                if (element._numberOfIsotopes <= 1)
                {
                    continue;
                }

                var mnemonic = element.IsotopeMnemonic[0];
                var mnemonicSingle = (element.IsotopeMnemonic.Length == 1);

                // Two-isotope C, H and N tables with at least three entries are only recorded for
                // the merges below and are not compacted here; any other two-isotope element, or
                // one with a multi-letter mnemonic or fewer than three entries, is skipped.
                if (element._numberOfIsotopes == 2)
                {
                    if ((size < 3) || !mnemonicSingle)
                    {
                        continue;
                    }

                    switch (mnemonic)
                    {
                        case 'C': cIndex = elementIndex; break;
                        case 'H': hIndex = elementIndex; break;
                        case 'N': nIndex = elementIndex; break;
                    }

                    continue;
                }

                // O and S tables with three or more entries are recorded for the O-into-S merge
                // but, unlike C, H and N, still go through the compaction below.
                if (mnemonicSingle)
                {
                    switch (mnemonic)
                    {
                        case 'O': if (size >= 3) { oIndex = elementIndex; } break;
                        case 'S': if (size >= 3) { sIndex = elementIndex; } break;
                    }
                }


                var isotopeList = ExtractIsotopes(element);
                PatternPoint.SortInMassOrder(isotopeList, _mayUseThreads);

                // Tolerance scaled to this element's lightest mass. For example, massTolerance
                // 0.01 at monoMass 1000 with a lightest isotope of 100 groups peaks lying within
                // 0.001 of each other.
                var massLimit = massTolerance * isotopeList[0].Mass / monoMass;
                int size1 = isotopeList.Length;
                var newSize = CompactMasses(massLimit, isotopeList, size1, cutoff);
                // No two peaks were grouped and none were dropped, so the table stays as it was.
                if (newSize >= size1)
                {
                    continue;
                }

                // The table is stored in ascending abundance order, which the counting code relies
                // on when it reads from the last entry downward.
                PatternPoint.SortInAbundanceOrder(isotopeList,0,newSize);
                var sizeRatio = ReplaceIsotopes(element, isotopeList, newSize);
                if (sizeRatio >= 1.0)
                {
                    continue;
                }

                // Scales the combination budget by (2r+1)/3, where r is the new size over the old.
                // Halving a table (r = 0.5) turns 900000 into 600000; the cast truncates any
                // fraction.
                maxIonCombinations = (long)(maxIonCombinations * ( (sizeRatio *2.0 + 1.0) / 3.0));
            }

            if (    ( hIndex >= 0 )
                &&  ( cIndex >= 0 )  
                &&  ( elementArray.Length >= 4 )  ) // since we are moving the C out of position 0, make sure we still have something in the other positions
            {
                // Folds H's table into C's. C keeps the combined table, so H must then be removed
                // from both the chain and the array.
                MergeIsotopes(massTolerance, monoMass, cutoff, elementArray, cIndex, hIndex);

                if (hIndex == 0)   // copy next to top element
                {
                    // Element 0 takes over element 1's data and link, so the object at position 0
                    // now stands for the following element, and every tracked index moves down
                    // one.
                    elementArray[0].CopyFrom(elementArray[1]);
                    elementArray[0].Next = elementArray[1].Next;
                    Array.Copy(elementArray,2,elementArray,1,elementArray.Length-2);
                    nIndex--;
                    cIndex--;
                    oIndex--;
                    sIndex--;
                }
                else                  // back one and set the next pointers appropriately
                {
                    // Unlinks H by pointing its predecessor past it, then shifts the later entries
                    // down one place, decrementing each tracked index whose entry moves.
                    elementArray[hIndex-1].Next = elementArray[hIndex].Next;
                    for (int i= hIndex; i< (elementArray.Length-1); i++)
                    {
                        int j= (i+1);
                        if( j == nIndex ) { nIndex--; }
                        if( j == cIndex ) { cIndex--; }
                        if( j == oIndex ) { oIndex--; }
                        if( j == sIndex ) { sIndex--; }
                        elementArray[i] = elementArray[j];
                    }
                }

                if (nIndex >= 0)
                {
                    // N is folded into the already combined C table in the same way, using the
                    // indexes corrected by the H removal.
                    MergeIsotopes(massTolerance, monoMass, cutoff, elementArray, cIndex, nIndex);

                    if (nIndex == 0)   // copy next to top element
                    {
                        elementArray[0].CopyFrom(elementArray[1]);
                        elementArray[0].Next = elementArray[1].Next;
                        Array.Copy(elementArray,2,elementArray,1,elementArray.Length-2);
                        cIndex--;
                        oIndex--;
                        sIndex--;
                    }
                    else                  // back one and set the next pointers appropriately
                    {
                        elementArray[nIndex-1].Next = elementArray[nIndex].Next;
                        for (int i= nIndex; i< (elementArray.Length-1); i++)
                        {
                            int j= (i+1);
                            if( j == cIndex ) { cIndex--; }
                            if( j == oIndex ) { oIndex--; }
                            if( j == sIndex ) { sIndex--; }
                            elementArray[i] = elementArray[j];
                        }
                    }

                    if( ( oIndex >= 0 ) && ( sIndex >= 0 ) )
                    {
                        // O is folded into S, with S keeping the result. O is then unlinked, but
                        // the array is not shifted because no index is used after this point.
                        MergeIsotopes(massTolerance, monoMass, cutoff, elementArray, sIndex, oIndex);

                        if (oIndex == 0)   // copy next to top element
                        {
                            elementArray[0].CopyFrom(elementArray[1]);
                            elementArray[0].Next = elementArray[1].Next;
                        }
                        else                  // back one and set the next pointers appropriately
                        {
                            elementArray[oIndex-1].Next = elementArray[oIndex].Next;
                        }
                    }
                }
            } // end special handling for C,H,N,O,S masses only

            return (maxIonCombinations);
        }

        /// <summary>
        /// Compacts every table with the ratio rule of CompactSmallPeaks, then folds the chain
        /// together from its tail: each last element is merged into the one before it and detached.
        /// Returns the product of the compacted table sizes, taken before any merging; for example,
        /// sizes 3, 4 and 5 give 60. Tail merging stops at the first pair whose sizes multiply to
        /// 20000000 or more, which leaves that pair and every earlier element separate.
        /// </summary>
        public long MergeSmallPeaks(ElementList list, double massTolerance, double monoMass, double cutoff, double ratio)
        {
            long rejectionFactor = 1;

            var elementArray = list.ToArray();

            foreach (var element in elementArray)
            {
                var isotopeList = ExtractIsotopes(element);
                PatternPoint.SortInMassOrder(isotopeList, _mayUseThreads);

                // Tolerance is scaled to the lightest mass of this element, as in
                // CompactCloseElementMasses.
                var newSize = CompactSmallPeaks((massTolerance * isotopeList[0].Mass) / monoMass, isotopeList, isotopeList.Length, cutoff, ratio);
                PatternPoint.SortInAbundanceOrder(isotopeList,0,newSize);
                ReplaceIsotopes(element, isotopeList, newSize);
                rejectionFactor *= newSize;
            }

            for( int groupIndex = (elementArray.Length-1); groupIndex>0;groupIndex--)
            {
                // note that we work from the end, so groupIndex -1 is after the groupIndex we are merging
                
                var lastElement = elementArray[groupIndex -1];
                var currentElement = elementArray[groupIndex];

                // The chain walk starts at element 0. Elements merged so far have already been
                // detached, so it covers only the remaining linked elements, leaving out the two
                // in this pair.
                var largest = FindLargestNotIncluding(elementArray[0], lastElement, currentElement);

                // Assuming each other element contributes at most its largest abundance, a partial
                // product must exceed cutoffholder for the full product to exceed cutoff. For
                // example, cutoff 0.0001 with the other elements' largest abundances multiplying
                // to 0.5 gives 0.0002.
                var cutoffholder = cutoff / largest;
                if( ( lastElement._tableElementsAllocated * currentElement._tableElementsAllocated ) >= 20000000 )
                {
                    break;
                }

                MergeIsotopesWithSmaller(massTolerance, monoMass, cutoffholder, lastElement, currentElement, ratio);
                // currentElement is the tail and its isotopes now live in lastElement, so cutting
                // this link makes lastElement the tail for the next pass.
                lastElement.Next = null;
            }

            return rejectionFactor;
        }

        /// <summary>
        /// Multiplies the last abundance of each chain element from list onward, skipping current.
        /// Returns 1.0 when nothing else is linked.
        /// </summary>
        internal static double FindLargestNotIncluding( ElementList list, ElementList current )
        {
            var answer = 1.0;

            while ( list != null )
            {
                if( list != current )
                {
                    answer *= list._abundances[list._tableElementsAllocated - 1];
                }
                list = list.Next;
            }
            return( answer );
        }
        #region private methods

        /// <summary>
        /// Groups points already sorted by ascending mass. Each group starts at the next unread
        /// point and takes every following point whose mass is below the start mass plus
        /// massTolerance. A group becomes one point with the abundance-weighted mean mass and the
        /// summed abundance, written back into the same array; groups whose sum is at or below
        /// cutoff are dropped. The write index never passes the read index, so nothing unread is
        /// overwritten. For example, 12.000 at 0.989 and 12.003 at 0.011 with tolerance 0.005
        /// become one point of mass 12.000033 and abundance 1.0. Returns how many points were kept.
        /// </summary>
        private static int CompactMasses(double massTolerance, PatternPoint[] points, int isoptopes, double cutoff)
        {
            int isotopesFilled = 0;
            int isotopesToReView = 0;

            while (isotopesToReView < isoptopes)
            {
                var startIndex = isotopesToReView++;
                var maxMass = points[startIndex].Mass + massTolerance;
                var startPoint =  points[startIndex];

                double weightedMassSum = startPoint.Mass * startPoint.Abundance;
                double abundanceSum = startPoint.Abundance;

                // The window is measured from the group's first point, so a run of closely spaced
                // peaks is split once it spans more than the tolerance.
                while( isotopesToReView < isoptopes && points[isotopesToReView].Mass < maxMass )
                {
                    var groupPoint = points[isotopesToReView++];
                    abundanceSum += groupPoint.Abundance;
                    weightedMassSum += groupPoint.Mass*groupPoint.Abundance;
                }

                if( abundanceSum > cutoff )
                {
                    points[isotopesFilled++] = new PatternPoint {Mass= (weightedMassSum /abundanceSum), Abundance = abundanceSum};
                }

            }

            return isotopesFilled;
        }

        /// <summary>
        /// Same grouping as CompactMasses, except that a point within the tolerance joins the group
        /// only when either the group's running sum or the point's abundance is below the other
        /// divided by ratio. A point of comparable size ends the group and starts the next one.
        /// </summary>
        private static int CompactSmallPeaks(double massTolerance, PatternPoint[] points, int isoptopes, double cutoff, double ratio = 10.0)
        {
            int isotopesFilled = 0;
            var isotopesToReView = 0;

            while (isotopesToReView < isoptopes)
            {
                var startIndex = isotopesToReView++;
                var maxMass = points[startIndex].Mass + massTolerance;
                var startPoint =  points[startIndex];

                double weightedMassSum = startPoint.Mass * startPoint.Abundance;
                double abundanceSum = startPoint.Abundance;

                while( isotopesToReView < isoptopes && points[isotopesToReView].Mass < maxMass )
                {
                    var nextAbundance = points[isotopesToReView].Abundance;
                    // With ratio 10 and a running sum of 0.5, a next abundance of 0.03 is below
                    // 0.05 and joins. A next abundance of 0.2 is neither below 0.05 nor is 0.5
                    // below 0.02, so the group ends.
                    if( !( nextAbundance < ( abundanceSum / ratio )) && !( abundanceSum < ( nextAbundance / ratio ) ) )
                    {
                        break;
                    }
                    
                    var groupPoint = points[isotopesToReView++];
                    abundanceSum += groupPoint.Abundance;
                    weightedMassSum += groupPoint.Mass*groupPoint.Abundance;
                }

                if( abundanceSum > cutoff )
                {
                    points[isotopesFilled++] = new PatternPoint {Mass= (weightedMassSum /abundanceSum), Abundance = abundanceSum};
                }

            }

            return isotopesFilled;
        }

        /// <summary>
        /// Forms the pairwise products of two tables that exceed cutoff, each with the sum of the
        /// two masses. The array is sized by running a single-threaded IsotopeCounter over a
        /// two-element copy of the pair, capped at size1*size2. The returned count tells how many
        /// leading slots were filled.
        /// </summary>
        private static Tuple<PatternPoint[], int> ConvoluteTables(ElementList set1, ElementList set2, double cutoff)
        {
            var isotopeCount = new IsotopeCounter(false);

            // create the new list and solidify the linked elements

            int size1 = set1._tableElementsAllocated;
            int size2 = set2._tableElementsAllocated;

            // The copies are linked only to each other, so the counter sees exactly these two
            // tables and not the rest of the originals' chain.
            var tempList = new ElementList(set1);
            tempList.Next = new ElementList(set2);
            tempList.Next.Next = null;

            var tableSizeinitial = isotopeCount.GetIsotopeCount(tempList, cutoff, size1 * size2);

            var workTable = new PatternPoint[(int)tableSizeinitial];

            var tableSize = 0;

            // Both loops start at the last entry, the largest abundance. Once a product falls to
            // cutoff, every remaining set2 entry gives a smaller product, so the inner loop can
            // stop.
            for (var index1 = (size1 - 1); index1 >= 0; index1--)
            {
                var mass1 = set1._masses[index1];
                var temp = set1._abundances[index1];
                for (var index2 = (size2 - 1); index2 >= 0; index2--)
                {
                    var newAbund = temp * set2._abundances[index2];
                    if (newAbund <= cutoff)
                    {
                        break;
                    }

                    workTable[tableSize].Mass = mass1 + set2._masses[index2];
                    workTable[tableSize++].Abundance = newAbund;
                }
            }

            return new Tuple<PatternPoint[], int>(workTable, tableSize);
        }

        /// <summary>
        /// Copies only the first _tableElementsAllocated entries, because the backing arrays can be
        /// longer once ReplaceIsotopes has reused them.
        /// </summary>
        private static PatternPoint[] ExtractIsotopes(ElementList list)
        {
            var tableSize = list._tableElementsAllocated;
            var masses = list._masses;
            var abundances = list._abundances;
            var points = new PatternPoint[tableSize];

            for (var index = 0; index < tableSize; index++)
            {
                points[index].Mass = masses[index];
                points[index].Abundance = abundances[index];
            }

            return points;
        }

        /// <summary>
        /// Reads the binner's bins in blocks of FlaggedDataBuffer.BufferGroupStep, skipping blocks
        /// whose group flag is unset and keeping each nonzero bin. Each kept point's mass is the
        /// bin's stored mass divided by its abundance. The output has BinsFilled slots, and
        /// resultsFilled gives how many were used.
        /// </summary>
        private static void ExtractPatternFromBins(PatternBinner binner, out PatternPoint[] pointsList, out int resultsFilled)
        {
            pointsList = new PatternPoint[binner.BinsFilled];
            resultsFilled = 0;

            var bins = binner.Bins;
            var groups = bins.BufferGroup;
            var buffer = bins.Buffer;
            var mass = buffer.MassArray;
            var abundance = buffer.IntensityArray;

            var length = bins.Length;
            var index = 0;
            var groupIndex = 0;

            while (index < length)
            {
                if (groups[groupIndex])
                {
                    // The last block can be shorter than a full step.
                    var maxIndex = Math.Min(length, index + FlaggedDataBuffer.BufferGroupStep);
                    for (var innerIndex = index; innerIndex < maxIndex; innerIndex++)
                    {
                        if (abundance[innerIndex] != 0.0)
                        {
                            pointsList[resultsFilled].Abundance = abundance[innerIndex];
                            pointsList[resultsFilled++].Mass = mass[innerIndex] / abundance[innerIndex];
                        }
                    }
                }

                index += FlaggedDataBuffer.BufferGroupStep;
                groupIndex++;
            }
        }

        /// <summary>
        /// Large-table alternative to convolution: every combined point is accumulated into mass
        /// bins one tolerance wide. For example, save masses 100 to 110 and merge masses 50 to 60
        /// span 150 to 170 with a center of 160. With tolerance 0.01 at monoMass 1000, the bin
        /// width is 0.0016, the offset is 149.9968 and there are 12504 bins.
        /// </summary>
        private static void MergeIsotopes2(double massTolerance, double monoMass, double cutoff, ElementList saveItem, ElementList mergeItem)
        {
            var saveMinMax = ElementList.FindMinMax(saveItem._masses, saveItem._tableElementsAllocated);
            var mergeMinMax = ElementList.FindMinMax(mergeItem._masses, mergeItem._tableElementsAllocated);


            var startingMass = saveMinMax.Item1 + mergeMinMax.Item1;
            var endingMass = saveMinMax.Item2 + mergeMinMax.Item2;

            var massCenter = (startingMass + endingMass) / 2;

            var mzTolerance = massTolerance * massCenter / monoMass;
            // The range starts two bin widths below the lowest combined mass, but never below
            // zero.
            var massOffset = Math.Max(0.0, startingMass - 2 * mzTolerance);
            var numberOfMassBins = (int)((endingMass + 2 * mzTolerance - massOffset) / mzTolerance);

            var binner = new PatternBinner{BinDivisions = 1, ExponentialScan=false};
            binner.Initialize(mzTolerance, massOffset);                                  // initialize to bin the results of this mass range
            binner.CreateOutputBins(numberOfMassBins,false);                      // bin on this mass range, linearizing the results

            var abundances = saveItem._abundances;
            var masses =  saveItem._masses;

            for (var saveIndex = 0; saveIndex < saveItem._tableElementsAllocated; saveIndex++)
            {
                // Adds the merge table shifted by each save entry's mass and scaled by its
                // abundance. The threshold passed is cutoff over that abundance, the level a merge
                // entry must pass for the product to pass cutoff.
                binner.AddIsotopesLinear(mergeItem, abundances[saveIndex], masses[saveIndex], cutoff / abundances[saveIndex]);
            }

            PatternPoint[] pointsList;
            int resultsFilled;
            ExtractPatternFromBins(binner, out pointsList, out resultsFilled);

            PatternPoint.SortInAbundanceOrder(pointsList,0,resultsFilled);
            ReplaceIsotopes(saveItem, pointsList, resultsFilled);  // save the results
        }

        /// <summary>
        /// Writes results into the list's arrays, allocating new ones when the old ones are too
        /// short or shared. Returns the new count over the old one; for example, 8 of 12 gives
        /// 0.667. The ratio is taken before _tableElementsAllocated is overwritten.
        /// </summary>
        private static double ReplaceIsotopes(ElementList list, PatternPoint[] results, int resultsFilled)
        {
            if (list._masses.Length < resultsFilled || list.SharedData) // if shared, masses and abundance are NOT reference types, so can't replace
            {
                list._masses = new double[resultsFilled];
                list._abundances = new double[resultsFilled];
            }

            var mass = list._masses;
            var abundance = list._abundances;
            var index = 0;
            // Copies five entries per pass while more than four remain, then finishes the
            // remainder one by one.
            while (index < resultsFilled - 4)
            {
                mass[index] = results[index].Mass;
                abundance[index] = results[index++].Abundance;
                mass[index] = results[index].Mass;
                abundance[index] = results[index++].Abundance;
                mass[index] = results[index].Mass;
                abundance[index] = results[index++].Abundance;
                mass[index] = results[index].Mass;
                abundance[index] = results[index++].Abundance;
                mass[index] = results[index].Mass;
                abundance[index] = results[index++].Abundance;
            }
            while (index < resultsFilled)
            {
                mass[index] = results[index].Mass;
                abundance[index] = results[index++].Abundance;
            }

            var changeRatio = resultsFilled / ((double)list._tableElementsAllocated);

            list._tableElementsAllocated = resultsFilled;
            return (changeRatio);
        }

        /// <summary>
        /// Same product of last-entry abundances as the static overload, but skips two elements:
        /// the pair being merged.
        /// </summary>
        private double FindLargestNotIncluding( ElementList list, ElementList first , ElementList second )
        {
            var answer = 1.0;

            while ( list != null )
            {
                if ((list != first) && (list != second))
                {
                    answer *= list._abundances[list._tableElementsAllocated - 1];
                }
                list = list.Next;
            }
            return( answer );
        }

        /// <summary>
        /// Folds mergeItem's table into saveItem's. Direct convolution is used when the size
        /// product is below 200000 and binning otherwise. The cutoff is first divided by the
        /// largest abundances of the other linked elements.
        /// </summary>
        private void MergeIsotopes(double massTolerance, double monoMass, double cutoff, ElementList[] elementArray, int saveIndex, int mergeIndex)
        {
            var saveItem = elementArray[saveIndex];
            var mergeItem = elementArray[mergeIndex];

            var largest = FindLargestNotIncluding(elementArray[0], saveItem, mergeItem);
            var cutoffholder = cutoff / largest;
            if( ( saveItem._tableElementsAllocated * mergeItem._tableElementsAllocated ) < 200000 )
            {
                MergeIsotopes1(massTolerance, monoMass, cutoffholder, saveItem, mergeItem);
            }
            else
            {
                MergeIsotopes2(massTolerance, monoMass, cutoffholder, saveItem, mergeItem);
            }
        }

        /// <summary>
        /// Convolutes the pair, sorts the products by mass, groups them within the tolerance scaled
        /// to the lightest product mass, and stores the result in saveItem in abundance order.
        /// </summary>
        private void MergeIsotopes1(double massTolerance, double monoMass, double cutoff, ElementList saveItem, ElementList mergeItem)
        {
            var (results, resultsFilled) = ConvoluteTables(saveItem, mergeItem, cutoff);

            PatternPoint.SortInMassOrder(results, 0, resultsFilled, _mayUseThreads);

            var newSize = CompactMasses((massTolerance * results[0].Mass) / monoMass, results, resultsFilled, cutoff);
            PatternPoint.SortInAbundanceOrder(results,0,newSize);
            ReplaceIsotopes(saveItem, results, newSize);
        }

        /// <summary>
        /// Same steps as MergeIsotopes1, except that the products are grouped with the ratio rule
        /// of CompactSmallPeaks.
        /// </summary>
        private void MergeIsotopesWithSmaller(double massTolerance, double monoMass, double cutoff, ElementList saveItem, ElementList mergeItem, double ratio)
        {
            var (results, resultsFilled) = ConvoluteTables(saveItem, mergeItem, cutoff);
            PatternPoint.SortInMassOrder(results, 0, resultsFilled, _mayUseThreads);

            var newSize = CompactSmallPeaks((massTolerance * results[0].Mass) / monoMass, results, resultsFilled, cutoff, ratio);
            PatternPoint.SortInAbundanceOrder(results,0,newSize);
            ReplaceIsotopes(saveItem, results, newSize);
        }

        #endregion

    }
}
