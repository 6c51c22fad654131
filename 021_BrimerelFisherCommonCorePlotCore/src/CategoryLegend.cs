/*
 * Builds a legend text block for a category plot: an optional centred chart title, then one entry
 * per data series, each a short line sample with the series symbol followed by the series title.
 * Entries sit in a grid whose column width comes from the longest title, and each row fills left
 * to right before the next row starts. When all entries fit on one row, they are centred as a
 * group instead of placed at fixed columns. All sizes, LegendWidth included, are in the text
 * block's own units.
 */
using System;

namespace BrimerelFisher.CommonCore.PlotCore
{
	public class CategoryLegend
	{
		private const double LegendLineLength = 3.25;
		private const double LegendLineGap = .15;
		private const int GapFromLeft = 1;
		private const double TopMargin = 0.1;
		private const double BottomMargin = 0.15;
		private const double TitleLegendGap = 0.25;


		public CategoryLegend()
		{
			LegendWidth = 50;
		}

		/// <summary>
		/// Gets or sets the width of the legend.
		/// </summary>
		/// <value>
		/// The width of the legend.
		/// </value>
		public int LegendWidth { get; set; }

		/// <summary>
		/// Determines if the <see cref="CategoryLegend"/> should include the data series names.
		/// </summary>
		public bool IncludeSeriesNames { get; set; } = true;

		/// <summary>
		/// Creates the category plot legend.
		/// </summary>
		/// <param name="dataSeries">The data series.</param>
		/// <param name="chartTitle">The title of the chart.</param>
		/// <param name="legendTextColor">The colour of legend text.</param>
		/// <exception cref="System.ArgumentNullException">dataSeries cannot be null</exception>
		public TextBlock CreateCategoryPlotLegend(DataSeries[] dataSeries, string chartTitle, PlotColor legendTextColor)
        {
			if ( dataSeries == null )
            {
				throw new ArgumentNullException("dataSeries");
            }
			int longestTitle = 0;
			if (IncludeSeriesNames)
			{
				longestTitle = FindLongestTitle(dataSeries);
			}
			int titleLine = 0;
			double titleLineGap = 0;
			if (!string.IsNullOrEmpty(chartTitle))
			{
				titleLine = 1;
				titleLineGap = TitleLegendGap;
			}
			int lines = 0;
			double titleWidth = 0;
			int lineSegsPerLine = 0;
			if (IncludeSeriesNames)
			{
				titleWidth = (longestTitle + LegendLineLength + GapFromLeft);
				// Two units of LegendWidth are held back. For example, a width of 50 and a longest
				// title of 10 give a column width of 14.25, so 48 / 14.25 truncates to 3 entries
				// per row.
				lineSegsPerLine = (int)((LegendWidth - 2) / titleWidth);
				lineSegsPerLine = Math.Max(1, lineSegsPerLine);
				// This is ceiling division: 7 series at 3 per row give 7 / 3 = 2 rows, and since 2
				// * 3 = 6 is less than 7, the count rises to 3 rows.
				lines = dataSeries.Length / lineSegsPerLine;
				if ((lines * lineSegsPerLine) < dataSeries.Length)
				{
					lines++;
				}
			}
			// The height is the row count plus the title line, gaps and margins; with
			// IncludeSeriesNames false, the block holds only the title.
			TextBlock textBlock = new TextBlock(LegendWidth, (float)(lines + titleLine + titleLineGap + TopMargin + LegendLineGap), null);
			if (titleLine == 1)
			{
				textBlock.Add(chartTitle, TextBlock.CenterAlign, TopMargin, legendTextColor, true);
			}
			if (IncludeSeriesNames)
			{
				//start defining the legend
				int lineCount = 0;
				int yCoordinate = 0;
				foreach (DataSeries series in dataSeries)
				{
					// Column starts are truncated to whole units, so with a column width of 14.25
					// the third column starts at 28.
					int xCoordinate = (int)(lineCount * titleWidth);
					double yPosition = yCoordinate + titleLine + titleLineGap + TopMargin;
					Symbol legendSymbol = GetLegendSymbol(series);
					if (lines == 1)//center
					{
						CreateCenteredLabels(textBlock, lineCount, series, yPosition, legendSymbol);
					}
					else
					{
						textBlock.Add(GapFromLeft + xCoordinate, yPosition, LegendLineLength, series.LineColor, series.LineThickness, series.LineStyle, legendSymbol);
					}
					// The series title follows its line sample on the same row.
					textBlock.Append(series.Title, LegendLineGap, legendTextColor, true);
					//reposition
					lineCount++;
					if (lineCount == lineSegsPerLine)
                    {
                        lineCount = 0;
                        yCoordinate++;
                    }
				}
			}
			return textBlock;
		}

        static Symbol GetLegendSymbol(DataSeries series)
        {
            return new Symbol(series.Symbol) { FillSymbol = series.SymbolFilled, SymbolColor = series.SymbolColor, FillColor = series.SymbolColor };
        }

        private static void CreateCenteredLabels(TextBlock heading, int currentColumn, DataSeries series, double coordinateY, Symbol legendSymbol)
		{
			// The first entry starts a centred run, and later entries append to it with a 1.5 gap.
			if (currentColumn == 0)
			{
				heading.Add(TextBlock.CenterAlign, coordinateY, LegendLineLength, series.LineColor, series.LineThickness, series.LineStyle, legendSymbol);
			}
			else
			{
				heading.Append(1.5, LegendLineLength, series.LineColor, series.LineThickness, series.LineStyle, legendSymbol);
			}
		}

		/// <summary>
		/// Returns the greatest title length in characters, or 0 for an empty array.
		/// </summary>
		private static int FindLongestTitle(DataSeries[] dataSeries)
		{
			int result = 0;
			for (int i = 0; i < dataSeries.Length; i++)
			{
				result = Math.Max(result, dataSeries[i].Title.Length);
			}
			return result;
		}

	}
}
