/*
 * Builds a TextBlock legend for an array of data series. The longest series title sets a fixed
 * slot width, which decides how many entries fit on one line of LegendWidth and so how many lines
 * the legend needs. An optional chart title is added first. Each series then gets a sample line
 * with its symbol, followed by its title, wrapping to a new line after each full row. When all
 * entries fit on a single line they are placed through CreateCenteredLabels instead of at fixed
 * columns.
 */
namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// This class manages creating legends using DataSeries to build categorized graphs.
    /// </summary>
    public class CategoryLegend
    {
        /// <summary>
        /// Length of the sample line drawn for each series, counted in the same units as label
        /// characters and LegendWidth, since all three are summed and divided together.
        /// </summary>
        private const double LegendLineLength = 3.25;
        private const double LegendLineGap = .15;
        private const int GapFromLeft = 1;
        private const double TopMargin = .1;
        private const double BottomMargin = .15;
        private const double TitleLegendGap = 0.25;
        private const double CenteredPosition = -1002;

        /// <summary>
        /// Get or sets the legend width
        /// </summary>
        public int LegendWidth { get; set; }

        /// <summary>
        /// Creates a CategoryLegend object.
        /// </summary>
        public CategoryLegend()
        {
            // Default width used unless the caller sets LegendWidth before building a legend.
            LegendWidth = 50;
        }

        /// <summary>
        /// This method will create a text block for the legend for the specified data series
        /// </summary>
        /// <param name="dataSeries">array of DataSeries items</param>
        /// <param name="chartTitle">The chart title</param>
        /// <param name="legendTextColor">The color of the legend text</param>
        /// <returns>a text block for the legend</returns>
        public TextBlock CreateCategoryPlotLegend(DataSeries[] dataSeries, string chartTitle, System.Drawing.Color legendTextColor)
        {
            if (dataSeries == null)
                throw new System.ArgumentNullException(nameof(dataSeries));

            int longestLabel = FindLongestLabel(dataSeries);
            int chartTitleLineSpace = 0;
            double titleLegendGap = 0;

            if (!string.IsNullOrEmpty(chartTitle))
            {
                chartTitleLineSpace = 1;
                titleLegendGap = TitleLegendGap;
            }

            // Slot width per entry, e.g. a longest title of 10 gives 10 + 3.25 + 1 = 14.25, so a
            // width of 50 fits (48 / 14.25) = 3.37, truncated to 3 entries per line.
            double seriesLength = (longestLabel + LegendLineLength + GapFromLeft);
            int seriesPerLine = (int)((LegendWidth - 2) / seriesLength); // Minus 2 for the platform margins

            // Guarantees at least one entry per line when titles are wider than the legend, which
            // also keeps the integer division below from dividing by zero.
            seriesPerLine = System.Math.Max(1, seriesPerLine);
            // Ceiling of count / seriesPerLine, e.g. 7 series at 3 per line gives 2, then 6 < 7
            // bumps it to 3 lines; an empty array gives 0 lines and only the title and margins.
            int legendHeight = dataSeries.Length / seriesPerLine;
            if (legendHeight * seriesPerLine < dataSeries.Length)
                legendHeight++;

            // Height is lines plus title line, title gap and both margins, e.g. 3 + 1 + 0.25 + 0.1
            // + 0.15 = 4.5.
            TextBlock returnValue = new TextBlock(LegendWidth, (float)(legendHeight + chartTitleLineSpace + titleLegendGap + TopMargin + BottomMargin), null);

            if (chartTitleLineSpace == 1)
                returnValue.Add(chartTitle, CenteredPosition, TopMargin, legendTextColor, true);

            int currentColumnPosition = 0;
            int currentLineNumber = 0;

            foreach (var series in dataSeries)
            {
                // Column offset is truncated, e.g. column 2 at 14.25 gives 28.5, so 28.
                int newPositionInLine = (int)(currentColumnPosition * seriesLength);
                double yOfCurrentLine = currentLineNumber + chartTitleLineSpace + titleLegendGap + TopMargin;
                Symbol legendSymbol = GetLegendSymbol(series);

                if (legendHeight == 1)
                {
                    CreateCenteredLabels(returnValue, currentColumnPosition, series, yOfCurrentLine, legendSymbol);
                }
                else
                {
                    returnValue.Add(GapFromLeft + newPositionInLine, yOfCurrentLine, LegendLineLength, series.LineColor, series.LineThickness, series.LineStyle, legendSymbol);
                }
                // The caption always follows the sample just placed, whichever branch placed it,
                // separated by LegendLineGap.
                returnValue.Append(series.Title, LegendLineGap, legendTextColor, true);

                currentColumnPosition++;
                // Wraps after seriesPerLine entries so the next series starts at column 0 one line
                // lower.
                if (currentColumnPosition == seriesPerLine)
                {
                    currentColumnPosition = 0;
                    currentLineNumber++;
                }
            }

            return returnValue;
        }

        private static Symbol GetLegendSymbol(DataSeries series)
        {
            // The fill and outline colors both come from SymbolColor; only SymbolFilled decides
            // whether the fill is drawn.
            Symbol legendSymbol = new Symbol(series.Symbol);
            legendSymbol.FillSymbol = series.SymbolFilled;
            legendSymbol.SymbolColor = series.SymbolColor;
            legendSymbol.FillColor = series.SymbolColor;
            return legendSymbol;
        }

        private static void CreateCenteredLabels(TextBlock heading,
                                          int currentColumn,
                                          DataSeries series,
                                          double yOfCurent,
                                          Symbol legendSymbol)
        {
            var lineLength = LegendLineLength;

            // The first entry is centered; later entries are appended after the previous caption.
            if (currentColumn == 0)
                heading.Add(CenteredPosition, yOfCurent, lineLength, series.LineColor, series.LineThickness, series.LineStyle, legendSymbol);
            else
                heading.Append(1.5, lineLength, series.LineColor, series.LineThickness, series.LineStyle, legendSymbol);
        }

        /// <summary>
        /// Returns the character count of the longest title, skipping null titles; returns 0 when
        /// every title is null or empty.
        /// </summary>
        private static int FindLongestLabel(DataSeries[] dataSeries)
        {
            int longestLabel = 0;

            for (int entry = 0; entry < dataSeries.Length; entry++)
            {
                string entryTitle = dataSeries[entry].Title;
                if (entryTitle != null)
                    longestLabel = System.Math.Max(longestLabel, entryTitle.Length);
            }

            return longestLabel;
        }
    }
}
