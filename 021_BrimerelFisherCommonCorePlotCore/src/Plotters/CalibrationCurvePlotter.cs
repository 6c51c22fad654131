using BrimerelFisher.CommonCore.Data;
using BrimerelFisher.CommonCore.Data.Interfaces;
using PlotCoreRes = BrimerelFisher.CommonCore.PlotCore.Properties.Resources;

namespace BrimerelFisher.CommonCore.PlotCore.Plotters
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    /// <summary>
    /// This plotter is used to manage the graphic artifacts created by the <see cref="CalibrationCurveGraph"/> class.
    /// </summary>
    /// <seealso cref="BrimerelFisher.CommonCore.PlotCore.Plotters.SimplePlotterBase{BrimerelFisher.CommonCore.PlotCore.CalibrationCurveGraph}" />
    public class CalibrationCurvePlotter : SimplePlotterBase<CalibrationCurveGraph>
    {
        /// <summary>
        /// Local class to hold the Label and Value strings to prevent tuple usage in a public API
        /// </summary>
        private struct LabelValuePair
        {
            /// <summary>
            /// Gets or sets the label.
            /// </summary>
            /// <value>
            /// The label.
            /// </value>
            public string Label { get; set; }

            /// <summary>
            /// Gets or sets the value.
            /// </summary>
            /// <value>
            /// The value.
            /// </value>
            public string Value { get; set; }
        }

        /// <summary>
        /// Holds the equation representation as the label,value properties in the list
        /// </summary>
        private List<LabelValuePair> _headingEquation;

        /// <summary>
        /// Holds the color to use when drawing the equation
        /// </summary>
        private PlotColor _headingEquationColor;

        /// <summary>
        /// Holds the color to use when drawing the equation label
        /// </summary>
        private PlotColor _headingEquationLabelColor;

        /// <summary>
        /// Holds the name of this curve (name of compound)
        /// </summary>
        private string _headingName;

        /// <summary>
        /// Holds the color to use when draeing the compound's name
        /// </summary>
        private PlotColor _headingNameColor;

        /// <summary>
        /// Holds the string to show as the RSD quality indicator
        /// </summary>
        private string _rsdString;

        /// <summary>
        /// Gets the underlying <see cref="CalibrationCurveGraph"/> plot.
        /// </summary>
        /// <value>
        /// The plot base.
        /// </value>
        public CalibrationCurveGraph PlotBase => Plot;

        /// <summary>
        /// Gets or sets the heading equation color.
        /// </summary>
        /// <value>The heading equation color.</value>
        public PlotColor HeadingEquationColor
        {
            get => _headingEquationColor;
            set => _headingEquationColor = value;
        }

        /// <summary>
        /// Gets or sets the heading equation label color.
        /// </summary>
        /// <value>The heading equation label color.</value>
        public PlotColor HeadingEquationLabelColor
        {
            get => _headingEquationLabelColor;
            set => _headingEquationLabelColor = value;
        }

        /// <summary>
        /// Gets or sets the heading name color.
        /// </summary>
        /// <value>The heading name color.</value>
        public PlotColor HeadingNameColor
        {
            get => _headingNameColor;
            set => _headingNameColor = value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CalibrationCurvePlotter"/> class.
        /// </summary>
        public CalibrationCurvePlotter()
        {
            FontFamilyName = "Arial";
            MinimumFontSize = .13;
            MaximumFontSize = .16;
            HeadingNameColor = PlotColor.Red;
            HeadingEquationColor = PlotColor.Black;
            HeadingEquationLabelColor = PlotColor.Black;

            // The cursor input is created and assigned to the plot before PermitOverlaps is set.
            var plotbase = PlotBase;
            CursorTranslator = new CursorInput();
            // The Y axis shows actual response values rather than a percent scale.
            plotbase.PercentYScale = false;
            plotbase.AssignCursorInput(CursorTranslator);
            // PermitOverlaps is turned on for the cursor input.
            CursorTranslator.PermitOverlaps = true;
        }

        /// <summary>
        /// Initializes the curve data.
        /// </summary>
        /// <param name="count">The count.</param>
        public void InitializeCurveData(int count)
        {
            PlotBase.InitializeCurveData(count);
        }

        /// <summary>
        /// Replaces the curve data.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="amount">The amount.</param>
        /// <param name="response">The response.</param>
        public void ReplaceCurveData(int index, double amount, double response)
        {
            PlotBase.ReplaceCurveData(index, amount, response);
        }

        /// <summary>
        /// Adds the data.
        /// </summary>
        /// <param name="curveData">The curve data.</param>
        /// <param name="includedData">The included data.</param>
        /// <param name="excludedData">The excluded data.</param>
        public void AddData(XYPoint[] curveData, NamedPoint[] includedData, NamedPoint[] excludedData)
        {
            // Points added through this overload carry no external included or excluded sets; both
            // are passed as null.
            PlotBase.AddData(curveData, includedData, excludedData, null, null);
        }

        /// <summary>
        /// Creates the calibration curve.
        /// </summary>
        /// <param name="calibrationCurveData">The calibration curve data.</param>
        /// <param name="units">The units.</param>
        /// <param name="name">The name.</param>
        /// <param name="regressionMethod">The regression method.</param>
        /// <param name="weighting">The weighting.</param>
        /// <param name="responseIsArea">if set to <c>true</c> [response is area].</param>
        /// <param name="responseIsRatio">if set to <c>true</c> [response is ratio].</param>
        /// <param name="rsdValue">The RSD numeric percent.</param>
        public void CreateCalibrationCurve(
            ICalibrationCurveDataAccess calibrationCurveData,
            string units,
            string name,
            RegressionMethod regressionMethod,
            Weighting weighting,
            bool responseIsArea,
            bool responseIsRatio,
            double rsdValue)
        {
            CreateCalibrationCurve(calibrationCurveData, units, name, regressionMethod, weighting, responseIsArea, responseIsRatio, true, rsdValue);
        }

        /// <summary>
        /// Creates the calibration curve.
        /// </summary>
        /// <param name="calibrationCurveData">The calibration curve data.</param>
        /// <param name="units">The units.</param>
        /// <param name="name">The name.</param>
        /// <param name="regressionMethod">The regression method.</param>
        /// <param name="weighting">The weighting.</param>
        /// <param name="responseIsArea">if set to <c>true</c> [response is area].</param>
        /// <param name="responseIsRatio">if set to <c>true</c> [response is ratio].</param>
        public void CreateCalibrationCurve(
            ICalibrationCurveDataAccess calibrationCurveData,
            string units,
            string name,
            RegressionMethod regressionMethod,
            Weighting weighting,
            bool responseIsArea,
            bool responseIsRatio)
        {
            CreateCalibrationCurve(calibrationCurveData, units, name, regressionMethod, weighting, responseIsArea, responseIsRatio, false, 0.0);
        }

        /// <summary>
        /// Creates the calibration curve.
        /// </summary>
        /// <param name="calibrationCurveData">The calibration curve data.</param>
        /// <param name="units">The units.</param>
        /// <param name="name">The name.</param>
        /// <param name="regressionMethod">The regression method.</param>
        /// <param name="weighting">The weighting.</param>
        /// <param name="responseIsArea">if set to <c>true</c> [response is area].</param>
        /// <param name="responseIsRatio">if set to <c>true</c> [response is ratio].</param>
        /// <param name="showRsd">if set to <c>true</c> [show RSD].</param>
        /// <param name="rsdValue">The RSD numeric percent.</param>
        internal void CreateCalibrationCurve(
            ICalibrationCurveDataAccess calibrationCurveData,
            string units,
            string name,
            RegressionMethod regressionMethod,
            Weighting weighting,
            bool responseIsArea,
            bool responseIsRatio,
            bool showRsd,
            double rsdValue)
        {
            // A null data source leaves the plot and heading unchanged rather than failing.
            if (calibrationCurveData == null)
            {
                return;
            }

            var fittedPoints = calibrationCurveData.FittedLinePoints;
            var includedPoints = calibrationCurveData.IncludedPoints;
            var excludedPoints = calibrationCurveData.ExcludedPoints;
            var externalIncludedPoints = calibrationCurveData.ExternalIncludedPoints;
            var externalExcludedPoints = calibrationCurveData.ExternalExcludedPoints;

            // The two external collections are not checked here; a null in either is drawn as no
            // points, so no external points of an earlier curve are left on the plot.
            if ((fittedPoints == null) || (includedPoints == null) || (excludedPoints == null))
            {
                return;
            }

            // The fitted line is copied point by point into amount as X and response as Y; an
            // empty collection gives an empty curve.
            var fittedCount = fittedPoints.Count;

            var curveData = new XYPoint[fittedCount];

            for (var i = 0; i < fittedCount; i++)
            {
                curveData[i].X = fittedPoints[i].Amount;
                curveData[i].Y = fittedPoints[i].Response;
            }

            var included = CreateCalibrationPoints(includedPoints);
            var excluded = CreateCalibrationPoints(excludedPoints);
            var externalIncluded = CreateCalibrationPoints(externalIncludedPoints);
            var externalExcluded = CreateCalibrationPoints(externalExcludedPoints);

            var plotbase = PlotBase;

            // set the axes labels and the ornamenation and create the graphics artifacts
            var xAxisLabel = string.Empty;
            // The Y label follows the response type: area or height, and the ratio form when the
            // response is a ratio.
            string yAxisLabel;
            if (responseIsArea)
            {
                yAxisLabel = responseIsRatio ? PlotCoreRes.AreaRatio : PlotCoreRes.Area;
            }
            else
            {
                yAxisLabel = responseIsRatio ? PlotCoreRes.HeightRatio : PlotCoreRes.Height;
            }

            // The X label is the units string; the empty strings leave the remaining label slots
            // blank.
            plotbase.SetAxesLabels(units, yAxisLabel, yAxisLabel, xAxisLabel, xAxisLabel);

            // Curve storage is sized to the fitted point count before AddData so the counts match.
            plotbase.InitializeCurveData(curveData.Length);
            plotbase.AddData(curveData, included, excluded, externalIncluded, externalExcluded);
            plotbase.SetBorderAttributes(true, PlotColor.White, true);
            // The data range is initialized after all points are added, so the scale covers the
            // curve and every included and excluded point.
            plotbase.InitializeDataRange();
            plotbase.SetOrnamentation(string.Empty, string.Empty, units, yAxisLabel);
            plotbase.IsInternalStandard = calibrationCurveData.IsInternalStandard;

            // The heading is built last, after the plot holds its data and axes.
            DesignHeading(calibrationCurveData, name, regressionMethod, weighting, showRsd, rsdValue);
        }

        /// <summary>
        /// Designs the heading.
        /// </summary>
        /// <param name="calibrationCurveData">The calibration curve data.</param>
        /// <param name="componentName">The component name.</param>
        /// <param name="regressionMethod">The regression method.</param>
        /// <param name="weighting">The weighting.</param>
        /// <param name="showRsd">if set to <c>true</c> [show RSD].</param>
        /// <param name="rsdValue">The RSD numeric percent.</param>
        private void DesignHeading(ICalibrationCurveDataAccess calibrationCurveData, string componentName, RegressionMethod regressionMethod, Weighting weighting, bool showRsd, double rsdValue)
        {
            _headingName = componentName;

            // The equation is always the first entry and has an empty label, so AddEquation writes
            // it alone at the start of line 1; R² and weighting follow on the same line as
            // label/value pairs.
            _headingEquation = new List<LabelValuePair> {new LabelValuePair {Label = string.Empty, Value = calibrationCurveData.Equation}};

            // A negative R² is left out of the heading entirely; 0.0 and above is shown with four
            // decimals, e.g. 0.99871234 becomes "0.9987".
            if (calibrationCurveData.RSquared >= 0.0)
            {
                _headingEquation.Add(new LabelValuePair { Label = PlotCoreRes.RSquaredTitle, Value = calibrationCurveData.RSquared.ToString("F4") } );
            }

            // Weighting is listed only for first and second order fits; every other regression
            // method shows no weighting entry.
            if ((regressionMethod == RegressionMethod.FirstOrder) || (regressionMethod == RegressionMethod.SecondOrder))
            {
                _headingEquation.Add(new LabelValuePair { Label = PlotCoreRes.WeightingTitle, Value = EnumFormat.ToString(weighting) });
            }

            // The block is given two lines (name, equation) plus a third only when the RSD is
            // shown, which FillHeadingWithRsd writes at index 2.
            var heading = new TextBlock(60, 2 + (showRsd ? 1 : 0), new PlotFont("Arial", 12));
            SetHeading(HeadingManager.HeaderPosition.Top, heading, false, false);

            // ensure the heading is created before we measure or position the display
            PlotBase.ResetScaling();

            heading.PermitReflow = true;
            if (showRsd)
            {
                // The RSD is formatted with one decimal, e.g. 3.456 shows as "3.5" after the
                // RsdTitle text.
                _rsdString = PlotCoreRes.RsdTitle + rsdValue.ToString("F1");
                // LateCreate defers filling the text until the heading is built, which is why the
                // name, equation and RSD are kept in fields rather than passed in.
                heading.LateCreate = FillHeadingWithRsd;
            }
            else
            {
                heading.LateCreate = FillHeading;
            }
        }

        /// <summary>
        /// Fills the heading.
        /// </summary>
        /// <param name="heading">The heading.</param>
        private void FillHeading(TextBlock heading)
        {
            // Messages are cleared first because the fill may run more than once with reflow
            // permitted; without it the text would be added again.
            heading.ClearMessages();

            // Line 0 of the heading holds the compound name.
            heading.Add(_headingName, TextBlock.CenterAlign, 0, HeadingNameColor, true);

            AddEquation(heading);
        }

        /// <summary>
        /// Fills the heading with rsd.
        /// </summary>
        /// <param name="heading">The heading.</param>
        private void FillHeadingWithRsd(TextBlock heading)
        {
            heading.ClearMessages();

            heading.Add(_headingName, TextBlock.CenterAlign, 0, HeadingNameColor, true);
            AddEquation(heading);
            // The RSD uses the equation color on line 2, below the equation line.
            heading.Add(_rsdString, TextBlock.CenterAlign, 2, HeadingEquationColor, true);
        }

        /// <summary>
        /// Adds the equation.
        /// </summary>
        /// <param name="heading">The heading.</param>
        private void AddEquation(TextBlock heading)
        {
            var first = true;
            foreach (var token in _headingEquation)
            {
                if (first)
                {
                    // A first entry with a label starts line 1 with that label and appends the
                    // value; an empty label starts the line with the value alone.
                    if (token.Label != string.Empty)
                    {
                        heading.Add(token.Label, TextBlock.CenterAlign, 1, HeadingEquationLabelColor, true);
                        heading.Append(token.Value, 0.5, HeadingEquationColor, true);
                    }
                    else
                    {
                        heading.Add(token.Value, TextBlock.CenterAlign, 1, HeadingEquationColor, true);
                    }

                    first = false;
                }
                else
                {
                    // Later entries are appended to the same line with a spacing of 1 before the
                    // label and 0.5 between label and value.
                    heading.Append(token.Label, 1, HeadingEquationLabelColor, true);
                    heading.Append(token.Value, 0.5, HeadingEquationColor, true);
                }
            }
        }

        /// <summary>
        /// Creates the calibration points.
        /// </summary>
        /// <param name="points">The points.</param>
        /// <returns></returns>
        private static NamedPoint[] CreateCalibrationPoints(ReadOnlyCollection<ICalibrationCurvePointAccess> points)
        {
            // Amount maps to X and response to Y, with Key and PeakKey copied along so a hit test
            // can report which standard lies under the mouse. A null collection gives no points.
            var count = points?.Count ?? 0;
            var retVal = new NamedPoint[count];

            for (var i = 0; i < count; i++)
            {
                retVal[i].X = points[i].Amount;
                retVal[i].Y = points[i].Response;
                retVal[i].Key = points[i].Key;
                retVal[i].PeakKey = points[i].PeakKey;
            }

            return retVal;
        }

        /// <summary>
        /// Returns the point information for the specified point
        /// </summary>
        /// <param name="point">The converted mouse position in plot position (0-1 X-Y)</param>
        /// <returns></returns>
        public CalibrationCurveHitTestResult HitTest(PlotPoint point)
        {
            // The point is in plot coordinates from 0 to 1 on each axis, not screen pixels.
            return PlotBase.HitTest(point);
        }
    }
}
