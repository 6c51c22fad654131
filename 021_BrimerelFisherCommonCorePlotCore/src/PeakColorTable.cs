using System;
using BrimerelFisher.CommonCore.PlotCore.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore
{
	/// <summary>
	/// Serializable class to remember what color pen to use when a pen isn't passed for a trace drawn 
	/// with 'MarkedPeaks'
	/// </summary>
	public class PeakColorTable: IPeakColorSelector
	{
		#region Public things
		/// <summary>
		/// Initializes an instance of the PeakColorTable. Caches a table of pens for use when drawing 
		/// with 'marked peaks'.
		/// </summary>
		/// <param name="peakColorAssigned">
		/// Array of bool values indicating if the caller has assigned a color to the corresponding peak
		/// index. This array and the <paramref name="peakColors"/> array will either be new arrays
		/// or output from some previous call to create a PeakColorTable. In the new case, all of
		/// the values in the 'peakColorAssigned' array will be false and the 'peakColors' array will
		/// be completely undefined. In the existing case, some or all may be true, and the 'peakColors'
		/// array for values corresponding to a 'true' value in the 'peakColorAssigned' will have a
		/// user specified color.
		/// </param>
		/// <param name="peakColors">
		/// The colors the caller wishes to assign to the various peaks specified in the
		/// 'peakColorAssigned' array.
		/// </param>
		/// <param name="bioPeaks">
		/// The BiomarkerPeaks (which specify their own colors) involved in
		/// this particular AnnotatedTrace instance. There may be up to MaxColorPeakCount peaks. </param>
		/// <param name="width">The default peak width. No peak will be expected to be wider
		/// than this.</param>
		/// <param name="defaultPen">The default color that may be returned if the trace position
		/// is not in any peaks.</param>
		public PeakColorTable(bool[] peakColorAssigned, PlotColor[] peakColors, BioPeak[] bioPeaks,
			double width, PlotPen defaultPen)
		{
			_defaultPen = defaultPen;
			// Widths outside the open range 0 to 100 are ignored, and the default width of 10 is
			// used instead.
			if (width > 0.0 && width < 100.0)
			{
				_width = width;
			}
			_bioPeaks = bioPeaks;
			if (bioPeaks != null && bioPeaks.Length > 0)
			{
				// make own copy to not modify caller's
				_bioPeaks = new BioPeak[bioPeaks.Length];
				bioPeaks.CopyTo(_bioPeaks, 0);
				int i = Math.Min(bioPeaks.Length, BioPeak.MaxColorPeakCount);
				int j;
				for (j = 0; j < i; j++)
				{
					// A peak with an apex mass near zero ends the list. Only the peaks before it
					// are counted in _peakCount.
					if (_bioPeaks[j].Apex.Mass < Smidge)
					{
						break;
					}
					if (_bioPeaks[j].Left.Mass < Smidge)
					{
						var left = _bioPeaks[j].Left;
						// A missing edge is set to half the default width from the apex. Example:
						// apex 500 with width 10 gives left 495 and right 505.
						left.Mass = _bioPeaks[j].Apex.Mass - _width / 2.0;
						_bioPeaks[j].Left = left;
					}
					if (!(_bioPeaks[j].Right.Mass < Smidge))
					{
						continue;
					}
					var right = _bioPeaks[j].Right;
					right.Mass = _bioPeaks[j].Apex.Mass + _width / 2.0;
					_bioPeaks[j].Right = right;
				}
				_peakCount = j;
				// Each unassigned slot gets a colour from a ramp across the table. Assigned
				// colours are kept, and the chosen colours are written back into the caller's
				// arrays for reuse later.
				int kkw = 255 / BioPeak.MaxMassColors;
				for (var k = 0; k < BioPeak.MaxMassColors; k++)
				{
					// When there are fewer peaks than pen slots, the extra slots use the first
					// peak's thickness and dash style. This needs at least one peak.
					double thick = k < bioPeaks.Length ? bioPeaks[k].Thickness : bioPeaks[0].Thickness;
					PlotDashStyle style = k < bioPeaks.Length ? bioPeaks[k].TraceDashStyle : bioPeaks[0].TraceDashStyle;
					if (peakColorAssigned[k] == false)
					{
						// caller didn't supply this one
						var clr = PlotColor.FromRgb((byte)(kkw * k), (byte)(255 - kkw * k), (byte)(128 + kkw * k));
						peakColors[k] = clr;
						peakColorAssigned[k] = true;
					}
					_pens[k] = new PlotPen(new PlotSolidColorBrush(peakColors[k]), thick) { DashStyle = style };
				}
				_initialized = true;
			}
		}
		/// <summary>
		/// This is the main function of the class. Given a mass coordinate, it returns the pen that is associated with that point.
		/// After the class is initialized, this routine is all the caller is expected to need.
		/// </summary>
		/// <param name="position">The mass of a point that is about to be drawn.</param>
		/// <returns>Returns a <see cref="PlotPen" /> object that specifies a color and thickness.</returns>
		public PlotPen GetPen(double position)
		{
			var penIndex = _currentPenIndex;
			if (IsInitialized)
			{
				for (var i = _currentPeakIndex; i < _peakCount; i++)
				{
					if (position > _bioPeaks[i].Left.Mass)
					{
						if (position < _bioPeaks[i].Right.Mass)
						{
							if (_bioPeaks[i].ShowColor)
							{
								penIndex = _bioPeaks[i].ColorIndex;
							}
							else
							{
								penIndex = -1;
							}
							break;
						}
					}
					// The loop stops at the first peak whose left edge is at or beyond the
					// position, since later peaks start even further right.
					if (!(position > _bioPeaks[i].Left.Mass))
					{
						break;
					}
					penIndex = -1;
					_currentPeakIndex = i;
				}
			}

			if (penIndex != _currentPenIndex)
			{
				// A colour index outside the pen table falls back to the default pen.
				if (penIndex >= 0 && penIndex < BioPeak.MaxMassColors)
				{
					_currentPenIndex = penIndex;
				}
				else
				{
					_currentPenIndex = -1;
				}
			}

			if (_currentPenIndex != -1)
			{
				return _pens[_currentPenIndex];
			}
			return _defaultPen;
		}
		#endregion
		#region Private things
		/// <summary>
		/// pens used for drawing the corresponding peaks
		/// </summary>
		private readonly PlotPen[] _pens = new PlotPen[BioPeak.MaxMassColors];
		/// <summary>
		/// size of a default, unspecified peak in mass units
		/// </summary>
		private readonly double _width = 10.0;
		/// <summary>
		/// copy of the the Biopeaks being used to draw this supertrace
		/// </summary>
		private readonly BioPeak[] _bioPeaks;
		/// <summary>
		/// count of how many peaks contained valid data. Will be <= (BioPeakCount)
		/// </summary>
		private readonly int _peakCount;
		/// <summary>
		/// keep the current peak we are looking at as we march along a trace. Since the data must
		/// be displayed flowing in peak-increasing mass order, once we find a peak that the data
		/// doesn't appear to be contained within, we can remember that point and on the next call
		/// we don't need to check the earlier peaks.
		/// </summary>
		private int _currentPeakIndex;
		/// initialized for this PeakColorTable or not
		private bool _initialized;
		/// <summary>
		/// index of the current pen, otherwise -1 if we are using the default color
		/// </summary>
		private int _currentPenIndex = -1;
		/// <summary>
		/// Pen used when the position is not in any colored peak
		/// </summary>
		private readonly PlotPen _defaultPen;
		#endregion
		/// <summary>
		/// Initialized
		/// </summary>
		public bool IsInitialized => _initialized;
		#region Private Static things
		/// <summary>
		/// Masses below this are treated as not set.
		/// </summary>
		private const double Smidge = 0.0001;
		#endregion
	}
}
