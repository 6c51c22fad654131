using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Globalization;

namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// A XYTraceBase class for data displayed as 'peak' data - with support for peak flags, i.e.
    /// saturated, merged, fragmented, reference peaks, exception peaks and so on, and for data updated by adding new peaks (so called growing trace data).
    /// </summary>
    abstract class PeaksTrace : XYTraceBase
    {
        #region Fields

        /// <summary>
        /// Upper limit on the decimal places allowed in peak labels, applied in SetLabelling.
        /// </summary>
        private const int PeakLabelMaximumDecimalPlaces = 10;

        /// <summary>
        /// boolean to determine whether to label the trace data positions
        /// </summary>
        private bool _labelPosition;

        /// <summary>
        /// boolean to determine whether to label the trace data BasePeak values
        /// </summary>
        private bool _labelBasePeak;

        /// <summary>
        /// boolean to determine whether to extra position (e.g. spacing) between two masses
        /// </summary>
        private bool _extraLabelMass;

        /// <summary>
        /// Direction of the extra label: 0 for none, 1 for the extra value minus the position, else the position minus the extra value
        /// </summary>
        private int _labelExtraPosition;

        /// <summary>
        /// Reference value used for the extra label
        /// </summary>
        private double _labelExtraValue;

        /// <summary>
        /// boolean to determine whether to label the data with the original scan number
        /// </summary>
        private bool _labelIndex;

        /// <summary>
        /// boolean to determine whether to box the text drawn, if auto text is enabled
        /// </summary>
        private bool _labelBoxed;

        /// <summary>
        /// Anchoring and alignment of the peak labels
        /// </summary>
        private const TextLabel.XAnchor LabelXAnchor = TextLabel.XAnchor.CentreX;
        private const TextLabel.YAnchor LabelYAnchor = TextLabel.YAnchor.BottomY;
        private const TextLabel.TextAlign TextAlignment = TextLabel.TextAlign.AlignCentre;


        internal PeaksPointArray _dataToPlot;

        /// <summary>
        /// Offset subtracted from peak positions when they are labelled.
        /// </summary>
        /// <value>
        /// Holds the double that is the label offset
        /// </value>
        private double _massLabelOffset;
        #endregion Fields

        #region Setup

        /// <summary>
        /// Gets/sets whether the base peak labels are being drawn or not
        /// </summary>
        public bool LabelBasePeak
        {
            get { return _labelBasePeak; }
            set { _labelBasePeak = value; }
        }


        /// <summary>
        /// Gets/sets whether the scan number labels are being drawn or not
        /// </summary>
        public bool LabelIndex
        {
            get { return _labelIndex; }
            set { _labelIndex = value; }
        }


        /// <summary>
        /// Are the odd flags - such as fragmented or merged being labelled?
        /// </summary>
        public bool LabelExtraFlags { get; set; }

        /// <summary>
        /// The Peaks Data being Plotted, implemented as new type of interface.
        /// </summary>
        public PeaksPointArray DataToPlot
        {
            get { return _dataToPlot; }
            private set
            {
                _dataToPlot = value;
                XYData = value;
            }
        }

        #endregion Setup

        /// <summary>
        /// Constructor for PeaksTrace instance
        /// </summary>
        public PeaksTrace()
        {
            EndRange = 1000.0;

            InitPeakColors();
            ApexLabelColor = Color.Black;
            _dataToPlot = new PeaksPointArray();
            
        }

        public virtual void SetLabelling(bool labelPosition, int decimals, bool extraLabelMass, bool labelMarkers,
                                         bool labelBasePeak, double maximumLabelOffset, bool rotateLabels,
                                         bool boxLabels, double minimumLabelIntensity)
        {
            _labelPosition = labelPosition;
            _extraLabelMass = extraLabelMass;
            _labelBasePeak = labelBasePeak;

            // Decimal places are clamped to the range 0 to PeakLabelMaximumDecimalPlaces; a
            // negative offset is raised to 0.
            DecimalPlaces = Math.Max(0, decimals);
            DecimalPlaces = Math.Min(DecimalPlaces, PeakLabelMaximumDecimalPlaces);

            LabelMarkers = labelMarkers;
            LabelOffset = Math.Max(0.0, maximumLabelOffset);
            RotateLabels = rotateLabels;
            _labelBoxed = boxLabels;

            MinimumLabelIntensity = minimumLabelIntensity;

        }

        public virtual void SetExtraLabelling(int labelExtraPosition, double labelExtraValue)
        {
            _labelExtraPosition = labelExtraPosition;
            _labelExtraValue = labelExtraValue;
        }

        public void SetMassLabelOffset(double massLabelOffset)
        {
            _massLabelOffset = massLabelOffset;
        }


        /// <summary>
        /// Measures how wide "2" looks in the label format, as the width of a one-digit integer
        /// part. next is set to 10, the first value that needs another digit, and the caller adds a
        /// character width for each further digit.
        /// </summary>
        private int InitialLabelWidth(Graphics graphics, string format, ref double next)
        {
            next = 10.0;
            return (int)graphics.MeasureString(2.0.ToString(format, CultureInfo.CurrentCulture), DrawFont).Width;
        }

        protected override void MakeApexLabelList(Graphics graphics, TextLabel labelList, ApexLabelCandidate[] labelTable, int endLabelIndex,
            string labelFormat, Size singleCharSize, bool previewMode, bool replaceCustomLabels, bool compact)
        {
            if (Collision == null)
                return;

            int i;

            double minimumPosition = 0.0;
            bool labelAboveGraph = false;
            int xPositionLength = 0;
            int topIndex = endLabelIndex;

            // Count the lines of text each label needs
            int linesOfTextRequired = 0;
            if (_labelPosition)
            {
                linesOfTextRequired = 1;
                // xPositionLength and minimumPosition carry over from one label to the next. The
                // labels are expected in ascending position order, so the width only ever grows.
                xPositionLength = InitialLabelWidth(graphics, labelFormat, ref minimumPosition);
            }

            // other values we need to check for the maximum size for
            double minimumExtraLabelMass = 0.0;
            int extraMassLabelLength = 0;
            if (_extraLabelMass && _labelExtraPosition != 0)
            {
                linesOfTextRequired++;
                extraMassLabelLength = InitialLabelWidth(graphics, labelFormat, ref minimumExtraLabelMass) + singleCharSize.Width * 2;
            }

            // Custom Labels
            if (null != PeakLabelBuilderInterface)
            {
                Size sizeOfCustomLabelNeeds = new Size();
                sizeOfCustomLabelNeeds.Height = linesOfTextRequired;
                sizeOfCustomLabelNeeds = PeakLabelBuilderInterface.GetLabelSizeInChars(sizeOfCustomLabelNeeds);
                linesOfTextRequired = sizeOfCustomLabelNeeds.Height;
            }

            // CompactLabels can replace labelTable or set it to null, so the array has to be
            // checked again after this call.
            LabelCompactor.CompactLabels(ref labelTable, endLabelIndex, compact, 20, 50);
            if (labelTable == null)
                return;

            int pointsNotLabelledCount = 0;

            if (topIndex > labelTable.Length)
                topIndex = labelTable.Length;

            for (i = 0; i < topIndex; i++)
            {
                // Label drop position
                PointF labelPoint = new PointF((float)labelTable[i].Position, (float)labelTable[i].Priority);

                ApexLabelCandidate current = labelTable[i];

                if (_labelPosition)
                {
                    // Adds one character width per extra digit. Example: for position 523.4 the
                    // threshold goes 10, 100, 1000, adding two widths.
                    while (current.Position >= minimumPosition)
                    {
                        xPositionLength += singleCharSize.Width;
                        minimumPosition *= 10.0;
                    }
                }

                double extraMass = 0.0;
                // The extra-mass width restarts for each label, because extraMass can go up and
                // down between peaks.
                double minimumExtraMass = minimumExtraLabelMass;
                int extraTextLength = extraMassLabelLength;
                if (_extraLabelMass && _labelExtraPosition != 0)
                {
                    if (_labelExtraPosition == 1)
                    {
                        extraMass = _labelExtraValue - current.Position;
                    }
                    else
                    {
                        extraMass = current.Position - _labelExtraValue;
                    }
                    while (extraMass >= minimumExtraMass)
                    {
                        extraTextLength += singleCharSize.Width;
                        minimumExtraMass *= 10.0;
                    }
                }

                int maxLabelWidth = Math.Max(xPositionLength, extraTextLength);

                // Half the width, because the label is centred on current.X.
                maxLabelWidth = Math.Max(maxLabelWidth, 0) / 2;

                int yLastApex = current.Y;

                // Only add label if we have room for them, else continue into the loop for the next label attempt
                if (LabelOffset != 0)
                {
                    // With an offset allowed, the label is placed if either half-side is free.
                    if (!Collision.Collides(current.X - maxLabelWidth, current.X, yLastApex) || !Collision.Collides(current.X, current.X + maxLabelWidth, yLastApex))
                    {
                        // We're setting a label up here
                    }
                    else
                    {
                        continue;
                    }
                }
                else
                {
                    if (Collision.Collides(current.X - maxLabelWidth, current.X + maxLabelWidth, yLastApex))
                    {
                        continue;
                    }
                }

                ReadOnlyCollection<TextLabelData> textLabelData = null;
                // If there's a custom peak label, using that to first decide where we go, or rely on replaceCustomLabels for what to do with it
                if (null != PeakLabelBuilderInterface)
                {
                    var lookupAt = current.Position - _massLabelOffset;

                    if (previewMode)
                    {
                        // special case always replaces
                        textLabelData = PeakLabelBuilderInterface.AddCustomLabels(TraceId, lookupAt, true);
                    }
                    else 
                    {
                        if (current.CustomLabel)
                        {
                            textLabelData = PeakLabelBuilderInterface.AddCustomLabels(TraceId, lookupAt, false);
                        }
                        else
                        {
                            var nicelyTakeOutTheAutoLabel = true;
                            // Here go and get the autolabel (which would already be there) and throw it away if replaceCustomLabels is set
                            if (replaceCustomLabels)
                            {
                                // An existing auto label is replaced only if it could be removed.
                                // If nothing was removed, the point is skipped so that a custom
                                // label is kept.
                                nicelyTakeOutTheAutoLabel = labelList.Remove(labelPoint);
                                if (nicelyTakeOutTheAutoLabel)
                                    pointsNotLabelledCount++;
                            }
                                
                            // Don't override custom labels, and here we can already see that
                            if (!nicelyTakeOutTheAutoLabel)
                                continue;

                            // otherwise, we drop throu with the auto text below if this call returns null
                            textLabelData = PeakLabelBuilderInterface.AddCustomLabels(TraceId, lookupAt, false);
                        }
                    }
                    labelAboveGraph = PeakLabelBuilderInterface.LabelAboveGraph();
                }

                var textlabel = new PeakLabel()
                {
                    Priority = current.Priority,
                    X = current.X,
                    Y = current.Y,
                    XAnchor = LabelXAnchor,
                    YAnchor = LabelYAnchor,
                    TextAlign = TextAlignment,
                    AboveGraph = labelAboveGraph,
                    Boxed = _labelBoxed,
                    Rotated = RotateLabels,
                    CanDraw = true,
                    ClientData = labelPoint
                };

                // Next, organise text labels from a custom builder (if there is one)
                // Otherwise (or if thats empty) produce a default label
                // Add either way
                if (textLabelData != null && textLabelData.Count != 0)
                    textlabel.FillLabel(new ReadOnlyCollection<TextLabelData>(textLabelData));
                else
                {
                    List<TextLabelData> labels = new List<TextLabelData>();
                    CreateAutoLabel(current, extraMass, labelFormat, labels);
                    textlabel.FillLabel(new ReadOnlyCollection<TextLabelData>(labels));
                }
                    
                // Add it to make our list in this call
                labelList.Insert(textlabel, current.Priority);
            }
            
        }
    
        private void CreateAutoLabel(ApexLabelCandidate currentLabel, double extraPosition, string labelFormat, List<TextLabelData> textLabelData)
        {
            TextLabelData labelData;
            if (_labelPosition)
            {
                double positionToLabel = currentLabel.Position - _massLabelOffset;

                labelData = new TextLabelData(positionToLabel.ToString(labelFormat, CultureInfo.CurrentCulture));

                textLabelData.Add(labelData);
            }

            if (_labelBasePeak)
            {
                // BasePeak and Index are filled from the peak data by
                // PeaksTraceAutoLabelSupport.CreateAutomaticLabel.
                double basePeak = currentLabel.BasePeak;
                labelData = new TextLabelData("BP: " + basePeak.ToString(labelFormat, CultureInfo.CurrentCulture));

                textLabelData.Add(labelData);
            }

            if (_labelIndex)
            {
                labelData = new TextLabelData((currentLabel.Index).ToString(CultureInfo.CurrentCulture));
                textLabelData.Add(labelData);
            }

            // Uses the same condition as MakeApexLabelList, so a text line is produced only when
            // its width was counted.
            if (_extraLabelMass && _labelExtraPosition != 0.0)
            {
                labelData = new TextLabelData("(" + extraPosition.ToString(labelFormat, CultureInfo.CurrentCulture) + ")");
                textLabelData.Add(labelData);
            }

            if (LabelMarkers && null != currentLabel.Flags)
            {
                labelData = new TextLabelData(currentLabel.Flags) {HasSmallText = true};
                textLabelData.Add(labelData);
            }
        }

        /// <inheritdoc />
        public override double TraceMinimumXdata()
        {
            if (_dataToPlot == null || _dataToPlot.Length <= 0) return 0;
            return _dataToPlot[0].Position;
        }

        /// <summary>
        /// The Y values of this trace are intensities.
        /// </summary>
        /// <returns>CursorIntensity always</returns>
        public override CursorRegion.CursorInputType TraceYValueType()
        {
            return CursorRegion.CursorInputType.CursorIntensity;
        }


        /// <summary>
        /// Replaces the existing data set with a new one.
        /// </summary>
        /// <param name="peakData">The newly supplied array of peaks.</param>
        public virtual void SetPeaks(PeaksPointArray peakData)
        {
            DataToPlot = peakData;
            InvalidateNormalization();
        }

        /// <summary>
        /// For Connected peak-data plots, returns a method to create the labelling parameters needed for the type of this instance
        /// </summary>
        protected override IConnectedPlotAutoLabelSupport GetLabelSupport(SizeF bigO, bool labelPeaks, ApexLabelCandidate[] labelTable, TextLabel textLabelMarkers)
        {
            var data = _dataToPlot.PointsArray();
            return new PeaksTraceAutoLabelSupport(LabelMarkers, labelPeaks, labelTable, data, bigO, textLabelMarkers);
        }

        public void DrawConnected(Graphics graphics, Color traceColor)
        {
            // Tells the connected drawing whether to gather label candidates. This uses
            // _labelExtraPosition, whereas DrawLines below checks _labelExtraValue.
            bool labelPosition = _labelPosition || (_extraLabelMass && 0 != _labelExtraPosition) || null != PeakLabelBuilderInterface || LabelMarkers;
            DrawConnected(graphics, traceColor, labelPosition);
        }

        /// <summary>
        /// Draws spikes of the lines of the peaks upwards to their maximum height (if there's a negative axis, can go downwards too)
        /// or if PeakFlagging is enabled, picks out flagged peaks too. If it decides flagging isn't necessary, it reverts to faster
        /// normal peak drawing.
        /// </summary>
        /// <param name="graphics">Graphics object to draw on</param>
        /// <param name="regularColor">Regular trace color</param>
        /// <param name="saturatedColor">Saturated peak color</param>
        /// <param name="referenceColor">Reference peak color</param>
        /// <param name="exceptionColor">Exception peak color</param>
        public void DrawLines(Graphics graphics, Color regularColor, Color saturatedColor, Color referenceColor, Color exceptionColor)
        {
            if (_dataToPlot == null)
                return;

            using (PeakFlagger peakFlagger = new PeakFlagger(graphics, saturatedColor, regularColor, referenceColor, exceptionColor,
                                                    LabelMarkers, _dataToPlot, Thickness, TraceDashStyle))
            {
                bool isPeakFlaggerEnabled = _labelPosition || (_extraLabelMass && _labelExtraValue != 0)
                    || (PeakLabelBuilderInterface != null) || LabelMarkers || (DetectedAnnotationList != null && DetectedAnnotationList.Count > 0);


                DrawAsLines(peakFlagger, graphics, isPeakFlaggerEnabled);
            }
        }

        public virtual void AddPointsToPeaksPointArray(PeaksPoint[] peakData)
        {
            // Appends in place to the shared array, so normalization has to be invalidated to take
            // in the new intensities.
            _dataToPlot.Append(peakData);

            InvalidateNormalization();
        }

    }

    class PeaksTraceAutoLabelSupport : IConnectedPlotAutoLabelSupport
    {
        private readonly bool _labelMarkers;
        private readonly bool _labelPeaks;
        private readonly ApexLabelCandidate[] _labelTable;
        private readonly SizeF _bigO;
        private readonly PeaksPoint[] _data;
        private readonly TextLabel _textLabelMarkers;

        public PeaksTraceAutoLabelSupport(bool labelMarkers, bool labelPeaks, ApexLabelCandidate[] labelTable, PeaksPoint[] data, SizeF bigO, TextLabel textLabelMarkers)
        {
            _labelMarkers = labelMarkers;
            _labelPeaks = labelPeaks;
            _labelTable = labelTable;
            _bigO = bigO;
            _data = data;
            _textLabelMarkers = textLabelMarkers;
        }

        /// <summary>
        /// Fills one label-table slot per call and advances label. The caller has to size
        /// labelTable for every apex it reports.
        /// </summary>
        public void CreateAutomaticLabel(int xLastPlotted, int yLastPlotted, ref int yLastApex, int previous, ref int label, int tallest, double dIntensity)
        {
            if (_labelMarkers)
            {
                char[] charLabel = new char[4];
                int charLength = 0;
                charLabel[0] = '\0';

                // Saturated takes precedence: a saturated peak shows only S. Otherwise F, M and #
                // can combine, and the four-character buffer fits at most three markers plus the
                // terminator.
                if (_data[tallest].Saturated)
                {
                    charLabel[charLength++] = 'S';
                }
                else
                {
                    if (_data[tallest].Fragmented)
                    {
                        charLabel[charLength++] = 'F';
                    }

                    if (_data[tallest].Merged)
                    {
                        charLabel[charLength++] = 'M';
                    }

                    if (_data[tallest].Modified)
                    {
                        charLabel[charLength++] = '#';
                    }
                }

                if (charLabel[0] != 0)
                {
                    charLabel[charLength] = '\0';
                    char[][] position = new[] {charLabel};

                    _textLabelMarkers.Add(position, 1, xLastPlotted, yLastPlotted - 1, dIntensity);
                    // Moves the apex up by two character heights so that the peak label sits above
                    // the marker text.
                    yLastApex = yLastApex - (int)(_bigO.Height * 2);
                }
            }
            if (_labelPeaks && _labelTable != null)
            {
                _labelTable[label].Priority = dIntensity;
                _labelTable[label].Position = _data[previous].Position;
                _labelTable[label].BasePeak = _data[previous].BasePeakMass;
                _labelTable[label].Index = _data[previous].ScanPosition;
                _labelTable[label].X = xLastPlotted;
                _labelTable[label].Y = yLastApex - 1;
                label++;
            }
        }
    }
}
