using BrimerelFisher.CommonCore.PlotCore.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore
{
	/// <summary>
	/// This class is an implementation of the base <see cref="SuperTraceBase"/> class. It draws its 
	/// constituent traces using a Band Table which can draw quickly.
	/// </summary>
	internal class NominalMap : SuperTraceBase
	{
		/// <summary>
		/// Draw a SuperTrace. This is a series of AnnotatedTraces
		/// </summary>
		/// <param name="graphics">the thing that can draw the trace</param>
		public override void Draw(IPlotRender graphics)
		{
			if (Traces == null || Traces.Count <= 0)
			{
				return;
			}

			var trace = Traces[0] as SpectrumTrace;
			if (trace != null)
			{
				var bandTable = trace.AllocateBandTable(graphics, true);
				if (bandTable != null)
				{
					// The first trace's rectangle is saved and put back on the trace that draws,
					// so the table is drawn in the first trace's region.
					var rectSaver = trace.RectangleRegion;
					for (var i = 0; i < Traces.Count; i++)
					{
						trace = Traces[i] as SpectrumTrace;
						if (trace != null)
						{
							trace.AllocateBandTable(graphics, false);
							trace.FillBandTable(bandTable);
						}
					}
					// trace is the last entry in Traces. If that entry is not a SpectrumTrace it
					// is null here, and nothing is drawn.
					if (trace != null)
					{
						trace.RectangleRegion = rectSaver;
						trace.DrawBand(graphics, bandTable);
					}
				}
			}
		}
	}
}
