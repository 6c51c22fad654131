using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using BrimerelFisher.CommonCore.Data.Interfaces;

namespace BrimerelFisher.CommonCore.Element {
    /// <summary>
    /// This class returns a simulation value for each cell group.
    /// </summary>
    [Serializable]
    public struct SimulationResult : IComparable<SimulationResult>
    {
        #region Private Fields
        /// <summary>
        /// mass value of the cell.
        /// </summary>
        private double _mass;

        /// <summary>
        /// The relative abundance value for the mass.
        /// </summary>
        private double _abundance;

        /// <summary>
        /// The set of isotopes that make up the mass.
        /// </summary>
        private List<SimulatedIsotope> _isotopes;

        /// <summary>
        /// The read-only access object for isotopes.
        /// </summary>
        private ReadOnlyCollection<SimulatedIsotope> _readOnlyIsotopes;

        /// <summary>
        /// Charge carried by the simulated mass.
        /// </summary>
        private short _charge;

        #endregion Private Fields

        #region Public Properties

        /// <summary>
        /// Gets or sets the mass value of the cell.
        /// </summary>
        public double Mass {
            readonly get => this._mass;

            set => this._mass = value;
        }

        /// <summary>
        /// Gets or sets the relative abundance value of the cell.
        /// </summary>
        public double Abundance {
            readonly get => this._abundance;

            set => this._abundance = value;
        }

        /// <summary>
        /// Gets the set of isotopes that make up the cell mass.
        /// </summary>
        public ReadOnlyCollection<SimulatedIsotope> Isotopes {
            get {
                // The wrapper is created lazily over the current list. It is a view, so later
                // changes to that list show through it. Because this is a struct, a copy made
                // before the first read keeps its own null cache and builds a wrapper of its own.
                this._readOnlyIsotopes ??= this._isotopes is null
                    ? null
                    : new ReadOnlyCollection<SimulatedIsotope>(this._isotopes);

                return this._readOnlyIsotopes;
            }
        }

        /// <summary>
        /// Gets or sets the internal list of isotopes.
        /// </summary>
        internal List<SimulatedIsotope> InternalIsotopes {
            get => this._isotopes;

            set {
                // The cached wrapper still points at the old list, so it is dropped here. The next
                // read of Isotopes then wraps the new list.
                this._isotopes = value;
                this._readOnlyIsotopes = null;
            }
        }

        /// <summary>
        /// Gets or sets the charge carried by the simulated mass.
        /// </summary>
        public short Charge {
            readonly get => this._charge;

            set => this._charge = value;
        }

        #endregion Public Properties

        #region Public Operators

        /// <summary>
        /// Equality operator.
        /// </summary>
        /// <param name="left">
        /// Element to left of equality.
        /// </param>
        /// <param name="right">
        /// Element to right of equality.
        /// </param>
        /// <returns>
        /// True if they are equal otherwise false.
        /// </returns>
        public static bool operator ==(SimulationResult left, SimulationResult right) => left.Equals(right);

        /// <summary>
        /// Inequality operator.
        /// </summary>
        /// <param name="left">
        /// Element to left of inequality.
        /// </param>
        /// <param name="right">
        /// Element to right of inequality.
        /// </param>
        /// <returns>
        /// True if they are not equal otherwise false.
        /// </returns>
        public static bool operator !=(SimulationResult left, SimulationResult right) => !left.Equals(right);

        #endregion Public Operators

        /// <summary>
        /// Converts the instance to a string.
        /// </summary>
        /// <param name="elements">
        /// The table of atomic element isotope abundances from which to simulate.
        /// </param>
        /// <param name="includeCharges">
        /// Whether to include the 'extra' electrons in the simulation.
        /// </param>
        /// <returns>
        /// The simulation as a string.
        /// </returns>
        public string ToString(IElementTable elements, bool includeCharges=true) =>
            this.ToStringInternal(elements, false, includeCharges);

