/*
 * Searches a mass spectrum for isotope patterns described by mass offsets and relative
 * intensities. Patterns are added to the list held in Settings, which stays sorted by offset and
 * has its most intense pattern marked as the reference. Each scan search copies that list into a
 * Filter and tries every peak that meets the intensity threshold as a candidate reference.
 * CompileFilter turns offsets and ratios into mass and intensity windows around that peak, and
 * FindPatternInScan collects the peaks inside those windows. Matches that share a peak are then
 * pruned so that only the more intense one survives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrimerelFisher.CommonCore.Data.Business;
using BrimerelFisher.CommonCore.Data.Interfaces;

namespace BrimerelFisher.CommonCore.Element
{
	public class IsotopePatternTracer
	{
		public IsotopePatternTraceSettings Settings { get; set; }

		/// <summary>
		/// Shortcut to the list in Settings, so every add, clear and search uses that same list,
		/// and replacing Settings replaces the filter.
		/// </summary>
		private List<MassPattern> MassPatternFilter
		{
			get { return Settings.MassPatternFilter; }
		}

		public IsotopePatternTracer()
		{
			Settings = new IsotopePatternTraceSettings();
		}

		//--------------------------------------------------------------------
		// Filter
		//--------------------------------------------------------------------
		public void AddMassPatternToFilter(double massOffset, double intensity, double intensityTolerance = double.NaN, bool isRequired = true)
		{
			// Mass tolerance and minimum intensity always come from the current Settings, and so
			// does the intensity tolerance unless a non-NaN value is passed, so NaN means use the
			// default; patterns already added keep the values they had when added.
			MassPattern mp = new MassPattern
			{
				MassOffset = massOffset,
				Intensity = intensity,
				MassTolerance = Settings.MassTolerance,
				IntensityTolerance = double.IsNaN(intensityTolerance) ? Settings.IntensityTolerance : intensityTolerance,
				MinimumIntensity = Settings.MinimumIntensity,
				IsRequired = isRequired
			};

			AddMassPatternToFilter(mp);
		}

		/// <summary>
		/// Rejects a NaN offset, a non-positive intensity or a negative tolerance or minimum with
		/// ArgumentOutOfRangeException before the list is changed.
		/// </summary>
		public void AddMassPatternToFilter(MassPattern massPattern)
		{
			if (double.IsNaN(massPattern.MassOffset)) { throw new ArgumentOutOfRangeException("MassOffset"); }
			if (massPattern.Intensity <= 0) { throw new ArgumentOutOfRangeException("Intensity"); }
			if (massPattern.IntensityTolerance < 0) { throw new ArgumentOutOfRangeException("IntensityTolerance"); }
			if (massPattern.MinimumIntensity < 0) { throw new ArgumentOutOfRangeException("MinimumIntensity"); }

			// A pattern whose offset is within 1E-9 of the new one is replaced rather than
			// duplicated, so adding offset 1.00335 twice leaves one entry holding the later
			// values.
			MassPatternFilter.RemoveAll(x => Math.Abs(x.MassOffset - massPattern.MassOffset) < 1E-9);
			MassPatternFilter.Add(massPattern);
			// Keeping the list ordered by offset makes the Filter and each match list report
			// elements in ascending offset, apart from the reference, which FindPatternInScan
			// places first.
			MassPatternFilter.Sort((a, b) => a.MassOffset.CompareTo(b.MassOffset));
			// The reference is recomputed after every add because the new pattern may be more
			// intense than the previous reference.
			SetMassPatternFilterReference(MassPatternFilter);
		}

		/// <summary>
		/// Empties the filter; a later search with an empty filter turns each peak at or above
		/// MinimumIntensity into its own single-peak match.
		/// </summary>
		public void ClearFilter()
		{
			MassPatternFilter.Clear();
		}

		//--------------------------------------------------------------------
		// Scan search
		//--------------------------------------------------------------------
		public List<Tuple<List<double>, List<double>>> FindAllPatternsInCentroidScan(ICentroidStreamAccess scan)
		{
			// The Filter copies the pattern values once, relative to the reference, and is then
			// recompiled in place for each candidate peak.
			Filter filter = new Filter(MassPatternFilter);
			List<Tuple<List<double>, List<double>>> masterList = new List<Tuple<List<double>, List<double>>>();

			// If a required element's upper intensity bound is below MinimumIntensity, the peak is
			// skipped without searching; with MinimumIntensity 100, ratio 0.3 and tolerance 0.2, a
			// 300 peak gives 72 to 108 and is searched, while a 250 peak gives an upper bound of
			// 90 and is skipped.
			for (int i = 0; i < scan.Masses.Length; i++)
			{
				// Optional pre-filter based on intensity
				if (scan.Intensities[i] < Settings.MinimumIntensity) { continue; }

				// Compile a Filter
				filter.CompileFilter(scan.Masses[i], scan.Intensities[i]);

				// Filter all noisy patterns
				if (Settings.MinimumIntensity > 0 && filter.IntensityRanges.Where((x, k) => filter.IsRequiredList[k]).Any(x => x.End < Settings.MinimumIntensity)) { continue; }

				// Compares the scan spectrum to the Filter
				Tuple<List<double>, List<double>> pattern = FindPatternInScan(filter, scan.Masses, scan.Intensities, scan.Noises);

				// Only save the pattern match if all required attribute elements are found in the scan
				if (pattern.Item1.Count > 0) { masterList.Add(pattern); }
			}

			// Matches that share a peak are pruned in place, leaving the one with the larger total
			// intensity.
			RemoveOverlappingPatternsInScan(masterList);
			return masterList;
		}

		/// <summary>
		/// Same search as the centroid version, but run over the scan's Preferred arrays.
		/// </summary>
		public List<Tuple<List<double>, List<double>>> FindAllPatternsInProfileScan(IScanAccess scan)
		{
			Filter filter = new Filter(MassPatternFilter);
			List<Tuple<List<double>, List<double>>> masterList = new List<Tuple<List<double>, List<double>>>();

			for (int i = 0; i < scan.PreferredMasses.Length; i++)
			{
				// Optional pre-filter based on intensity
				if (scan.PreferredIntensities[i] < Settings.MinimumIntensity) { continue; }

				// Compile a Filter
				filter.CompileFilter(scan.PreferredMasses[i], scan.PreferredIntensities[i]);

				// Filter all noisy patterns
				if (Settings.MinimumIntensity > 0 && filter.IntensityRanges.Where((x, k) => filter.IsRequiredList[k]).Any(x => x.End < Settings.MinimumIntensity)) { continue; }

				// Compares the scan spectrum to the Filter
				Tuple<List<double>, List<double>> pattern = FindPatternInScan(filter, scan.PreferredMasses, scan.PreferredIntensities, scan.PreferredNoises);

				// Only save the pattern match if all required attribute elements are found in the scan
				if (pattern.Item1.Count > 0) { masterList.Add(pattern); }
			}

			RemoveOverlappingPatternsInScan(masterList);
			return masterList;
		}

		//--------------------------------------------------------------------
		// Isotope Pattern
		//--------------------------------------------------------------------
		private static Tuple<List<double>, List<double>> FindPatternInScan(Filter isotopeFilter, double[] massArray, double[] intensityArray, double[] noiseArray = null)
		{
			// Returns the reference peak followed by one mass and intensity per matched
			// non-reference element, in filter order; both lists are empty when the arrays differ
			// in length or a required element has no peak.
			List<double> fitMasses = new List<double>(isotopeFilter.Length);
			List<double> fitIntensities = new List<double>(isotopeFilter.Length);

			// The scan arrays must have the same size
			if (massArray.Length != intensityArray.Length) { return new Tuple<List<double>, List<double>>(fitMasses, fitIntensities); }
			if (noiseArray != null && massArray.Length != noiseArray.Length) { return new Tuple<List<double>, List<double>>(fitMasses, fitIntensities); }

			// Add the reference as the first element
			fitMasses.Add(isotopeFilter.ReferenceMass);
			fitIntensities.Add(isotopeFilter.ReferenceIntensity);
			// When noise values exist, the noise at the peak nearest the reference mass becomes an
			// extra floor that every matched peak must reach.
			double noise = 0;
			if (noiseArray != null)
			{
				int nIndex = massArray.Nearest(isotopeFilter.ReferenceMass);
				if (nIndex != -1) noise = noiseArray[nIndex];
			}

			for (int oIndex = 0; oIndex < isotopeFilter.Length; oIndex++)
			{
				// Skip the reference
				if (isotopeFilter.IsReferenceList[oIndex]) { continue; }

				// Search for the pattern
				int indexOfClosestMass = massArray.Nearest(isotopeFilter.MassRanges[oIndex].Start);
				// Only indexes between the peaks nearest the window start and end are scanned, and
				// the checks below drop nearest peaks that fall just outside the window.
				int lastIndex = massArray.Nearest(isotopeFilter.MassRanges[oIndex].End);
				List<int> matchIndexList = new List<int>();
				for (int ii = indexOfClosestMass; ii <= lastIndex; ii++)
				{
					if (massArray[ii] < isotopeFilter.MassRanges[oIndex].Start) continue;
					if (massArray[ii] > isotopeFilter.MassRanges[oIndex].End) continue;
					if (intensityArray[ii] < isotopeFilter.IntensityRanges[oIndex].Start) continue;
					if (intensityArray[ii] > isotopeFilter.IntensityRanges[oIndex].End) continue;
					// A peak must lie inside both the mass and intensity windows, bounds included,
					// and be at least the noise floor.
					if (intensityArray[ii] < noise) continue;
					matchIndexList.Add(ii);
				}

				// Pattern does not match
				if (matchIndexList.Count == 0)
				{
					// A missing optional element is left out, so match lists can differ in length,
					// while a missing required element discards the whole match.
					if (!isotopeFilter.IsRequiredList[oIndex]) { continue; }
					fitMasses.Clear();
					fitIntensities.Clear();
					break;
				}

				// Pattern matches, update the match indexes
				fitMasses.Add(massArray.Where((x, index) => matchIndexList.Contains(index)).Average());
				fitIntensities.Add(intensityArray.Where((x, index) => matchIndexList.Contains(index)).Sum());
			}

			return new Tuple<List<double>, List<double>>(fitMasses, fitIntensities);
		}

		//--------------------------------------------------------------------
		// General Helpers
		//--------------------------------------------------------------------
		private static void RemoveOverlappingPatternsInScan(IList<Tuple<List<double>, List<double>>> patternList)
		{
			// Trivial case - nothing to do
			if (patternList.Count <= 1) { return; }

			// Determine which masses have overlaps
			List<int> deleteIndexes = new List<int>(patternList.Count);
			// Every pair is compared in both orders; a match already marked for deletion is no
			// longer used as pattern1 but can still be compared as pattern2.
			for (int i = 0; i < patternList.Count; i++)
			{
				Tuple<List<double>, List<double>> pattern1 = patternList[i];

				if (deleteIndexes.Contains(i)) { continue; } // this entry has already been marked for deletion

				for (int j = 0; j < patternList.Count; j++)
				{
					if (i == j) { continue; }

					Tuple<List<double>, List<double>> pattern2 = patternList[j];

					// Check for an initial mass range overlap
					if (pattern2.Item1.Min() > pattern1.Item1.Max()) { continue; }
					if (pattern2.Item1.Max() < pattern1.Item1.Min()) { continue; }

					// Are there any entries in common?
					bool sharedEntryFound = false;
					// Matches overlap only when some mass value appears exactly in both; the span
					// check above skips pairs whose mass ranges cannot touch.
					foreach (double mass in pattern1.Item1)
					{
						if (!pattern2.Item1.Contains(mass)) { continue; }
						sharedEntryFound = true;
						break;
					}

					if (!sharedEntryFound) { continue; }

					// The match with the smaller summed intensity is marked, and ties mark
					// pattern2; totals of 900 for i and 1200 for j mark i.
					int deleteIndex = pattern1.Item2.Sum() >= pattern2.Item2.Sum() ? j : i;
					if (!deleteIndexes.Contains(deleteIndex)) { deleteIndexes.Add(deleteIndex); }
				}
			}

			// Remove the smallest overlapping match 
			if (deleteIndexes.Count == 0) { return; }
			deleteIndexes.Sort((a, b) => a.CompareTo(b));
			// Indexes are removed from highest to lowest so that each removal leaves the remaining
			// positions unchanged.
			for (int i = deleteIndexes.Count - 1; i >= 0; i--) { patternList.RemoveAt(deleteIndexes[i]); }
		}

		/// <summary>
		/// Clears every IsReference flag and sets it on the most intense pattern; with equal
		/// intensities, the stable ordering picks the lowest offset because the list is already
		/// sorted.
		/// </summary>
		private static void SetMassPatternFilterReference(IReadOnlyList<MassPattern> massPatternFilter)
		{
			if (massPatternFilter.Count == 0) { return; }
			for(int i = 0; i < massPatternFilter.Count; i++)
			{
				massPatternFilter[i].IsReference = false;
			}

			MassPattern reference = massPatternFilter.OrderByDescending(x => x.Intensity).First();
			reference.IsReference = true;
		}

		//--------------------------------------------------------------------
		//
		// Filter Class
		//
		//--------------------------------------------------------------------
		public class Filter
		{
			/// <summary>
			/// Set by CompileFilter to the candidate peak; the range lists below are rebuilt on
			/// each compile and are null until the first call.
			/// </summary>
			public double ReferenceMass { get; private set; }
			public double ReferenceIntensity { get; private set; }

			public List<Range> MassRanges { get; private set; }
			public List<Range> IntensityRanges { get; private set; }

			/// <summary>
			/// Parallel lists with one entry per pattern in the given order; the constructor
			/// rewrites offsets and intensities relative to the reference when there is more than
			/// one pattern.
			/// </summary>
			public List<double> MassOffsetList { get; }
			public List<double> IntensityList { get; }
			public List<bool> IsReferenceList { get; set; }
			public List<bool> IsRequiredList { get; }
			public List<Tolerance> MassTolerances { get; }
			public List<double> IntensityTolerances { get; }

			/// <summary>
			/// LowMass and HighMass span all compiled mass windows and need at least one pattern
			/// and a prior CompileFilter.
			/// </summary>
			public double LowMass
			{
				get { return MassRanges.Min(x => x.Start); }
			}

			public double HighMass
			{
				get { return MassRanges.Max(x => x.End); }
			}

			public int Length
			{
				get { return MassOffsetList.Count; }
			}

			/// <summary>
			/// Order matters here: the reference must be fixed before offsets and intensities are
			/// made relative to it.
			/// </summary>
			public Filter(IReadOnlyCollection<MassPattern> patternList)
			{
				MassOffsetList = patternList.Select(x => x.MassOffset).ToList();
				IntensityList = patternList.Select(x => x.Intensity).ToList();
				IsReferenceList = patternList.Select(x => x.IsReference).ToList();
				IsRequiredList = patternList.Select(x => x.IsRequired).ToList();
				MassTolerances = patternList.Select(x => x.MassTolerance).ToList();
				IntensityTolerances = patternList.Select(x => x.IntensityTolerance).ToList();

				ValidateIsReferenceList();
				ValidateMassOffsetList();
				ValidateIntensityList();
			}

			/// <summary>
			/// Keeps a single existing reference; when none or several are flagged, the first
			/// pattern with the highest intensity becomes the only reference.
			/// </summary>
			private void ValidateIsReferenceList()
			{
				// Trivial - only a single list item
				if (IsReferenceList.Count <= 1) { return; }

				// If a reference is already set, exit
				if (IsReferenceList.Count(x => x) == 1) { return; }

				// Set all to false
				for (int i = 0; i < IsReferenceList.Count; i++) { IsReferenceList[i] = false; }

				// Set the max intensity to true
				int maxIndex = IntensityList.IndexOf(IntensityList.Max());
				if (maxIndex == -1) { maxIndex = 0; } // fail over to first item
				IsReferenceList[maxIndex] = true;
			}

			/// <summary>
			/// Shifts offsets so the reference sits at 0; offsets 1.00335 and 2.0067 with the first
			/// as reference become 0 and 1.00335.
			/// </summary>
			private void ValidateMassOffsetList()
			{
				// Trivial - only a single list item
				if (MassOffsetList.Count <= 1) { return; }

				// Check the reference index of the IsReferenceList
				int referenceIndex = IsReferenceList.IndexOf(true);
				if (referenceIndex == -1) { referenceIndex = 0; } // fail over to first item

				// Set the mass compared to that of the reference index
				double referenceMass = MassOffsetList[referenceIndex];
				for (int i = 0; i < MassOffsetList.Count; i++) { MassOffsetList[i] = MassOffsetList[i] - referenceMass; }
			}

			/// <summary>
			/// Turns intensities into ratios of the reference intensity, so the reference becomes
			/// 1; intensities 100 and 30 become 1 and 0.3.
			/// </summary>
			private void ValidateIntensityList()
			{
				// Trivial - only a single list item
				if (IntensityList.Count <= 1) { return; }

				// Check the reference index of the IsReferenceList
				int referenceIndex = IsReferenceList.IndexOf(true);
				if (referenceIndex == -1) { referenceIndex = 0; } // fail over to first item

				// Set the list relative to the reference index
				double referenceIntensity = IntensityList[referenceIndex];
				for (int i = 0; i < IntensityList.Count; i++) { IntensityList[i] = IntensityList[i] / referenceIntensity; }
			}

			/// <summary>
			/// For a peak at mass 500 and intensity 2000, an element with offset 1.00335 and ratio
			/// 0.3 expects 501.00335 and 600, with mass limits from that element's tolerance and
			/// intensity limits from GetIntensityLimits.
			/// </summary>
			public void CompileFilter(double referenceMass, double referenceIntensity)
			{
				ReferenceMass = referenceMass;
				ReferenceIntensity = referenceIntensity;

				MassRanges = new List<Range>();
				IntensityRanges = new List<Range>();

				for (int i = 0; i < MassOffsetList.Count; i++)
				{
					// Convert the pattern to an expected, filterable range

					// Mass
					double testMass = ReferenceMass + MassOffsetList[i];

					// Intensity
					double testIntensity = ReferenceIntensity * IntensityList[i];

					// Mass Range
					MassTolerances[i].GetMassLimits(testMass, out double lt, out double ut);
					MassRanges.Add(new Range(lt, ut));

					// Intensity Range
					GetIntensityLimits(testIntensity, IntensityTolerances[i], out double lt2, out double ut2);
					IntensityRanges.Add(new Range(lt2, ut2));
				}
			}

			/// <summary>
			/// Widens the intensity by a fraction of itself and clamps at zero: 600 with tolerance
			/// 0.2 gives 480 to 720, and any tolerance above 1 gives a lower bound of 0.
			/// </summary>
			private static void GetIntensityLimits(double intensity, double intensityTolerance, out double minIntensity, out double maxIntensity)
			{
				minIntensity = intensity - (intensity * intensityTolerance);
				maxIntensity = intensity + (intensity * intensityTolerance);
				if (minIntensity < 0) { minIntensity = 0; }
				if (maxIntensity < 0) { maxIntensity = 0; }
			}

			//--------------------------------------------------------------------
			//
			// Data Classes
			//
			//--------------------------------------------------------------------
			public readonly struct Range
			{
				/// <summary>
				/// Start and End are stored as given, and Contains treats both bounds as inclusive.
				/// </summary>
				public double Start { get; }
				public double End { get; }

				public Range(double start, double end)
				{
					Start = start;
					End = end;
				}

				public bool Contains(double value)
				{
					return value >= Start && value <= End;
				}
			}
		}

		//--------------------------------------------------------------------
		//
		// Data Classes
		//
		//--------------------------------------------------------------------
		/// <summary>
		/// Scan that contains a filtered/processed list of an acquired Scan.  Holds all the Scans attributes, but stored in Lists
		/// </summary>
		public struct FilteredScan
		{
			public int ScanNumber { get; set; }
			/// <summary>
			/// Length follows the Masses count; the other lists are not checked against it.
			/// </summary>
			public int Length { get { return Masses.Count; } }
			public double RetentionTime { get; set; }
			public List<double> Masses { get; set; }
			public List<double> Intensities { get; set; }
			public List<double> Charges { get; set; }
			public List<double> Resolutions { get; set; }
			public List<double> Noises { get; set; }
			public List<double> Baselines { get; set; }
		}
	}
}
