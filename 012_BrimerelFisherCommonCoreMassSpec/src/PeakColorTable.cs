/*
 * Chooses a pen for each x position while a spectrum is drawn. A position strictly inside a peak's
 * Left..Right mass band gets the pen for that peak's ColorIndex; any other position gets the
 * default pen. The constructor copies the peaks, fills missing band edges, counts the usable peaks
 * and builds one pen per colour slot. GetPen keeps a forward-moving start index, so positions are
 * meant to rise from call to call.
 */
using System;
using System.Drawing;

namespace BrimerelFisher.CommonCore.MassSpecPlot
{
	/// <summary>
	/// object that gives colors for a list of peaks
	/// </summary>
	internal class PeakColorTable : IDisposable
	{
        #region private static variables

        /// <summary>
        /// Masses below this are treated as unset zeros.
        /// </summary>
        private const double Smidge = 0.0001;

        #endregion

        #region private variables

        private readonly Pen _defaultPen;
		private readonly Pen[] _pens = new Pen[BioPeak.MaxMassColors];
		private readonly double _width = 10.0;

		private readonly BioPeak[] _bioPeaks;
		private readonly int _peakCount;

		private int _currentPenIndex = -1;
        private int _currentPeakIndex = 0;
        private bool _initialized;
		
        #endregion

        #region constructors/destructors

        public PeakColorTable(Color[] peakColors,  BioPeak[] bioPeaks, double width, Pen defaultPen)
		{
			_defaultPen = defaultPen;
			// A width outside (0, 100) keeps the default of 10.
			if (width > 0.0 && width < 100.0)
				_width = width;

			_bioPeaks = bioPeaks;
			if (bioPeaks != null)
			{
				_bioPeaks = new BioPeak[bioPeaks.Length];
				bioPeaks.CopyTo(_bioPeaks, 0);
				int peaksToScan = Math.Min(bioPeaks.Length, BioPeak.MaxColorPeakCount);

				int nPeaks;
				// Counting stops at the first peak with an unset apex, capped at
				// MaxColorPeakCount. Example: width 10 and apex 500 with unset edges gives a band
				// of 495..505.
				for (nPeaks = 0; nPeaks < peaksToScan; nPeaks++)
				{
					// check for common default setting
					if (_bioPeaks[nPeaks].Apex.Mass < Smidge) // 0.0 default
						break;

					// get default width for band if not set
					if (_bioPeaks[nPeaks].Left.Mass < Smidge)
					{
						var v = _bioPeaks[nPeaks].Left;
						v.Mass = _bioPeaks[nPeaks].Apex.Mass - _width / 2.0;
						_bioPeaks[nPeaks].Left = v;
					}

					if (_bioPeaks[nPeaks].Right.Mass < Smidge)
					{
						var v = _bioPeaks[nPeaks].Right;
						v.Mass = _bioPeaks[nPeaks].Apex.Mass + _width / 2.0;
						_bioPeaks[nPeaks].Right = v;
					}

				}
				_peakCount = nPeaks;

				// Empty colours fall back to a ramp: slot n gets (t*n, 255-t*n, min(255,
				// 128+t*n)). peakColors needs at least MaxMassColors entries.
				int t = 255 / BioPeak.MaxMassColors;
				for (nPeaks = 0; nPeaks < BioPeak.MaxMassColors; nPeaks++)
				{
					if (!peakColors[nPeaks].IsEmpty)
						_pens[nPeaks] = new Pen(peakColors[nPeaks]);
                    else
						_pens[nPeaks] = new Pen(System.Drawing.Color.FromArgb(t*nPeaks, 255-t*nPeaks, Math.Min(255, 128+t*nPeaks)));
				}

				_initialized = true;
			}
		}

        public bool IsInitialized
        {
            get
            {
                return _initialized;
            }
        }

		#endregion

		

		#region public methods

		public Pen GetPen(double position)
		{
			Pen ret = _defaultPen;
			
			int prevPos = _currentPenIndex;
			if (IsInitialized && _bioPeaks != null) // default colouring
			{
				// Each peak's band is checked in turn. Once position passes a peak's left edge
				// without being inside its band, the scan restarts there on later calls; a peak
				// whose left edge lies beyond position ends the search.
				for (int i = _currentPeakIndex; i < _peakCount; i++)
				{
					if (position > _bioPeaks[i].Left.Mass && position < _bioPeaks[i].Right.Mass)
					{
						// we are inside the range
						prevPos = _bioPeaks[i].ColorIndex;
						break; // found an index
					}
					if (position > _bioPeaks[i].Left.Mass)
					{
						prevPos = -1; // we are outside range and so no color
						_currentPeakIndex = i; //  continue but start here for now
					}
					else // we are out of range so quit looking
						break;
				}
			}
			if (prevPos != _currentPenIndex)
			{
				// Colour indexes outside the pen table fall back to the default pen.
				if (prevPos >= 0 && prevPos < BioPeak.MaxMassColors)
				{
					_currentPenIndex = prevPos;
				}
				else
				{
					_currentPenIndex = -1;
				}
			}
			if (_currentPenIndex != -1)
			{
				ret = _pens[_currentPenIndex];
			}
			return ret;
		}

		/// <summary>
		/// Only the table's own pens are disposed; _defaultPen is left to its owner.
		/// </summary>
		public void Dispose()
		{
			_initialized = false;
			for (int i = 0; i < _pens.Length; i++)
			{
				var p = _pens[i];
				p?.Dispose();
			}
		}

		#endregion
	}
}