        /// <summary>
        /// Both string forms share this body: isotopes are joined with '.', isotopes that render as
        /// empty are skipped, and a charge suffix is appended last. A null isotope list gives an
        /// empty string even when a charge is set.
        /// </summary>
        private string ToStringInternal(IElementTable elements, bool formatHtml, bool includeCharges) {
            if (this.InternalIsotopes is null) {
                return string.Empty;
            }

            StringBuilder returnString = new () {
                Length = 0
            };

            foreach (SimulatedIsotope isotope in this.InternalIsotopes) {
                string tempStr = isotope.ToString(elements, formatHtml);

                if (tempStr.Length != 0) {
                    // The separator goes in only once text exists, so a leading empty isotope
                    // never produces a leading dot.
                    if (returnString.Length != 0) {
                        _ = returnString.Append('.');
                    }

                    _ = returnString.Append(tempStr);
                }
            }

            if (includeCharges) {
                // A charge of 1 is written as a bare sign and larger charges as sign plus count,
                // e.g. 2 gives "+2" and -3 gives "-3". A charge of zero adds nothing.
                if (this.Charge > 0) {
                    if (this.Charge > 1) {
                        _ = returnString.AppendFormat("+{0:d}", this.Charge);
                    }
                    else {
                        _ = returnString.Append('+');
                    }
                }
                else {
                    // The magnitude is taken so that negative charges use the same format as
                    // positive ones.
                    int posCharge = -this.Charge;
                    if (posCharge > 0) {
                        if (posCharge > 1) {
                            _ = returnString.AppendFormat("-{0:d}", posCharge);
                        }
                        else {
                            _ = returnString.Append('-');
                        }
                    }
                }
            }
            return returnString.ToString();
        }

        /// <summary>
        /// Converts the instance to an HTML string.
        /// </summary>
        /// <param name="elements">
        /// The table of atomic element isotope abundances from which to simulate.
        /// </param>
        /// <param name="includeCharges">
        /// Whether to include the 'extra' electrons in the simulation.
        /// </param>
        /// <returns>
        /// The simulation as an HTML string.
        /// </returns>
        public string ToHtmlString(IElementTable elements, bool includeCharges=true) =>
            this.ToStringInternal(elements, true, includeCharges);

        #region override object

