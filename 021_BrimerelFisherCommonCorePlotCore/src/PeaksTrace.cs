using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Text;
using BrimerelFisher.CommonCore.Data;
using BrimerelFisher.CommonCore.PlotCore.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// XY Peak Trace Class.
    /// Takes an <see cref="IPeaksTraceData"/>.
    /// </summary>
    public abstract class PeaksTrace : XyTraceBase
    {
        #region private members

        /// <summary>
        /// Upper bound for both the position and base peak decimal counts set in SetLabeling, so a
        /// caller cannot request an unbounded fixed-point format.
        /// </summary>
        private const int PeakLabelMaximumDecimalPlaces = 10;
        /// <summary>
        /// All automatic peak labels share one anchor: horizontally centred on the apex X and
        /// sitting on their bottom edge, so the text grows upward from the peak.
        /// </summary>
        private const XAnchor LabelXAnchor = XAnchor.CenterX;
        private const YAnchor LabelYAnchor = YAnchor.BottomY;
        private const TextLabel.TextAlign TextAlignment = TextLabel.TextAlign.AlignCentre;

        private bool _labelPosition;
        private bool _labelBasePeak;
        private int _basePeakDecimals;
        private bool _extraLabelMass;
        private int _labelExtraPosition;
        private double _labelExtraValue;
        private bool _labelIndex;
        private bool _labelBoxed;
        private IPeaksTraceData _dataToPlot;
        private double _massLabelOffset;

        /// <summary>
        /// Text placed in front of the base peak value on its own label line; defaults to a
        /// resource string and can be replaced through ApexLabelBasePeakPrefix.
        /// </summary>
        private string _apexLabelBasePeakPrefix = BrimerelFisher.CommonCore.PlotCore.Properties.Resources.ApexLabelBasePeakPrefix;

        #endregion

        #region properties

        /// <summary>
        /// Gets or sets the label base peak.
        /// </summary>
        /// <value>
        /// If true, include base peak m/z in the labels..
        /// </value>
        public bool LabelBasePeak
        {
            get => _labelBasePeak;
            set => _labelBasePeak = value;
        }

        /// <summary>
        /// The prefix for the label.
        /// </summary>
        public string ApexLabelBasePeakPrefix
        {
            get => _apexLabelBasePeakPrefix;
            set => _apexLabelBasePeakPrefix = value;
        }

        /// <summary>
        /// Gets the format of the retention time (primarily applies to chromatograms as the bottom of a SummaryXY).
        /// </summary>
        public TimeFormat RetentionTimeFormat { get; set; }

        /// <summary>
        /// Gets or sets the label index.
        /// </summary>
        /// <value>
        /// If true, include array index in each peak label..
        /// </value>
        public bool LabelIndex
        {
            get => _labelIndex;
            set => _labelIndex = value;
        }

        /// <summary>
        /// Gets or sets the label extra flags.
        /// </summary>
        /// <value>
        /// If true, include (selected) "flags" in each peak label..
        /// </value>
        public bool LabelExtraFlags { get; set; }

        /// <summary>
        /// Gets the data to plot.
        /// </summary>
        /// <value>
        /// The PeakTraceData to plot.
        /// </value>
        public IPeaksTraceData DataToPlot
        {
            get => _dataToPlot;
            // Setting the data also sets XyData, so the base class plots the same object this
            // trace labels; the two must not be assigned separately.
            private set
            {
                _dataToPlot = value;
                XyData = value;
            }
        }

        #endregion

        #region constructor

        /// <summary>
        /// Peak constructor.
        /// </summary>
        public PeaksTrace()
        {
            // EndRange and the peak colours are set before any data arrives, so a trace drawn
            // before SetPeaks still has a range and colours.
            EndRange = 1000;
            InitPeakColors();
            ApexLabelColor = PlotColor.Black;
        }
        #endregion

        #region Labeling

        /// <summary>
        /// Sets control flags that affect refresh.
        /// </summary>
        /// <param name="labelPosition">Flag: display the peak x-axis values as labels.</param>
        /// <param name="decimals">Decimals to show for the peak x-axis values.</param>
        /// <param name="extraLabelMass">Flag: Display extra label data relative to the peak apex position.</param>
        /// <param name="labelMarkers">Flag: Display marker data as a text string (e.g., M for merged, F for fragmented, etc.)</param>
        /// <param name="labelBasePeak">Flag: Include base peak mass with the peak label</param>
        /// <param name="maximumLabelOffset">The maximum allowable label offset.</param>
        /// <param name="rotateLabels">Flag: Rotate the labels by 90 degrees.</param>
        /// <param name="boxLabels">Flag: Draw a box around the labels.</param>
        /// <param name="minimumLabelIntensity">The minimum threshold to display a peak label.</param>
        /// <param name="basePeakDecimal">Flag: Decimals to show for the base peak for the peak label.</param>
        public virtual void SetLabeling(bool labelPosition, int decimals, bool extraLabelMass, bool labelMarkers, bool labelBasePeak, double maximumLabelOffset, bool rotateLabels, bool boxLabels, double minimumLabelIntensity, int basePeakDecimal = 2)
        {
            // Decimal counts are clamped to 0..10, so for example decimals = -3 gives 0 and 14
            // gives 10; a negative maximum label offset is raised to 0.
            _labelPosition = labelPosition;
            _extraLabelMass = extraLabelMass;
            _labelBasePeak = labelBasePeak;
            DecimalPlaces = Math.Max(0, decimals);
            DecimalPlaces = Math.Min(DecimalPlaces, PeakLabelMaximumDecimalPlaces);
            LabelMarkers = labelMarkers;
            LabelOffset = Math.Max(0, maximumLabelOffset);
            RotateLabels = rotateLabels;
            _labelBoxed = boxLabels;
            MinimumLabelIntensity = minimumLabelIntensity;
            // The base peak format string is built later as "F" plus this count, so clamping here
            // keeps that format valid.
            _basePeakDecimals = Math.Max(0, basePeakDecimal);
            _basePeakDecimals = Math.Min(_basePeakDecimals, PeakLabelMaximumDecimalPlaces);
        }

        /// <summary>
        /// Sets extra labeling parameters that affect refresh.
        /// </summary>
        /// <param name="labelExtraPosition">Sets the position of the extra label.</param>
        /// <param name="labelExtraValue">The value to add to the position of the peak to calculate the extra position.</param>
        public virtual void SetExtraLabeling(int labelExtraPosition, double labelExtraValue)
        {
            _labelExtraPosition = labelExtraPosition;
            _labelExtraValue = labelExtraValue;
        }

        /// <summary>
        /// Displaying peak labels for ion mobility.  The label offset includes both the user adjustment + IM offset.
        /// </summary>
        /// <param name="massLabelOffset">Displaying peak labels for ion mobility.  The label offset includes both the user adjustment + IM offset.</param>
        public virtual void SetMassLabelOffset(double massLabelOffset)
        {
            _massLabelOffset = massLabelOffset;
        }


        /// <summary>
        /// Measures the text "2.0" in the given format as the starting label width and sets next to
        /// 10, the first value that needs one more digit; callers widen the label by one character
        /// each time a value reaches next, then multiply next by 10.
        /// </summary>
        private int InitialLabelWidth(IPlotRender graphics, string format, out double next)
        {
            next = 10;
            return (int)EnhancedStringDisplay.MeasureStringExact(graphics, 2.0.ToString(format, FormatProvider), DrawFont).Width;
        }


        /// <summary>
        /// Make apex label list.
        /// </summary>
        /// <param name="render">Graphics</param>
        /// <param name="labelList">Label list</param>
        /// <param name="labelTable">Label table</param>
        /// <param name="endLabelIndex">End label index</param>
        /// <param name="labelFormat">Format for labels.</param>
        /// <param name="singleCharSize">Single character size</param>
        /// <param name="previewMode">Is this in preview mode? If so we need custom labels even if we would normally reject them </param>
        /// <param name="replaceCustomLabels">If set, will replace custom labels</param>
        /// <param name="compact">If set, will compact the labels.</param>
        /// <param name="specificDataCustomLabeled">If true, only peaks with a custom label are labeled.</param>
        protected override void MakeApexLabelList(IPlotRender render, TextLabel labelList, ApexLabelCandidate[] labelTable,
            int endLabelIndex, string labelFormat, PlotSize singleCharSize, bool previewMode, bool replaceCustomLabels, bool compact, bool specificDataCustomLabeled)
        {
            // Builds the base peak number format, for example "F2" when _basePeakDecimals is 2.
            var stringBuilder = new StringBuilder(20) { Length = 0 };
            stringBuilder.Append("F");
            stringBuilder.AppendFormat("{0:d}", _basePeakDecimals);
            int j;
            double nextBigNumberTlbwMassDelta = 0;
            bool aboveGraph = false;
            int maxPositionDataWidth = 0;
            int maxIndexWidth = 0;
            int localEndLabelIndex = endLabelIndex;
            int numOfLines = 0;

            if (_labelPosition)
            {
                numOfLines++;
                // Width starts at that of a one-digit value; the loop below adds one character
                // width per extra integer digit.
                maxPositionDataWidth = InitialLabelWidth(render, labelFormat, out nextBigNumberTlbwMassDelta);    // print eg " 2000.00" must have space to left also
            }
            double nextBigNumberTlbwExtraData = 0;
            int maxExtraDataWidth = 0;
            if (_extraLabelMass && _labelExtraPosition != 0)
            {
                numOfLines++;
                // Two extra character widths leave room for the parentheses the extra value is
                // wrapped in.
                maxExtraDataWidth = (int)(InitialLabelWidth(render, labelFormat, out nextBigNumberTlbwExtraData) + singleCharSize.Width * 2.0);  // print eg " (2000.00)" & space to left
            }

            if (PeakLabelBuilderInterface != null)
            {
                PlotSize requestedLabelInCharacters = new PlotSize();
                requestedLabelInCharacters.Height = numOfLines;
                PlotSize mostCharactersWeMightNeed = PeakLabelBuilderInterface.GetLabelSizeInChars(requestedLabelInCharacters);
            }

            // Compaction runs on the full table before the end index is clamped below, so it sees
            // the caller's endLabelIndex.
            LabelCompactor.CompactLabels(ref labelTable, endLabelIndex, compact, 20, 50);

            var adjustString = 0;

            // Keep the list of peaks to label within the array bounds.
            if (localEndLabelIndex > labelTable.Length)
            {
                localEndLabelIndex = labelTable.Length;
            }

            var tupleList = new List<Tuple<PeakLabel, double>>();
            // A non-zero label offset lets a label slide to one side of its apex, so a candidate
            // is rejected only when both half-widths collide; with no offset the whole centred
            // width must be free.
            bool useContiguousLabeling = Math.Abs(LabelOffset) > 1e-4;

            // Initialize region-only filtering
            int left = LabelRectangleRegion.Left;
            int right = LabelRectangleRegion.Right;
            int rangeSize = right - left + 1;

            bool[] seenMask = new bool[rangeSize];
            double[] maxPriorityPerX = new double[rangeSize];

            for (j = 0; j < localEndLabelIndex; j++)
            {
                var apexCandidate = labelTable[j];
                int x = apexCandidate.X;
                var priority = apexCandidate.Priority;
                var isNegative = priority < 0;
                bool inWindow = !isNegative && x >= left && x <= right;
                if (inWindow)
                {
                    int idx = x - left;
                    if (seenMask[idx])
                    {
                        // Equal priority is not skipped, so a later candidate with the same
                        // priority still reaches the collision test and overwrites the stored
                        // maximum.
                        if (priority < maxPriorityPerX[idx])
                        {
                            continue;
                        }
                    }
                    else
                    {
                        seenMask[idx] = true;
                    }

                    maxPriorityPerX[idx] = priority;
                }

                if (_labelPosition)
                {
                    // Grows the position width one character per decade: with next at 10, a
                    // position of 1234.5 adds three characters while next goes 10, 100, 1000 and
                    // stops at 10000.
                    while (apexCandidate.Position >= nextBigNumberTlbwMassDelta)    // nextBigNumberTlbwMassDelta changed in each loop
                    {
                        maxPositionDataWidth += (int)singleCharSize.Width;
                        nextBigNumberTlbwMassDelta *= 10.0;
                    }
                }
                if (_labelIndex)
                {
                    // Only the current index's width counts, unlike the position width, which only
                    // ever grows across the loop.
                    maxIndexWidth = (int)(NumDigits(apexCandidate.Index) * singleCharSize.Width);
                }

                double massDelta = 0.0;
                // Extra value widths restart from the initial width for each candidate, because
                // the delta differs per peak rather than growing with position.
                double nextBigNumberTlbwExtraDataLoop = nextBigNumberTlbwExtraData;
                int maxExtraDataWidthLoop = maxExtraDataWidth;
                if (_extraLabelMass && _labelExtraPosition != 0)
                {
                    // Mode 1 measures from the peak to the extra value; any other non-zero mode
                    // measures from the extra value to the peak. For example, with an extra value
                    // of 500 and a peak at 480, mode 1 gives 20 and mode 2 gives -20.
                    if (_labelExtraPosition == 1)
                    {
                        massDelta = _labelExtraValue - apexCandidate.Position;
                    }
                    else
                    {
                        massDelta = apexCandidate.Position - _labelExtraValue;
                    }
                    while (massDelta >= nextBigNumberTlbwExtraDataLoop)
                    {
                        maxExtraDataWidthLoop += (int)(singleCharSize.Width);
                        nextBigNumberTlbwExtraDataLoop *= 10.0;
                    }
                }
                //find width needed by position OR extra data OR index (whichever is biggest)
                var maxWidth = Math.Max(maxPositionDataWidth, maxExtraDataWidthLoop);
                maxWidth = Math.Max(maxWidth, maxIndexWidth);
                // Halved because the label is centred on x, so each side of the apex needs half
                // the widest line.
                maxWidth /= 2;          // width of half the label

                var y = apexCandidate.Y;
                if (useContiguousLabeling)
                {
                    if (Collision.Collides((x - maxWidth), x, y, isNegative)
                        && Collision.Collides(x, (x + maxWidth), y, isNegative))
                    {
                        continue;
                    }

                }
                else
                {
                    if (Collision.Collides(x - maxWidth, x + maxWidth, y, isNegative))
                    {
                        continue;
                    }

                }

                ReadOnlyCollection<TextLabelData> previewOrCustomLabel = null;
                // Client data (position, priority) is the key used to find and remove an existing
                // label when labels are replaced.
                var labelClientData = new PlotPoint((float)apexCandidate.Position, (float)priority);
                if (PeakLabelBuilderInterface != null)
                {
                    //We need to go look for custom labels here
                    var userFacingPosition = apexCandidate.Position - _massLabelOffset;
                    if (previewMode)
                    {
                        //In preview mode, we put up labels that the user is thinking about
                        //I'm going to consider that it would be normal user behavior to
                        //think about these labels BEFORE checking the checkboxes that
                        //cause these labels to be actually labels we would use for plotting.
                        previewOrCustomLabel = PeakLabelBuilderInterface.AddCustomLabels(TraceId, userFacingPosition, true);
                    }
                    else
                    {
                        //If this point has a custom label we need to get those labels
                        if (apexCandidate.CustomLabel)
                        {
                            //Yes, there is a custom label here
                            //Go get it.
                            previewOrCustomLabel = PeakLabelBuilderInterface.AddCustomLabels(TraceId, userFacingPosition, false);
                        }
                        else
                        {
                            if (specificDataCustomLabeled)
                            {
                                //The user requested a specific custom label.
                                //Skip this unless it has a custom label.
                                continue;

                            }

                            //When replacing, only a peak whose label is already in the list
                            //is labeled again, after the resident label has been removed.
                            var labelAlreadyWasAdded = true;
                            // Every removed resident label is counted in adjustString.
                            if (replaceCustomLabels)
                            {
                                labelAlreadyWasAdded = labelList.Remove(labelClientData);
                                if (labelAlreadyWasAdded)
                                {
                                    adjustString++;
                                }
                            }
                            if (!labelAlreadyWasAdded)
                            {
                                //Nothing to replace here, so bail out.
                                continue;
                            }
                            //Ask for custom labels and use those.
                            previewOrCustomLabel = PeakLabelBuilderInterface.AddCustomLabels(TraceId, userFacingPosition, false);
                        }
                    }
                    // Only set when a label builder exists; otherwise the value from the previous
                    // iteration, or false, is carried into the label.
                    aboveGraph = PeakLabelBuilderInterface.LabelAboveGraph();
                }

                var valuesFromYTableToTextLabel = new PeakLabel
                {
                    Priority = apexCandidate.Priority,
                    X = apexCandidate.X,
                    Y = apexCandidate.Y,
                    XAnchor = LabelXAnchor,
                    YAnchor = LabelYAnchor,
                    TextAlign = TextAlignment,
                    AboveGraph = aboveGraph,
                    Boxed = _labelBoxed,
                    Rotated = RotateLabels,
                    CanDraw = true,
                    ClientData = labelClientData,
                    HasNegatives = apexCandidate.IsNegative,
                };

                ReadOnlyCollection<TextLabelData> labelStringLines;
                // A non-empty custom or preview label set replaces the automatic text entirely; an
                // empty set falls back to the automatic label.
                if (previewOrCustomLabel != null && previewOrCustomLabel.Count > 0)
                {
                    labelStringLines = new ReadOnlyCollection<TextLabelData>(previewOrCustomLabel);
                }
                else
                {
                    var textLabelData = new List<TextLabelData>();

                    CreateAutoLabel(apexCandidate, massDelta, labelFormat, textLabelData, stringBuilder.ToString());

                    labelStringLines = new ReadOnlyCollection<TextLabelData>(textLabelData);
                }

                valuesFromYTableToTextLabel.FillLabel(labelStringLines);
                // Sort key is the magnitude of the priority, so negative peaks rank by size
                // alongside positive ones.
                tupleList.Add(new Tuple<PeakLabel, double>(valuesFromYTableToTextLabel, Math.Abs(apexCandidate.Priority)));
            }

            //now sort our peak labels based on their priority, locating closest to 0d first followed by increasing magnitude of priority
            tupleList.Sort(ComparePriority);

            foreach (var entry in tupleList)
            {
                // Labels are inserted in ascending order of priority magnitude, as sorted above.
                labelList.Insert(entry.Item1, entry.Item2);
            }
        }

        /// <summary>
        /// convert uint into number of digits for that uint
        /// </summary>
        /// <param name="n">convert uint into number of digits for that uint</param>
        /// <returns>the number of digits for that uint</returns>
        private int NumDigits(int n)
        {
            if (n == 0)
            {
                return 1;
            }
            var digits = 0;
            while (n != 0)
            {
                // Divides by the constant 10, so 0 gives 1 digit, 9 gives 1 and 123 gives 3; a
                // negative n counts its digits without the sign.
                n /= PeakLabelMaximumDecimalPlaces;
                digits += 1;
            }
            return digits;
        }

        /// <summary>
        /// compare priority between x and y
        /// </summary>
        /// <param name="x">candidate 1</param>
        /// <param name="y">candidate 2</param>
        /// <returns> -1 if x is smaller or 0 if equal or 1 if x is larger</returns>
        private int ComparePriority(Tuple<PeakLabel, double> x, Tuple<PeakLabel, double> y)
        {
            // Ascending order by Item2. When either value is NaN, neither comparison is true, so
            // the result is 0.
            if (!(x.Item2 > y.Item2))
            {
                if (x.Item2 < y.Item2)
                {
                    return -1;
                }
                return 0;
            }
            return 1;
        }

        /// <summary>
        /// Lines are added in a fixed order: position, base peak, index, extra value in
        /// parentheses, then markers in small text. Each line is present only when its flag is set.
        /// </summary>
        private void CreateAutoLabel(ApexLabelCandidate currentLabel, double extraPosition, string labelFormat, List<TextLabelData> textLabelData, string basePeakLabelFormat)
        {
            if (_labelPosition)
            {
                var changeOrigin = currentLabel.Position - _massLabelOffset;

                TextLabelData positionValue = FormatPositionLabel(labelFormat, changeOrigin);

                textLabelData.Add(positionValue);
            }

            if (_labelBasePeak)
            {
                double basePeakMz = currentLabel.BasePeak;
                var basePeakTemplate = new TextLabelData(ApexLabelBasePeakPrefix + basePeakMz.ToString(basePeakLabelFormat, FormatProvider));
                textLabelData.Add(basePeakTemplate);
            }

            if (_labelIndex)
            {
                var indexValue = new TextLabelData(currentLabel.Index.ToString(CultureInfo.CurrentCulture));
                textLabelData.Add(indexValue);
            }

            if (_extraLabelMass && _labelExtraPosition != 0)
            {
                // The index and extra value lines use the current culture, while the position and
                // base peak lines use FormatProvider.
                var extraPositionValue = new TextLabelData("(" + extraPosition.ToString(labelFormat, CultureInfo.CurrentCulture) + ")");
                textLabelData.Add(extraPositionValue);
            }

            if (LabelMarkers && currentLabel.Flags != null)
            {
                var markerValue = new TextLabelData(currentLabel.Flags) { HasSmallText = true };
                textLabelData.Add(markerValue);
            }
        }

        /// <summary>
        /// For chromatograms, determine the desired retention time format.
        /// </summary>
        /// <param name="labelFormat">Numeric format for the value.</param>
        /// <param name="positionLabelValue">The position value to format.</param>
        /// <returns>The formatted label line.</returns>
        private TextLabelData FormatPositionLabel(string labelFormat, double positionLabelValue)
        {
            TextLabelData positionValue = null;
            var timeFormat = RetentionTimeFormat;
            // Positions are taken to be minutes; the seconds formats multiply by 60, so 1.5 shows
            // as "90.00" with an F2 format. The minutes part of minutes-and-seconds is printed
            // without labelFormat.
            switch (timeFormat)
            {
                case TimeFormat.DecimalMinutesWithUnits:
                    var formattedLabelMinutes = new StringBuilder(30);
                    formattedLabelMinutes.Append(positionLabelValue.ToString(labelFormat, FormatProvider));
                    formattedLabelMinutes.Append(" min");
                    positionValue = new TextLabelData(formattedLabelMinutes.ToString());
                    break;

                case TimeFormat.MinutesAndSeconds:
                    var formattedLabelMinSec = new StringBuilder(30);
                    ChromatogramPeakLabelBuilder.ConvertToMinutesAndSeconds(positionLabelValue, out var minutes,
                        out var seconds);
                    formattedLabelMinSec.Append(minutes.ToString());
                    formattedLabelMinSec.Append(':');
                    formattedLabelMinSec.Append(seconds.ToString(labelFormat, FormatProvider));
                    positionValue = new TextLabelData(formattedLabelMinSec.ToString());
                    break;

                case TimeFormat.Seconds:
                    var formattedLabelSec = new StringBuilder(30);
                    formattedLabelSec.Append((positionLabelValue * 60).ToString(labelFormat, FormatProvider));
                    positionValue = new TextLabelData(formattedLabelSec.ToString());
                    break;

                case TimeFormat.SecondsWithUnits:
                    var formattedLabelSecWithUnits = new StringBuilder(30);
                    formattedLabelSecWithUnits.Append((positionLabelValue * 60).ToString(labelFormat, FormatProvider));
                    formattedLabelSecWithUnits.Append(" s");
                    positionValue = new TextLabelData(formattedLabelSecWithUnits.ToString());
                    break;

                default:
                    positionValue = new TextLabelData(positionLabelValue.ToString(labelFormat, FormatProvider));
                    break;
            }

            return positionValue;
        }

        #endregion

        /// <summary>
        /// The minimum value of the X range of the trace, in trace units.
        /// </summary>
        /// <returns>For a Peaks trace, the X value of the first entry or zero if there are no elements.</returns>
        public override double TraceMinimumXdata()
        {
            // Returns the first X entry rather than a minimum scan, so the data is expected in
            // ascending X order.
            if (_dataToPlot == null || _dataToPlot.Length <= 0)
            {
                return 0;
            }

            return _dataToPlot.X(0);
        }




        /// <summary>
        /// Gets the value type.  For a PeakTrace, this is always returned as a CursorInputType.CursorIntensity.  This cannot be null.
        /// </summary>
        /// <returns>Always returns a CursorInputType.CursorIntensity (never returns null).</returns>
        public override CursorRegion.CursorInputType TraceYValueType()
        {
            return CursorRegion.CursorInputType.CursorIntensity;
        }

        /// <summary>
        /// Sets the data for the Peak Trace.
        /// </summary>
        /// <param name="peakData">
        /// The peak data provided by the application.  This cannot be null.
        /// </param>
        public virtual void SetPeaks(IPeaksTraceData peakData)
        {
            DataToPlot = peakData;
            InvalidateNormalization();
        }

        protected override IConnectedPlotAutoLabelSupport GetLabelSupport(PlotSize bigO, bool labelPeaks, ApexLabelCandidate[] labelTable, TextLabel textLabelMarkers)
        {
            return new PeaksTraceAutoLabelSupport(LabelMarkers, labelPeaks, labelTable, _dataToPlot, bigO, textLabelMarkers);
        }

        /// <summary>
        /// Draws a peak trace as connected points (x,y is mass#,intensity).
        /// Automatically detects whether labels are needed.
        /// </summary>
        /// <param name="graphics">Graphics area to use.</param>
        /// <param name="traceColor">Color to use.</param>
        public void DrawConnected(IPlotRender graphics, PlotColor traceColor)
        {
            // LabelIndex alone does not turn labelling on here, so index labels appear only when
            // another label flag is also set.
            bool labelPeaks = _labelPosition || _labelBasePeak || (_extraLabelMass && _labelExtraPosition != 0) || PeakLabelBuilderInterface != null || LabelMarkers;
            DrawConnected(graphics, traceColor, labelPeaks);
        }



        /// <summary>
        /// Draws a peak trace as lines.
        /// Automatically detects whether labels are needed.
        /// </summary>
        /// <param name="graphics">Graphics area to use.</param>
        /// <param name="regularColor">Color to use for draw a normal peak.</param>
        /// <param name="saturatedColor">Color to use for draw a peak flagged saturated.</param>
        /// <param name="referenceColor">Color to draw a peak flagged as a reference peak.</param>
        /// <param name="exceptionColor">Color to draw a peak flagged as an exception peak.</param>
        public void DrawLines(IPlotRender graphics, PlotColor regularColor, PlotColor saturatedColor, PlotColor referenceColor, PlotColor exceptionColor)
        {
            if (_dataToPlot == null)
            {
                return;
            }

            // We use a different kernel when peak colors are needed.
            var kernel = new PeakFlagger(
                graphics,
                saturatedColor,
                regularColor,
                referenceColor,
                exceptionColor,
                LabelMarkers, _dataToPlot,
                Thickness,
                TraceDashStyle);

            // This test uses _labelExtraValue where DrawConnected checks _labelExtraPosition, so
            // the two draw paths can differ in whether labelling applies.
            var drawAsNegativePeaks = _labelPosition || (_extraLabelMass && _labelExtraValue != 0) || PeakLabelBuilderInterface != null || LabelMarkers || (DetectedAnnotationList?.Count > 0);
            DrawAsLines(kernel, graphics, drawAsNegativePeaks);
        }
    }
}
