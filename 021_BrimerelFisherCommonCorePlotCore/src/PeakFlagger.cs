using BrimerelFisher.CommonCore.PlotCore.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore
{
	/// <summary>
	/// Decides the color of a peak marker. Used in creating bubbles on the display.
	/// </summary>
	internal class PeakFlagger : IPeakFlagger
	{
		private readonly PlotPen _saturatedPen;
		private readonly PlotPen _regularPen;
		private readonly PlotPen _referencePen;
		private readonly PlotPen _exceptionPen;
		private readonly bool _labelMarkers;
		private readonly IPeaksTraceData _dataToPlot;
		/// <summary>
		/// If no special color selected, this is the pen used for all the markers
		/// </summary>
		public PlotPen RegularPen => _regularPen;
		/// <summary>
		/// Initializes the peak flagger
		/// </summary>
		/// <param name="g">Drawing context</param>
		/// <param name="saturatedColor">The user-desired color for a bubble with S in it</param>
		/// <param name="regularColor">The user-desired color for a bubble without special flags</param>
		/// <param name="referenceColor">The user-desired color for a bubble with R or L in it</param>
		/// <param name="exceptionColor">The user-desired color for a bubble with E in it</param>
		/// <param name="labelMarkers">True if user wants the flag letters written into the flag text.</param>
		/// <param name="data">The peak trace object that provides the flags that control the colors</param>
		/// <param name="thickness">Thickness in pixels for the bubbles</param>
		/// <param name="style">What type of line stroke (solid/dashed) is used in the bubbles</param>
		public PeakFlagger(IPlotRender g, PlotColor saturatedColor, PlotColor regularColor, PlotColor referenceColor,
			PlotColor exceptionColor, bool labelMarkers, IPeaksTraceData data, float thickness, PlotDashStyle style)
		{
			var penWidth = DrawnRectangle.GetPenWidth(g, thickness);
			_saturatedPen = new PlotPen(new PlotSolidColorBrush(saturatedColor), penWidth) { DashStyle = style };
			_regularPen = new PlotPen(new PlotSolidColorBrush(regularColor), penWidth) { DashStyle = style };
			_referencePen = new PlotPen(new PlotSolidColorBrush(referenceColor), penWidth) { DashStyle = style };
			_exceptionPen = new PlotPen(new PlotSolidColorBrush(exceptionColor), penWidth) { DashStyle = style };
			_labelMarkers = labelMarkers;
			_dataToPlot = data;
		}
		/// <summary>
		/// Decides the color pen for the peak marker
		/// </summary>
		/// <param name="drawPen">A pen - this is the default pen color for the bubble</param>
		/// <param name="flagText">open array of flags</param>
		/// <param name="index">index into where to put flags (inout!)</param>
		/// <param name="indexOfTallest">which bubble we are drawing</param>
		/// <param name="specialPenUsed">bool</param>
		/// <returns>pen object that contains the shade of the color</returns>
		public PlotPen GetDrawPen(PlotPen drawPen, char[] flagText, ref int index, int indexOfTallest, bool specialPenUsed)
		{
			// The first character is cleared even when index is above 0. Letters are written from
			// index on, and index moves past each one, so the caller must size flagText for up to
			// seven flags.
			flagText[0] = '\0';
			var peak = _dataToPlot[indexOfTallest];
			if (peak.Saturated)
			{
				drawPen = _saturatedPen;
				if (_labelMarkers)
				{
					flagText[index++] = 'S';
				}
				// specialPenUsed is passed by value, so a true set here never reaches the caller.
				// A caller passing true keeps drawPen when no flag applies.
				specialPenUsed = true;
			}
			if (peak.Reference)
			{
				drawPen = _referencePen;
				if (_labelMarkers)
				{
					flagText[index++] = 'R';
				}
				specialPenUsed = true;
			}
			if (peak.LockPeak)
			{
				drawPen = _referencePen;
				if (_labelMarkers)
				{
					flagText[index++] = 'L';
				}
				specialPenUsed = true;
			}
			if (peak.Exception)
			{
				drawPen = _exceptionPen;
				if (_labelMarkers)
				{
					flagText[index++] = 'E';
				}
				specialPenUsed = true;
			}
			if (_labelMarkers)
			{
				if (peak.Modified)
				{
					flagText[index++] = '#';
				}
				if (peak.Fragmented)
				{
					flagText[index++] = 'F';
				}
				if (peak.Merged)
				{
					flagText[index++] = 'M';
				}
			}
			if (!specialPenUsed)
			{
				drawPen = _regularPen;
			}
			return drawPen;
		}

	}
}
