using System;
using System.Collections.Generic;
using System.Linq;

namespace Welveza.I2MS.Transients.Segmentation
{

	/// <summary>
	/// Finds breakpoints with the half-width at hw_sequence[hw_sequence_start], then re-splits
	/// every poorly fitted stretch with the next half-width in the sequence, stopping at the last
	/// entry.
	/// </summary>
	public class RecursiveKinks : PieceWiseFitBase
	{
		private int[] hw_sequence;
		private int hw_sequence_start;
		private double rms_tol;
		private double max_dev;
		private int xstart;
		private int hw_lb;

		// Constructors
		public RecursiveKinks(Kinker kinker, int[] hw_sequence, int hw_sequence_start = 0, int min_breaks = 0, int max_breaks = 20, double rms_tol = 0.1, double max_dev = 0.2, int xstart = 0, int hw_lb = 2)
		{
			_kinker = kinker;
			this.hw_sequence = hw_sequence;
			this.hw_sequence_start = hw_sequence_start;
			// hw_sequence must hold an element at hw_sequence_start, or this throws; _distance
			// takes the same value and is used for the endpoint-snapping threshold.
			_hw = hw_sequence[hw_sequence_start];
			_min_breaks = min_breaks;
			_max_breaks = max_breaks;
			_distance = _hw;
			this.rms_tol = rms_tol;
			this.max_dev = max_dev;
			this.xstart = xstart;
			this.hw_lb = hw_lb;
		}

		// Methods
		public override System.Tuple<double[], double[], int[]> piecewise_fit(double[] y, int kinkLength, bool endpoints = true)
		{
			var x = Enumerable.Range(0, y.Length).ToArray();
			var y32 = y.Select(x => (float)x).ToArray();

			// Call the recursive break points method
			var bkpts = recursive_break_points(y32);

			// Check if breakpoints count is less than 2
			if (bkpts.Length < 2)
			{
				// Return the entire range if breakpoints are less than 2
				bkpts = new int[] { 0, y.Length - 1 };
			}

			// Order breakpoints
			bkpts = bkpts.OrderBy(x => x).ToArray();

			// Fit with the breakpoints
			var fit = fit_with_breaks(x, y, bkpts);

			// Return the fitted values and breakpoints as a Tuple
			return new Tuple<double[], double[], int[]>(fit.Item1, fit.Item2, bkpts);
		}

		/// <summary>
		/// Returns sorted, de-duplicated breakpoints in the coordinates of the top-level trace,
		/// because xstart is added to every index that is kept.
		/// </summary>
		private int[] recursive_break_points(Span<float> y)
		{
			if (_kinker == null)
			{
				throw new InvalidOperationException("Kinker instance is not initialized.");
			}

			// Get break points
			var bkpts = get_break_points2(y, _hw, true);

			List<int> allBrkpts;
			List<Tuple<int, int>> no_fit = null;

			// At the last half-width there is nothing finer to try, so every breakpoint is kept
			// whether or not its segment fits well.
			if (hw_sequence_start == hw_sequence.Length - 1)
			{
				allBrkpts = new List<int>();
				// Adjust break points for xstart
				if (bkpts != null)
				{
					for (int i = 0; i < bkpts.Count; i++)
					{
						allBrkpts.Add(bkpts[i] + xstart);
					}
				}
			}
			else
			{
				no_fit = new List<Tuple<int, int>>();
				allBrkpts = new List<int>();

				// Create no_fit array
				if (bkpts != null)
				{
					for (int i = 0; i < bkpts.Count - 1; i++)
					{
						int brkpt1 = bkpts[i];
						int brkpt2 = bkpts[i + 1];

						// Both ends are included, so adjacent segments share their breakpoint, and
						// the sub-span starts at local index 0.
						Span<float> sub_y = y.Slice(brkpt1,brkpt2-brkpt1+1);
						if (!is_fit_adequate(sub_y))
						{
							// Combine adjacent no_fit tuples
							if (no_fit.Count > 0 && no_fit[no_fit.Count - 1].Item2 == brkpt1)
							{
								no_fit[no_fit.Count - 1] = Tuple.Create(no_fit[no_fit.Count - 1].Item1, brkpt2);
								continue;
							}
							no_fit.Add(Tuple.Create(brkpt1, brkpt2));
						}
						else
						{
							allBrkpts.Add(brkpt1 + xstart);
							allBrkpts.Add(brkpt2 + xstart);
						}
					}
				}
			}

			// Handle no_fit cases with recursive calls
			if (no_fit?.Count > 0)
			{
				// Each child gets nf.Item1 + xstart as its offset, so its breakpoints come back
				// already in the top-level coordinates.
				foreach (var nf in no_fit)
				{
					var sub_y = y.Slice(nf.Item1, nf.Item2 - nf.Item1+1);
					var recursive_kinks = new RecursiveKinks(
						_kinker,
						hw_sequence,
						hw_sequence_start + 1,
						_min_breaks,
						_max_breaks,
						rms_tol,
						max_dev,
						nf.Item1 + xstart,
						hw_lb
					);

					allBrkpts.AddRange(recursive_kinks.recursive_break_points(sub_y));
				}
			}

			// Extract unique indices and sort them
			var uniqueBrkpts = new HashSet<int>(allBrkpts).ToArray();
			Array.Sort(uniqueBrkpts);

			return uniqueBrkpts;
		}

