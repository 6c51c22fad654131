/*
 * Turns a Stori plot into linear segments and then picks at most one segment to stand for a single
 * ion. CreateStoriSegments takes the magnitude of each complex point and gets breakpoints from
 * Kinker. It fits a straight line between each pair of neighbouring breakpoints, links the
 * resulting LinearSegments into a chain and merges them by slope similarity.
 * get_single_ion_segment then screens those segments: first an optional shape classifier, then
 * duration, R² and signal thresholds, and, when enabled, a check whether slopes near the chosen
 * segment step by 2-to-1 or 3-to-2 ratios. Thresholds are read once in the constructor, and
 * rejections are reported to the optional aggregator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;
using Welveza.Tools;

namespace Welveza.I2MS.Transients.Segmentation
{

	public class SegmentCreator : ISegmentCreator
	{
		private Transients.StoriTransientProcessor.Parameters _parameters;
		private IThresholdAggregator _aggregator;

		private Transients.StoriTransientProcessor.StoriPlotClassifier _classifier;

		/// <summary>
		/// Every threshold is read here once and never re-read. MinimalDecayDuration is fixed at
		/// 0.03 rather than taken from the parameters. _classifier stays null unless
		/// UseStoriPlotClassifier is set, and in that case the shape check in
		/// get_single_ion_segment is skipped.
		/// </summary>
		public SegmentCreator(Transients.StoriTransientProcessor.Parameters parameters, IThresholdAggregator aggregator = null)
		{
			_parameters = parameters;
			_aggregator = aggregator;

			DurationThreshold = _parameters.GetParameter<float>(Transients.StoriTransientProcessor.Parameters.DurationThreshold);
			RSquaredThreshold = _parameters.GetParameter<float>(Transients.StoriTransientProcessor.Parameters.RSquaredThreshold);
			SlopeCv = _parameters.GetParameter<float>(Transients.StoriTransientProcessor.Parameters.SlopeCv);
			SlopeThreshold = _parameters.GetParameter<float>(Transients.StoriTransientProcessor.Parameters.SlopeThreshold);
			SignalToNoiseThreshold = _parameters.GetParameter<float>(Transients.StoriTransientProcessor.Parameters.SignalToNoiseThreshold);
			MinimalDecayDuration = 0.03f;
			UseAgressiveFiltering = _parameters.GetParameter<bool>(Transients.StoriTransientProcessor.Parameters.AgressiveSegmentFiltering);
			RemovePossibleTransitions = _parameters.GetParameter<bool>(Transients.StoriTransientProcessor.Parameters.RemovePossibleTransitions);
			if (parameters.GetParameter<bool>(Transients.StoriTransientProcessor.Parameters.UseStoriPlotClassifier))
			{
				_classifier = new Transients.StoriTransientProcessor.StoriPlotClassifier(SlopeThreshold, _parameters.GetParameter<int>(Transients.StoriTransientProcessor.Parameters.TargetStoriSize));
			}
		}

		public bool UseAgressiveFiltering { get; }
		public float DurationThreshold { get; }
		public float RSquaredThreshold { get; }
		public float SlopeCv { get; }
		public float SlopeThreshold { get; }
		public float SignalToNoiseThreshold { get; }
		public float MinimalDecayDuration { get; }
		public bool RemovePossibleTransitions { get; }

		public virtual StoriPeak CreateStoriSegments(FTPeak peak, StoriPlot storiPlot, double noise_attenuation = 0.5)
		{
			if(storiPlot==null)
				throw new ArgumentNullException(nameof(storiPlot));

			// Compute absolute values of the data
			float stori_max = float.NegativeInfinity;
			// Only the magnitude of each complex point is fitted; phase is dropped. stori_max is
			// the largest magnitude and is passed to the kink search.
			var y = new float[storiPlot.Data.Length];
			for(int i=0;i<y.Length;i++)
			{
				y[i] = (float)Complex.Abs(storiPlot.Data[i]);
				stori_max = float.Max(stori_max, y[i]);
			}

			// Determine the breakpoints used to create the linear segments of the Stori plot
			int[] brk_points = null;
			IList<System.Tuple<int, float>> kinks;
			var kinker = new Kinker(_parameters);
			kinks = kinker.GetKinks(y, stori_max, _parameters.GetParameter<int>(Transients.StoriTransientProcessor.Parameters.KinkLength), 1e-06f);


			var stepdown_allowance = _parameters.GetParameter<int>(Transients.StoriTransientProcessor.Parameters.SegmentsMaxStepdowns);
			kinks = kinker.filter_kinks(kinks, stepdown_allowance);
			// The filtered kink positions become the interior breakpoints. The ends of the plot
			// are added inside piecewise_regression. The noise level passed there is NoiseMed +
			// NoiseMad of the peak.
			brk_points = kinks.Select(x => x.Item1).ToArray();

			// Create the linear segments from breakpoints
			ContiguousSegments contiguousSegments = new ContiguousSegments(piecewise_regression(y, brk_points, (float)Complex.Abs(peak.ApexY),
				(float)(peak.NoiseMed + peak.NoiseMad)));

			// Merge segments if necessary
			contiguousSegments = contiguousSegments.iterative_merge_split_by_slope_similarity(y, noise_attenuation);

			// Return
			return new StoriPeak(peak, storiPlot, contiguousSegments);
		}

		/// <summary>
		/// Returns true when the segments next to the putative one look like a charge step. First
		/// pass: segments after the putative one, in ascending Start order, are composed
		/// cumulatively, at most two of them. Each long-enough composition is tested for a 2-to-1
		/// or 3-to-2 slope drop. Second pass: segments before it are composed the same way, walking
		/// backwards. A 2-to-1 match there ends the search with no success, while a 3-to-2 match
		/// returns true. If no segment in the list shares the putative Start, the skip loop empties
		/// the list and the result is false.
		/// </summary>
		private bool _found_possible_transitions(LinearSegment putative_start_segment, IList<LinearSegment> all_segments, float acq_duration, float acq_time)
		{
			if (all_segments.IsNotNullAndAny() == false)
				return false;

			List<LinearSegment> arr;
			{
				arr = all_segments.OrderBy(x => x.Start).ToList();
				while (arr.Count > 0)
				{
					var s = arr[0];
					arr.RemoveAt(0);
					if (s.Start == putative_start_segment.Start)
						break;
				}
			}

			// Checking putative TAG losses...
			bool success = false;
			{
				// Check TAG losses
				ISegement seg_compose = null;
				int seg_compose_count = 0;
				while (arr.Count > 0)
				{
					var s = arr[0];
					arr.RemoveAt(0);
					seg_compose_count++;
					if (seg_compose_count > 2)
						break;

					// seg_compose starts null, so the first call returns s alone and the second
					// spans from the first segment's Start to s.Stop.
					seg_compose = this._compose_2_segments(seg_compose, s, acq_duration);

					if (!is_acceptable_length_for_comparison(seg_compose, acq_duration, acq_time))
						continue;

					if (is_minus1_transition(putative_start_segment, seg_compose))
					{
						success = true;
						break;
					}

				}
			}
			if (success)
				return true;

			// Now, there is a possibility of DAG losses...
			// Prepare list
			arr = all_segments.OrderByDescending(x => x.Start).ToList();
			{
				while (arr.Count > 0)
				{
					var s = arr[0];
					arr.RemoveAt(0);
					if (s.Start == putative_start_segment.Start)
						break;
				}
			}
			// Check DAG losses
			{
				ISegement seg_compose = null;
				int seg_compose_count = 0;
				while (arr.Count > 0)
				{
					var s = arr[0];
					arr.RemoveAt(0);
					seg_compose_count++;
					if (seg_compose_count > 2)
						break;

					// The arguments are in reverse order so the earlier segment stays seg1,
					// keeping Start from the earliest and Stop from the latest.
					seg_compose = this._compose_2_segments(s, seg_compose, acq_duration);

					if (!is_acceptable_length_for_comparison(seg_compose, acq_duration, acq_time))
						continue;

					if (is_2_to_1(seg_compose, putative_start_segment))
						break;

					if (is_3_to_2(seg_compose, putative_start_segment))
					{
						success = true;
						break;
					}

				}
			}

			if (success)
				return true;

			return false;
		}

		private bool is_acceptable_length_for_comparison(ISegement segment, float acq_duration, float acq_time)
		{
			// Stop - Start is an int, so the spans are point counts divided by both acquisition
			// values. For example, span 30, acq_duration 1000 and acq_time 0.5 give 0.06, which
			// passes the fixed 0.03 minimum.
			return ((segment.Stop - segment.Start) / acq_duration / acq_time) >= MinimalDecayDuration;
		}

		#region SingleIonSegment
		/// <summary>
		/// Returns null when there are no segments, when the classifier rejects the shape, when no
		/// segment passes the thresholds, or when aggressive filtering finds a possible transition.
		/// Otherwise it returns one viable segment.
		/// </summary>
		public LinearSegment get_single_ion_segment(int storiGroupId, TransientInfo transientInfo, StoriPeak storiPeak,
			float acq_duration, float peak_snr, float stori_max, float acq_time, double ptTime)
		{
			if (storiPeak.Segments == null)
				return null;

			IList<LinearSegment> segments = storiPeak.Segments.Segments;

			if(_classifier!=null)
			{
				StoriPlotShape stoplotShape = _classifier.GetShape(segments,acq_duration);
				if(stoplotShape == StoriPlotShape.DecayProduct || stoplotShape==StoriPlotShape.Other || stoplotShape==StoriPlotShape.Complex )
				{
					// A rejection is reported with the longest segment by Length, whichever
					// segment caused the shape.
					var segment = segments.OrderByDescending(x=>x.Length).First();
					var rejection = new RejectedIon()
					{
						Slope = segment.GetRealSlope(transientInfo,ptTime), // On the other hand, for the ion vector, this is the only relevant slope. The other values are simply the plots to get to this.
						RSquared = segment.RSquared,
						Mz = storiPeak.FTPeak.Mz,
						IonNumber = storiPeak.FTPeak.IonNumber,
						TimeOfBirth = segment.Start * ptTime,
						TimeOfDeath = segment.Stop * ptTime,
						ScanNumber = transientInfo.ScanNumber,
						StoriGroupId = storiGroupId
					};
					if(stoplotShape==StoriPlotShape.DecayProduct)
						_aggregator?.Increment(ThresholdEvent.ClassifierDecayProduct,rejection,1);
					else
						_aggregator?.Increment(ThresholdEvent.ClassifierUnknownShape,rejection,1);

					return null;
				}
			}

			// Worked example: stori_max 100, SignalToNoiseThreshold 3 and peak_snr 10 give 30.
			// is_segment_real then needs the fitted rise (Stop - Start) * Slope to exceed 30.
			var segment_signal_threshold = stori_max * SignalToNoiseThreshold / peak_snr;

			var viables = retrieve_acceptables(storiGroupId,transientInfo, storiPeak, acq_duration, segment_signal_threshold, acq_time, ptTime);
			if (viables?.Count > 0)
			{
				// Sorts by span, longest first, so viables[0] is the longest. List.Sort is
				// unstable, so ties keep no guaranteed order.
				viables.Sort((x, y) => -(x.Stop - x.Start).CompareTo(y.Stop - y.Start));
				if (UseAgressiveFiltering)
				{

					// In aggressive mode a possible transition discards the ion entirely and
					// reports it. Without one, the longest segment is kept.
					if (RemovePossibleTransitions && _found_possible_transitions(viables[0], segments,acq_duration, acq_time))
					{

						_aggregator?.Increment(ThresholdEvent.RemovedPossibleTransition, new RejectedIon()
						{
							Slope = viables[0].GetRealSlope(transientInfo,ptTime), // On the other hand, for the ion vector, this is the only relevant slope. The other values are simply the plots to get to this.
							RejectionEvent = ThresholdEvent.RemovedPossibleTransition,
							RSquared = viables[0].RSquared,
							Mz = storiPeak.FTPeak.Mz,
							IonNumber = storiPeak.FTPeak.IonNumber,
							TimeOfBirth = viables[0].Start * ptTime,
							TimeOfDeath = viables[0].Stop * ptTime,
							ScanNumber = transientInfo.ScanNumber,
							StoriGroupId = storiGroupId
						}, 1);
						return null;
					}
					else
						return viables[0];

				}
				else
				{
					// Previous setting - UseAgressiveFiltering =false (should be default)
					if (RemovePossibleTransitions && _found_possible_transitions(viables[0], segments, acq_duration, acq_time))
					{
						// When a transition is suspected, the segment with the largest slope is
						// taken, the first one on ties. Otherwise the segment that starts earliest
						// is taken.
						return viables.Where(x => x.Slope == viables.Max(a => a.Slope)).First();
					}
					else
						return viables.Where(x => x.Start == viables.Min(a => a.Start)).First();
				}

			}
			return null;
		}
		#endregion


		/// <summary>
		/// Applies three checks in order: duration, R², then signal. A segment is charged only to
		/// the first check it fails. Across rejected segments, the reason kept belongs to the one
		/// with the largest duration; ties keep the earlier one, and a duration of 0 or less never
		/// sets a reason. A rejection is reported only when nothing survives and a reason was set.
		/// An empty segment list returns null with no report.
		/// </summary>
		private List<LinearSegment> retrieve_acceptables(int storiGroupId,TransientInfo transientInfo, StoriPeak storiPeak, float acq_duration, float segment_signal_threshold, float acq_time, double ptTime)
		{
			List<LinearSegment> viables = null;

			// For aggregation of rejections
			double duration_rejection = 0;
			ThresholdEvent? thresholdEvent =null;

			if (storiPeak.Segments == null)
				return null;

			foreach (var s in storiPeak.Segments.Segments)
			{
				// Determine whether to keep segment	
				var duration = (s.Stop - s.Start) / acq_duration / acq_time;

				if (duration < DurationThreshold)
					// In Matlab code, this comparison was <=. However, boundary values will mismatch.
				{
					if (duration > duration_rejection)
					{
						duration_rejection = duration;
						thresholdEvent = ThresholdEvent.FailedMinimumDuration;
					}
					continue;
				}

				if (s.RSquared < RSquaredThreshold)
					// In Matlab code, this comparison was <=. However, boundary values will mismatch.
				{
					if (duration > duration_rejection)
					{
						duration_rejection = duration;
						thresholdEvent = ThresholdEvent.FailedRSquaredCutoff;
					}
					continue;
				}

				if (!is_segment_real(s, segment_signal_threshold))
				{
					if (duration > duration_rejection)
					{
						duration_rejection = duration;
						thresholdEvent = ThresholdEvent.FailedSegmentSignalToNoiseCutoff;
					}
					continue;
				}

				if (viables == null)
					viables = new List<LinearSegment>();

				viables.Add(s);

			}

			if (viables == null && thresholdEvent.HasValue)
			{
				// The reported ion uses the longest segment overall, which need not be the segment
				// whose failure set thresholdEvent.
				var segment = storiPeak.Segments.Segments.OrderByDescending(x=>x.Length).First();
				var rejection = new RejectedIon()
				{
					Slope = segment.GetRealSlope(transientInfo,ptTime), // On the other hand, for the ion vector, this is the only relevant slope. The other values are simply the plots to get to this.
					RSquared = segment.RSquared,
					Mz = storiPeak.FTPeak.Mz,
					IonNumber = storiPeak.FTPeak.IonNumber,
					TimeOfBirth = segment.Start * ptTime,
					TimeOfDeath = segment.Stop * ptTime,
					ScanNumber = transientInfo.ScanNumber,
					StoriGroupId = storiGroupId
				};
				_aggregator?.Increment(thresholdEvent.Value,rejection,1);
			}

			return viables;
		}





		#region Segement transitions
		/// <summary>
		/// This provides the combination of discovered segments into one regression segment
		/// </summary>
		private SegmentCreator.ISegement _compose_2_segments(ISegement seg1, ISegement seg2, float acq_duration)
		{
			if (seg1 == null && seg2 != null)
				return seg2;
			if (seg2 == null && seg1 != null)
				return seg1;

			if (seg1 == null && seg2 == null)
				throw new ArgumentNullException("Both segments cannot be null");

			// Takes Start from seg1 and Stop from seg2, so seg1 is expected to come first. Slope
			// and R² are span-weighted averages, and acq_duration divides every term, so it
			// cancels out. For example, spans 10 and 30 with slopes 2 and 4 give (20 + 120) / 40 =
			// 3.5.
			var start = seg1.Start;
			var stop = seg2.Stop;
			var r_2 = ((seg1.Stop - seg1.Start) / acq_duration * seg1.RSquared + (seg2.Stop - seg2.Start) / acq_duration * seg2.RSquared) / ((seg1.Stop - seg1.Start) / acq_duration + (seg2.Stop - seg2.Start) / acq_duration);
			var slope = ((seg1.Stop - seg1.Start) / acq_duration * seg1.Slope + (seg2.Stop - seg2.Start) / acq_duration * seg2.Slope) / ((seg1.Stop - seg1.Start) / acq_duration + (seg2.Stop - seg2.Start) / acq_duration);
			return new SegmentCreator.ComposedSegment()
			{
				RSquared = r_2,
				Stop = stop,
				Slope = slope,
				Start = start
			};

		}

		/// <summary>
		/// This computes if m-to-n transition between segments is found
		/// </summary>
		private bool is_m_to_n(ISegement segment1, int m, ISegement segment2, int n, float cvCorrect)
		{
			// segment2 must start at or after segment1 stops. Because neighbouring segments share
			// an endpoint, Start == Stop counts as following.
			if (segment2.Start < segment1.Stop)
			{
				return false;
			}

			var cv = this.SlopeCv;

			// Worked example: slope1 3 with m 3 and n 2 gives target 2. With SlopeCv 0.2 and
			// cvCorrect 0.75 the band is [1.7, 2.3], inclusive at both ends.
			var target = n *  (float)segment1.Slope / m;
			var targetRange = new[] {target * (1 - cvCorrect*cv), target * (1 + cvCorrect*cv)};
			if (segment2.Slope >= targetRange[0] && segment2.Slope <= targetRange[1])
			{
				return true;
			}

			return false;
		}

		/// Computes the m-to-n test for 2-to-1
		private bool is_2_to_1(ISegement segment1, ISegement segment2)
		{
			return is_m_to_n(segment1,2,segment2,1, 1f);
		}

		/// Computes the m-to-n test for 3-to-2
		private bool is_3_to_2(ISegement segment1, ISegement segment2)
		{
			return is_m_to_n(segment1,3,segment2,2, 0.75f);
		}

		/// Computes the m-to-n test for 3-to-1
		private bool is_3_to_1(ISegement segment1, ISegement segment2)
		{
			return is_m_to_n(segment1,3,segment2,1, 1f);
		}

		/// Computes whether a minus 1 transition has been found (2-to-1 and 3-to-2)
		private bool is_minus1_transition(ISegement segment1, ISegement segment2)
		{
			// The non-short-circuit | evaluates both tests. The result is true if either ratio
			// matches.
			return is_2_to_1(segment1,segment2) |
			       is_3_to_2(segment1,segment2);
		}
		#endregion


		/// <summary>
		/// A null segment counts as not real. The test compares the line's rise over the segment,
		/// span times slope, with the threshold.
		/// </summary>
		private bool is_segment_real(ISegement segment, double segment_signal_threshold)
		{
			if (segment != null && (segment.Stop - segment.Start) * segment.Slope > segment_signal_threshold)
				return true;

			return false;
		}

		/// <summary>
		/// The new array's slot 0 stays 0, the discontinuities fill the middle and the last slot is
		/// y.Length - 1. For example, length 100 with [30, 60] gives [0, 30, 60, 99] and sections
		/// 0–30, 30–60 and 60–99. Neighbouring sections share their endpoint. Breakpoints must
		/// ascend within range. A duplicate one yields a one-point section, and equalspaced_regress
		/// throws on it.
		/// </summary>
		protected List<LinearSegment> piecewise_regression(float[] y, int[] discons, float ft_apex, float noise_level)
		{
			// Prepare discontinuities
			var brk_points = new int[discons.Length + 2];
			Array.Copy(discons, 0, brk_points, 1, discons.Length);
			brk_points[brk_points.Length - 1] = y.Length - 1;

			var segments = new List<LinearSegment>();

			// Create linear segments and compute linear regression parameters for each segment
			for (var i = 0; i < brk_points.Length - 1; i++)
			{
				int x1 = brk_points[i];
				int x2 = brk_points[i + 1];

				var y_section = new float[x2 - x1 + 1];
				Array.Copy(y, x1, y_section, 0, y_section.Length);
				var regParam = equalspaced_regress(y_section);
				// FtHtConversion is the last magnitude of the whole plot divided by the FT apex
				// magnitude, so every segment gets the same value.
				var segment = new LinearSegment(x1, x2, regParam, noise_level, y[y.Length - 1] / ft_apex);
				segments.Add(segment);
			}
			set_adjacent(segments);
			return segments;
		}

		/// <summary>
		/// Linear regression of values sampled at equally spaced positions 0, 1, ..., n-1
		/// </summary>
		public static Regress equalspaced_regress(float[] y)
		{
			// With x = 0..n-1 the slope has a closed form. xy_term equals Σxy / (n·x̄), and
			// 6·(xy_term − ȳ)/(n+1) is the least-squares slope. For example, y = [1, 3, 5] gives ȳ
			// = 3, Σxy = 13, xy_term = 4.333, slope 2 and intercept 1.
			int n = y.Length;
			Span<float> y_span = y.AsSpan();
			var x = new float[n];
			for (int i = 0; i < n; i++)
				x[i] = i;

			float x_mean = (n - 1) / 2f;

			if (n > 2)
			{
				float y_mean = Mean(ref y_span);
				float xy_term = 2f * dot(x, y) / (n * (n - 1));
				float slope = 6f * (xy_term - y_mean) / (n + 1);
				float intercept = y_mean - (n - 1) * slope / 2f;

				// Residuals of the fitted line
				var residuals = new float[n];
				for (int i = 0; i < residuals.Length; i++)
					residuals[i] = y[i] - (intercept + slope * x[i]);

				float ss_res = dot(residuals, residuals);
				// The offset overload subtracts the mean from each element, so this is Σ(y − ȳ)²
				// and the next line is Σ(x − x̄)².
				float ss_tot = dot(y, -y_mean, y, -y_mean);
				float ss_x = dot(x, -x_mean, x, -x_mean);
				float stderr = MathF.Sqrt(ss_res / ((n - 2) * ss_x));

				// rvalue is the non-negative root of 1 − ss_res/ss_tot, so it carries no sign of
				// the slope. stderr is the standard error of the slope.
				return new Regress(intercept, slope, MathF.Sqrt(1f - ss_res / ss_tot), stderr, null);
			}

			if (n == 2)
			{
				// For two points only the slope is real. Intercept and rvalue are 0, so RSquared
				// is 0 and the segment fails any positive RSquaredThreshold.
				return new Regress(0f, y[1] - y[0], 0f, 0f, null);
			}

			throw new ArgumentException("y must contain at least 2 elements");
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static float Mean(ref Span<float> array)
		{
			float s = 0;
			for(int i=0;i<array.Length;++i)
				s += array[i];

			return s/ array.Length;
		}

		// Helper methods

		private static float dot(float[] a, float[] b)
		{
			float result = 0;
			for (int i = 0; i < a.Length; i++)
			{
				result += a[i] * b[i];
			}
			return result;
		}

		/// <summary>
		/// Applies a function to each element of both arrays before multiplying, pairing elements
		/// by index over a's length.
		/// </summary>
		private static float dot(float[] a, Func<float, float> aFunc, float[] b, Func<float, float> bFunc)
		{
			float result = 0;
			for (int i = 0; i < a.Length; i++)
			{
				result += aFunc(a[i]) * bFunc(b[i]);
			}
			return result;
		}

		private static float dot(float[] a, float aAdjust, float[] b, float bAdjust)
		{
			float result = 0;
			for (int i = 0; i < a.Length; i++)
			{
				result += (a[i] + aAdjust) * (b[i] + bAdjust);
			}
			return result;
		}

		/// <summary>
		/// Sorts by Start, throws on overlap and links neighbours only when one's Stop equals the
		/// next one's Start. A gap leaves the chain broken at that point. piecewise_regression
		/// always produces shared endpoints, so its segments form one chain.
		/// </summary>
		private void set_adjacent(List<LinearSegment> segments)
		{
			segments.Sort((x, y) => x.Start.CompareTo(y.Start));
			for (int i = 0; i < segments.Count - 1; i++)
			{
				var previous = segments[i];
				var next = segments[i + 1];

				if (previous.Stop > next.Start)
					throw new Exception("linear segments cannot overlap");

				if (previous.Stop == next.Start)
				{
					previous.NextSegment = next;
					next.PreviousSegment = previous;
				}
			}
		}

		/// <summary>
		/// A mutable carrier for the span-weighted values built by _compose_2_segments. It has no
		/// links and no regression.
		/// </summary>
		public class ComposedSegment : SegmentCreator.ISegement
		{
			public double Slope { get; set; }

			public double RSquared { get; set; }
			public int Start { get; set; }
			public int Stop { get; set; }
		}

		/// <summary>
		/// Gives the transition tests one common view of real and composed segments.
		/// </summary>
		public interface ISegement
		{
			double Slope { get; }
			int Start { get; }
			int Stop { get; }
			double RSquared { get; }
		}
	}
	/// <summary>
	/// Stores the values exactly as passed. The shown callers always pass a null pvalue.
	/// </summary>
	public class Regress
	{
		public Regress(float intercept, float slope, float rvalue, float stderr, float? pvalue)
		{
			this.intercept = intercept;
			this.slope = slope;
			this.rvalue = rvalue;
			this.stderr = stderr;
			this.pvalue = pvalue;
		}

		public float intercept { get; set; }
		public float slope { get; set; }
		public float rvalue { get; set; }
		public float stderr { get; set; }
		public float? pvalue { get; set; }

	}


	/// <summary>
	/// One fitted section of the Stori plot. Regression values are read through RegressResult, and
	/// NextSegment and PreviousSegment form a doubly linked chain.
	/// </summary>
	public class LinearSegment : SegmentCreator.ISegement
	{
		public LinearSegment(int start, int stop, Regress regressResult, double noiseLevel, double ftHtConversion)
		{
			Start = start;
			Stop = stop;
			RegressResult = regressResult;
			NoiseLevel = noiseLevel;
			FtHtConversion = ftHtConversion;
		}

		public int Start { get; }
		public int Stop { get; }
		public Regress RegressResult { get; }
		public double NoiseLevel { get; }
		public double FtHtConversion { get; }
		public LinearSegment NextSegment { get; set; }

		public LinearSegment PreviousSegment { get; set; }
		public double SlopeDelta
		{
			get
			{
				// For example, noise 2, conversion 0.5 and span 10 give 0.1.
				var nCh2 = Stop - Start;
				return NoiseLevel * FtHtConversion / nCh2;
			}
		}
		/// <summary>
		/// Counts points inclusively: Start 30 and Stop 60 give 31. Durations elsewhere use the
		/// span Stop − Start, which is 30 here.
		/// </summary>
		public int Length => Stop + 1 - Start;
		public double Intercept => RegressResult.intercept;
		public double Slope => RegressResult.slope;
		public double Rvalue => RegressResult.rvalue;
		public double Stderr => RegressResult.stderr;
		public double? Pvalue => RegressResult.pvalue;

		public double RSquared => RegressResult.rvalue * RegressResult.rvalue;

		#region Segment helpers
		/// <summary>
		/// Points the neighbours back at this segment. This segment's own links must already be set
		/// before the call.
		/// </summary>
		internal void insert_to_adjacent()
		{
			if (NextSegment != null)
				NextSegment.PreviousSegment = this;

			if (PreviousSegment != null)
				PreviousSegment.NextSegment = this;
		}

		/// <summary>
		/// Collects this segment and every segment reachable both ways, sorted by Start.
		/// </summary>
		internal List<LinearSegment> get_all_contiguous_segments()
		{
			List<LinearSegment> all = new List<LinearSegment>();
			all.Add(this);
			{
				var p = this.PreviousSegment;
				while (p != null)
				{
					all.Add(p);
					p = p.PreviousSegment;
				}
			}
			{
				var p = this.NextSegment;
				while (p != null)
				{
					all.Add(p);
					p = p.NextSegment;
				}
			}
			all.Sort((x, y) => x.Start.CompareTo(y.Start));
			return all;
		}

		/// <summary>
		/// Clears the neighbours' pointers toward this position but leaves this segment's own links
		/// intact.
		/// </summary>
		internal void erase_from_adjacent()
		{
			if (NextSegment != null)
				NextSegment.PreviousSegment = null;

			if (PreviousSegment != null)
				PreviousSegment.NextSegment = null;
		}

		/// <summary>
		/// Lists the previous segments nearest first, excluding this segment.
		/// </summary>
		internal IList<LinearSegment> get_all_previous_segments()
		{
			var all = new List<LinearSegment>();

			var p = this.PreviousSegment;
			while (p != null)
			{
				all.Add(p);
				p = p.PreviousSegment;
			}

			return all;
		}

		internal IList<LinearSegment> get_all_next_segments()
		{
			var all = new List<LinearSegment>();

			var p = this.NextSegment;
			while (p != null)
			{
				all.Add(p);
				p = p.NextSegment;
			}

			return all;
		}
		/// <summary>
		/// Scales the per-point slope by DigitizationRateRatio and divides it by the time per
		/// point. pt_time is the same factor that turns Start and Stop into birth and death times.
		/// </summary>
		internal double GetRealSlope(TransientInfo transientInfo, double pt_time)
		{
			return transientInfo.DigitizationRateRatio * Slope / pt_time;
		}
		#endregion
	}
}