        /// <summary>
        /// Equality test for this instance vs another object.
        /// </summary>
        /// <param name="obj">
        /// The object to compare with this one.
        /// </param>
        /// <returns>
        /// True if the objects are equal. Otherwise false.
        /// </returns>
        public override bool Equals(object obj) {
            if (obj is not SimulationResult result) {
                return false;
            }

            // Mass, charge and abundance are compared with exact double equality, so values that
            // differ only by rounding count as unequal.
            if (this.Abundance == result.Abundance &&
                this.Charge == result.Charge &&
                this.Mass == result.Mass) {
                // Isotope lists are compared element by element and in order. A null list equals
                // only another null list, never an empty one.
                if (this._isotopes is not null &&
                   result._isotopes is not null) {
                    if (this._isotopes.Count != result._isotopes.Count) {
                        return false;
                    }

                    for (int i = 0; i < this._isotopes.Count; i++) {
                        if (this._isotopes[i] != result._isotopes[i]) {
                            return false;
                        }
                    }

                    return true;
                }

                if (this._isotopes is null &&
                    result._isotopes is null) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The hashcode that is unique to the equality of the values in this class.
        /// </summary>
        /// <returns>
        /// The hashcode.
        /// </returns>
        public override int GetHashCode() =>
            (int)(this.Abundance * 100.0 + this.Charge + (this.Mass * 10000.0));

        #endregion override object

        #region IComparable Members

        /// <summary>
        /// Compares the instance with an object to determine relative
        /// values.
        /// </summary>
        /// <param name="other">The other object.</param>
        /// <returns>-1 if less, 0 if equal, 1 if greater.</returns>
        public int CompareTo(SimulationResult other) {
            double otherMass;

            // Ordering uses mass only, so results with the same mass compare as 0 whatever their
            // abundance. If either mass is NaN, the result is 1.
            if (this.Mass < (otherMass = other.Mass)) {
                return -1;
            }
            return this.Mass == otherMass ? 0 : 1;
        }

        #endregion IComparable Members

        #region Private Methods

        /// <summary>
        /// Perform a two-way sort in parallel.
        /// </summary>
        /// <param name="simData">
        /// The data to sort.
        /// </param>
        /// <param name="startIndex">
        /// The start index for the sort.
        /// </param>
        /// <param name="length">
        /// The length over which to sort (including startIndex).
        /// </param>
        private static void Perform2ThreadSort(SimulationResult[] simData, int startIndex, int length) {
            // The first half goes to a background task and the second half is sorted on this
            // thread. Wait must finish before the merge, because the merge reads both halves.
            int splitLength = length / 2;

            Task parallelTask = Task.Factory.StartNew(() => {
                // The two ranges do not overlap, so both sorts can write to the same array at
                // once.
                Array.Sort(simData, startIndex, splitLength);
            });

            int len2 = length - splitLength;
            int secondDataStarts = splitLength + startIndex;

            Array.Sort(simData, secondDataStarts, len2);

            parallelTask.Wait();

            // The first half is copied out so the merge can write over its slots. The second half
            // is read where it already lies.
            MergeArrayParts(simData, startIndex, length, splitLength, secondDataStarts);
        }

        /// <summary>
        /// Perform a four-way sort in parallel.
        /// </summary>
        /// <param name="simData">
        /// The data to sort.
        /// </param>
        /// <param name="startIndex">
        /// The start index for the sort.
        /// </param>
        /// <param name="length">
        /// The length over which to sort (including startIndex).
        /// </param>
        private static void Perform4ThreadSort(SimulationResult[] simData, int startIndex, int length) {
            // This splits in half the same way, but each half is split again by
            // Perform2ThreadSort. That gives four sorted quarters, merged pairwise and then once
            // more here.
            int splitLength = length / 2;

            Task parallelTask = Task.Factory.StartNew(() => {
                Perform2ThreadSort(simData, startIndex, splitLength);
            });

            int len2 = length - splitLength;
            int secondDataStarts = startIndex + splitLength;

            Perform2ThreadSort(simData, secondDataStarts, len2);

            parallelTask.Wait();

            MergeArrayParts(simData, startIndex, length, splitLength, secondDataStarts);
        }

        /// <summary>
        /// Perform an eight-way sort in parallel.
        /// </summary>
        /// <param name="simData">
        /// The data to sort.
        /// </param>
        /// <param name="startIndex">
        /// The start index for the sort.
        /// </param>
        /// <param name="length">
        /// The length over which to sort (including startIndex).
        /// </param>
        private static void Perform8ThreadSort(SimulationResult[] simData, int startIndex, int length) {
            // Each half is handed to the four-way sort, so eight ranges are sorted at the same
            // time before the merges.
            int splitLength = length / 2;

            Task otherProcessor = Task.Factory.StartNew(() => {
                Perform4ThreadSort(simData, startIndex, splitLength);
            });

            int len2 = length - splitLength;
            int secondDataStarts = startIndex + splitLength;

            Perform4ThreadSort(simData, secondDataStarts, len2);

            otherProcessor.Wait();

            MergeArrayParts(simData, startIndex, length, splitLength, secondDataStarts);
        }

        /// <summary>
        /// Merges two sorted arrays into one.
        /// </summary>
        /// <param name="simData">
        /// The resulting array.
        /// </param>
        /// <param name="startIndex">
        /// Subarray start index.
        /// </param>
        /// <param name="length">
        /// Subarray length.
        /// </param>
        /// <param name="splitLength">
        /// Length of the first part.
        /// </param>
        /// <param name="secondDataStarts">
        /// Start of the second part.
        /// </param>
        private static void MergeArrayParts(SimulationResult[] simData, int startIndex, int length,
                                    int splitLength, int secondDataStarts) {
            // Only the first half is buffered. The write index can never pass the read index of
            // the second half, so the second half can be merged in place.
            SimulationResult[] part1 = new SimulationResult[splitLength];

            Array.Copy(simData, startIndex, part1, 0, splitLength);

            MergeDataOverlapped(part1, simData, startIndex, secondDataStarts, length);
        }

        /// <summary>
        /// Merges a newly filled array part into an existing array.
        /// </summary>
        /// <param name="part1">
        /// First part of the sorted data.
        /// </param>
        /// <param name="results">
        /// New sorted data result.
        /// </param>
        /// <param name="startIndex">
        /// Where to begin copying results into.
        /// </param>
        /// <param name="secondData">
        /// Second data results.
        /// </param>
        /// <param name="resultsLength">
        /// Max 'distance' from start to end of second part of the data (which is in its
        /// correct place already).
        /// </param>
        private static void MergeDataOverlapped(SimulationResult[] part1, SimulationResult[] results,
            int startIndex, int secondData, int resultsLength) {
            int part1Index = 0;
            int part2Index = secondData;
            int indexToStore = startIndex;
            int part1Length = part1.Length;
            // The second half is taken to be everything after part1 and to start right where it
            // ends. This holds because the callers split the range into two adjacent halves.
            int part2Length = resultsLength - part1Length;
            int resultsEnd = resultsLength + startIndex;

            // An empty first half means the range is already the sorted second half. An empty
            // second half means part1 only needs copying back.
            if (part1Length == 0) {
                return;
            }

            if (part2Length == 0) {
                Array.Copy(part1, 0, results, startIndex, part1Length);
                return;
            }

            SimulationResult s1 = part1[part1Index];
            SimulationResult s2 = results[part2Index];
            double mass1 = s1.Mass;
            double mass2 = s2.Mass;

            for (; ; ) {
                // On equal masses the second-half item is written first, so this merge is not
                // stable for ties.
                if (mass1 < mass2) {
                    results[indexToStore++] = s1;
                    // Once part1 runs out, the rest of the second half is already in its final
                    // place, so there is nothing left to copy.
                    if (++part1Index >= part1Length) {
                        break;
                    }
                    mass1 = (s1 = part1[part1Index]).Mass;
                }
                else {
                    results[indexToStore++] = s2;
                    if (++part2Index >= resultsEnd) {
                        // Once the second half runs out, what remains of part1 fills the tail of
                        // the range.
                        Array.Copy(part1, part1Index, results, indexToStore, part1Length - part1Index);
                        break;
                    }
                    mass2 = (s2 = results[part2Index]).Mass;
                }
            }
        }

        #endregion Private Methods

        #region Public Methods

        /// <summary>
        /// Sort a SimulationResult[] instance from lowest mass to higher mass.
        /// </summary>
        /// <param name="simData">The object to sort.</param>
        /// <param name="startIndex">The array start index to begin sorting.</param>
        /// <param name="length">The length to sort (includes startIndex).</param>
        public static void SortInMassOrder(SimulationResult[] simData, int startIndex, int length) {
            // The parallel paths are chosen from the size of the whole array, not from length. A
            // short range inside a large array is still split.
            if (Environment.Is64BitProcess) {
                // do the thread sorting only for 64-bit applications and for
                // larger sets (otherwise the overhead will be too great)
                if (simData.Length > 4000) {
                    if (simData.Length > 10000) {
                        if (simData.Length > 25000) {
                            Perform8ThreadSort(simData, startIndex, length);
                        }
                        else {
                            Perform4ThreadSort(simData, startIndex, length);
                        }
                    }
                    else {
                        Perform2ThreadSort(simData, startIndex, length);
                    }

                    // check for very large arrays
                    if (simData.Length > 500000) {
                        // After a merge on more than 500000 items, a collection is forced so the
                        // large temporary first-half buffers are reclaimed promptly.
                        GC.Collect();
                    }
                }
                else {
                    Array.Sort(simData, startIndex, length);
                }
            }
            else {
                Array.Sort(simData, startIndex, length);
            }
        }


        /// <summary>
        /// Sorts Simulation Results in abundance order.
        /// </summary>
        /// <param name="input">
        /// Results to sort.
        /// </param>
        /// <param name="startIndex">
        /// Where to begin sorting in the array.
        /// </param>
        /// <param name="length">
        /// How many to sort.
        /// </param>
        public static void SortInAbundanceOrder(SimulationResult[] input, int startIndex, int length) {
            // The quicksort takes an inclusive right index, so length 0 gives right = startIndex -
            // 1 and nothing is sorted.
            QuickSortAbundance(input, startIndex, (startIndex + length) - 1);
        }

        /// <summary>
        /// Performs an in-place quick sort on the Simulation Results.
        /// </summary>
        /// <param name="input">
        /// Data to sort.
        /// </param>
        /// <param name="left">
        /// Start index.
        /// </param>
        /// <param name="right">
        /// End index.
        /// </param>
        private static void QuickSortAbundance(SimulationResult[] input, int left, int right) {
            // Only the smaller part is sorted by recursion; the larger part loops. The stack
            // depth therefore stays logarithmic even for a worst-case split.
            while (left < right) {
                int last = right - 1;

                // very small sort -> handle it in-place
                if (last == left) {
                    if (input[left].Abundance > input[right].Abundance) {
                        SimulationResult s = input[left];
                        input[left] = input[right];
                        input[right] = s;
                    }

                    return;
                }

                int pivotIndex = (left + right) / 2;
                SimulationResult pivot = input[pivotIndex];
                // Items with an equal abundance go to both sides, alternately.
                double pivotAbundance = pivot.Abundance;

                // move the pivot out of the way into the high extreme
                input[pivotIndex] = input[right];

                // initialize indexes
                int resultIndex = left;
                int i;

                // This loop takes two items per pass and stops before last so that the i+1 access
                // stays at or below right-1. The loop after it handles any item left over.
                for (i = left; i < last; ++i) {
                    // less than (or equal to) the pivot goes to the low side, greater goes to high
                    if (input[i].Abundance <= pivotAbundance) {
                        SimulationResult temp = input[i];
                        input[i] = input[resultIndex];
                        input[resultIndex++] = temp;
                    }

                    // unroll for speed; strict less-than sends every other equal item high
                    if (input[++i].Abundance < pivotAbundance) {
                        SimulationResult temp = input[i];
                        input[i] = input[resultIndex];
                        input[resultIndex++] = temp;
                    }
                }

                for (; i < right; ++i) {
                    // less than (or equal to) the pivot goes to the low side, greater goes to high
                    if (input[i].Abundance <= pivotAbundance) {
                        SimulationResult temp = input[i];
                        input[i] = input[resultIndex];
                        input[resultIndex++] = temp;
                    }
                }

                // move the first high element to the high end
                input[right] = input[resultIndex];
                // put the pivot in its sorted spot
                input[resultIndex] = pivot;

                // sort the smaller hand
                // ok - we are sorting less for each depth, so 'recursion' through the stack (this saves
                // stack depth in worst-case behavior).
                if (resultIndex - left < right - resultIndex) {
                    QuickSortAbundance(input, left, resultIndex - 1);

                    // Instead of recursing on the larger hand, continue the loop with it
                    left = resultIndex + 1;
                }
                else {
                    QuickSortAbundance(input, resultIndex + 1, right);

                    // Instead of recursing on the larger hand, continue the loop with it
                    right = resultIndex - 1;
                }
            }
        }
        #endregion Public Methods
    }
}
