using System;
using System.Windows.Forms;

namespace BrimerelFisher.CommonCore.MassSpecPlot.Controls
{
	/// <summary>
	/// PlotScrollBarSupport is a helper class that will set a correct large change & small change, 
	/// it will also disable scroll bar when the end points of x & y axis are equal.
	/// </summary>
	internal class PlotScrollBarSupport
	{
		#region Const Variables

		/// <summary>
		/// Number of scroll units mapped over the full X data range; with data 0 to 1000, one unit
		/// is 0.01.
		/// </summary>
		private const int scrollCount = 100000;
			
		#endregion Const variables

		#region Class variables

		private readonly HScrollBar _plotScrollBar;
			
		#endregion Class variables

		#region Constructor

		/// <summary>
		/// C'tor that takes in control that owns the scroll bar.
		/// </summary>
		/// <param name="plotScrollBar"></param>
		public PlotScrollBarSupport(HScrollBar plotScrollBar)
		{
			_plotScrollBar = plotScrollBar;
		}
			
		#endregion constructor

		#region public methods

		/// <summary>
		/// Method to initialize the scrollbar
		/// </summary>
		/// <param name="enable">if true then enable zoom level</param>
		/// <param name="graph">the graph plot</param>
		public void InitializeScrollBar(bool enable, GraphPlotBase graph)
		{
			// set the initial states of the scroll bar
			_plotScrollBar.Minimum = 0;
			_plotScrollBar.Maximum = scrollCount;
			// Placeholder steps until UpdatePlotScrollBar sets them from the visible range.
			_plotScrollBar.LargeChange = 45;
			_plotScrollBar.SmallChange = 20;

			// Shown only when the visible start and end both differ from the data limits, that is,
			// when zoomed in at both ends.
			_plotScrollBar.Visible = enable && graph.XAxisDataMin != graph.XAxisDataStart && graph.XAxisDataMax != graph.XAxisDataEnd;
		}

		/// <summary>
		/// Converts an axis value to scroll units; with start 0 and scale 0.01, value 250 gives
		/// 25000. Fractions are truncated.
		/// </summary>
		static private int ToScrolRange(double value, double start, double scale)
		{
			return (int)((value - start) / scale);
		}

		/// <summary>
		/// Update the visibility and proportion of the plot scroll bar
		/// </summary>
		/// <param name="range">the X axis range</param>
		/// <param name="enable">Set the default value</param>
		/// <param name="graph">the plot graph</param>
		public void UpdatePlotScrollBar(DoubleRange range, bool enable, GraphPlotBase graph)
		{
			if (enable)
			{
				if (_plotScrollBar.Visible == false)
				{
					_plotScrollBar.Visible = true;
				}

				// A zero data width makes scale zero and the divisions below infinite or NaN.
				double scale = (graph.XAxisDataMax - graph.XAxisDataMin) / scrollCount;
				// LargeChange is the visible width in scroll units, so the thumb size matches the
				// zoom; with scale 0.01 and width 100, it is 10000. Never below 1.
				_plotScrollBar.LargeChange = Math.Max(1, (int)((range.High - range.Low) / scale));
				// One fifth of the visible width, so five small steps cross one view.
				_plotScrollBar.SmallChange = Math.Max(1, (int)((range.High - range.Low) / scale / 5));
				// make sure the range we attempt to set is within the scroll bar range
				int scrolLow = ToScrolRange(range.Low, graph.XAxisDataMin, scale);
				if (scrolLow >= _plotScrollBar.Minimum && scrolLow <= _plotScrollBar.Maximum)
				{
					_plotScrollBar.Value = scrolLow;
				}
				else
				{
					// Out-of-range positions snap to the start, because setting Value outside
					// Minimum to Maximum throws ArgumentOutOfRangeException.
					_plotScrollBar.Value = _plotScrollBar.Minimum;
				}
			}
		}
			
			
		/// <summary>
		/// This method is use to synchronize the scroll bar with the plot control
		/// </summary>
		/// <param name="control">The control</param>
		/// <param name="graph">The graph plot base</param>
		/// <param name="e">scroll event arguments</param>
		public void Scroll(IPanable control, GraphPlotBase graph, ScrollEventArgs e)
		{
			// At the end of a drag, a position at either limit pans against the matching data
			// limit, keeping the view centre as the second argument; other end positions do
			// nothing more.
			if (e.Type == ScrollEventType.EndScroll)
			{
				if (e.NewValue == _plotScrollBar.Minimum)
				{
					control.Pan(graph.XAxisDataMin, (graph.XAxisDataEnd + graph.XAxisDataStart) / 2);
				}
				else if (e.NewValue >= _plotScrollBar.Maximum - _plotScrollBar.LargeChange)
				{
					control.Pan(graph.XAxisDataMax, (graph.XAxisDataEnd + graph.XAxisDataStart) / 2);
				}
				return;
			}

			double scale = (graph.XAxisDataMax - graph.XAxisDataMin) / scrollCount;
			int oldScrollRangeValue = ToScrolRange(graph.XAxisDataStart, graph.XAxisDataMin, scale);
			// The difference between the new thumb position and the current start, in scroll
			// units, becomes the pan distance; both ends shift by it, so the visible width is
			// kept.
			int diff = e.NewValue - oldScrollRangeValue;
			if (Math.Abs(diff) > 0)
			{
				double diffInValue = diff * scale; // convert back to value
				double newStart = graph.XAxisDataStart + diffInValue;
				double newEnd = graph.XAxisDataEnd + diffInValue;
				control.Pan(newStart, newEnd);
			}
		}

		#endregion public methods
	}
}