		private IList<int> get_break_points2(Span<float> y, int kinkLength, bool endpts = true)
		{
			// Get break points
			var bkpts = get_break_points(y, kinkLength);

			// If no break points found, return start and end of sequence
			if (bkpts.Count == 0)
			{
				// With no kinks found, the whole span becomes a single segment.
				bkpts = new int[] { 0, y.Length - 1 };
			}
			else if (endpts)
			{
				const double threshold_distance = 0.5;

				// Add start point if it is far enough from the sequence start
				if (bkpts[0] >= threshold_distance * _distance)
				{
					bkpts.Insert(0, 0);
				}
				else
				{
					bkpts[0] = 0;
				}

				// Add end point if it is far enough from the sequence end
				if (y.Length - 1 - bkpts[^1] >= threshold_distance * _distance)
				{
					bkpts.Add(y.Length-1);
				}
				else
				{
					bkpts[^1] = y.Length-1;
				}
			}

			return bkpts;
		}


		private bool is_fit_adequate(Span<float> y)
		{
			// The line is fitted in local coordinates starting at 0, matching the sliced span.
			var (rmsd, maxdev) = get_rmsd_maxdev(y, 0);
			return rmsd <= this.rms_tol && maxdev <= this.max_dev;
		}

		private (double rmsd, double maxdev) get_rmsd_maxdev(Span<float> y, int xstart = 0)
		{
			var (intercept, slope) = get_intercept_slope(xstart, y);

			double max_dev = double.MinValue;
			double rmsd = 0;

			// Check breakpoints of sub-sequence for a good fit
			for (int i = 0; i < y.Length; i++)
			{
				double de = intercept + slope * (xstart + i) - y[i];
				max_dev = Math.Max(max_dev, Math.Abs(de));
				rmsd += de * de;
			}

			// An empty span gives NaN here, and any comparison with NaN fails, so is_fit_adequate
			// would report such a span as inadequate.
			rmsd = Math.Sqrt(rmsd / y.Length);

			return (rmsd, max_dev);
		}

		private (double intercept, double slope) get_intercept_slope(int xstart, Span<float> y)
		{
			var xstop = xstart + y.Length-1;
			var x_bar = 0.5*(xstop+xstart);
			double num = 0;
			double den = 0;

			// Get slope and intercept
			for (int i = xstart; i <= xstop; i++)
			{
				var dx = i - x_bar;
				num += y[i] * dx;
				den += dx * dx;
			}

			// A single-point span makes den zero, so slope becomes NaN or infinite.
			var slope = num / den;
			double y_bar = 0;
			for (var i = 0; i < y.Length; i++)
				y_bar += y[i];

			y_bar /= y.Length;

			var intercept = y_bar - slope * x_bar;

			return (intercept, slope);
		}
	}
}
