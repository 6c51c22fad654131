namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Globalization;


    /// <summary>
    /// This trace is a simple, point-to-point drawing of X/Y data.
    /// The Y axis may have its minimum forced to zero, or it may be floating.
    /// </summary>
    /// <remarks>Although this was once intended to be an abstract base class from which plots
    /// extended, it now is used as a direct substitute for plots/traces that contain X/Y data.</remarks>
    internal class XYTrace : XYTraceBase
    {
        #region Fields

        private bool _labelPosition = false;
        private bool _labelBoxed;
        private const TextLabel.XAnchor _labelXAnchor = TextLabel.XAnchor.CentreX;
        private const TextLabel.YAnchor _labelYAnchor = TextLabel.YAnchor.BottomY;
        private const TextLabel.TextAlign _textAlignment = TextLabel.TextAlign.AlignCentre;


        /// <summary>
        /// Defines the trace display style
        /// </summary>
        public enum Style
        {
            /// <summary>
            /// Trace points are joined by lines
            /// </summary>
            PointToPoint,
            /// <summary>
            /// Trace points are displayed as vertical sticks with a 
            /// solid line from the trace baseline (most commonly 
            /// the zero intensity baseline) to the data point X, Y 
            /// position.
            /// </summary>
            Stick
        }

        // ReSharper disable once InconsistentNaming
        private Style _traceStyle;
        #endregion

        #region Member Functions

        /// <summary>
        /// Constructor.
        /// </summary>
        public XYTrace()
            : base()
        {
            // The default end of the range is 1000.0 until the caller changes it.
            EndRange = 1000.0;
            InitPeakColors();
            TraceColor = Color.Black;
            _traceStyle = Style.PointToPoint;
            ApexLabelColor = Color.Black;

        }



        /// <summary>
        /// Set the peak label properties
        /// </summary>
        /// <param name="labelPosition">Puts x position on peak</param>
        /// <param name="decimals">Position decimal places</param> 
        /// <param name="maximumLabelOffset">Maximum label offset</param> 
        /// <param name="rotateLabels">Rotate labels</param>
        /// <param name="boxLabels">Box labels in rectangle</param>
        /// <param name="minimumLabelIntensity">Minimum intensity for peak label</param>
        public virtual void SetLabelling(
            bool labelPosition, 
            int decimals,
            double maximumLabelOffset,
            bool rotateLabels,
            bool boxLabels,
            double minimumLabelIntensity)
        {
            // flag determines if position, or intensity is displayed
            _labelPosition = labelPosition;

            // Clamps decimals to the range 0 to PeakLabelMaximumDecimalPlaces, so a negative or
            // very large value cannot reach the number format.
            DecimalPlaces = Math.Max(0, decimals);
            DecimalPlaces = Math.Min(DecimalPlaces, PeakLabelMaximumDecimalPlaces);
            // A negative offset is treated as zero, which in MakeApexLabelList means the labels
            // are centred.
            LabelOffset = Math.Max(0, maximumLabelOffset);
            RotateLabels = rotateLabels;
            _labelBoxed = boxLabels;
            MinimumLabelIntensity = minimumLabelIntensity;

        }

        private const int PeakLabelMaximumDecimalPlaces = 10;

        private int InitialLabelWidth(Graphics graphics, string format, ref double next)
        {
            // Seeds the digit threshold at 10, so the measured width of a single-digit value is
            // the starting width and wider positions are handled by the loop in MakeApexLabelList.
            next = 10;
            // Measures 2.0 in the label format as a representative one-digit number, so the width
            // includes any decimal places the format adds.
            return (int)graphics.MeasureString(2.0.ToString(format, CultureInfo.CurrentCulture), DrawFont).Width;
        }

        /// <summary>
        /// Make a label list of all labels
        /// </summary>
        /// <param name="graphics">Graphic canvas.</param>
        /// <param name="labelList">Empty text label.</param>
        /// <param name="labelTable">Label template table.</param>
        /// <param name="endLabelIndex">Label template exclusive index end.</param>
        /// <param name="labelFormat">Number formatting for peak labels.</param>
        /// <param name="singleCharSize">SIze of one text character.</param>
        /// <param name="noFormulae">No labels for formulae.</param>
        /// <param name="replaceCustomLabels">Replace custom labels.</param>
        /// <param name="compact">Reduce number of peaks labelled.</param>
        protected override void MakeApexLabelList(Graphics graphics,
            TextLabel labelList, ApexLabelCandidate[] labelTable, int endLabelIndex,
            string labelFormat, Size singleCharSize, bool noFormulae, bool replaceCustomLabels, bool compact)
        {
            // Without a collision map there is nothing to place labels against, so no labels are
            // made.
            if (Collision == null)
                return;

            double next = 0.0;
            bool aboveGraph = false;
            int labelWidth = 0;

            if (_labelPosition)
            {
                labelWidth = InitialLabelWidth(graphics, labelFormat, ref next);
            }

            int limit = endLabelIndex;

            // Compaction may replace labelTable, which is why it is passed by reference and
            // rechecked for null after this call.
            LabelCompactor.CompactLabels(ref labelTable, endLabelIndex, compact, 20, 50);

            if (labelTable != null)
            {
                // Clamps the loop to the array actually returned, since compaction may leave fewer
                // entries than endLabelIndex.
                if (limit > labelTable.Length)
                    limit = labelTable.Length;

                for (int i = 0; i < limit; i++)
                {
                    // ClientData carries the data-space position and intensity, as opposed to the
                    // screen X/Y stored on the label.
                    PointF p1 = new PointF((float)labelTable[i].Position, (float)labelTable[i].Priority);
                    ApexLabelCandidate currentLabel = labelTable[i];

                    if (_labelPosition)
                    {
                        // Widens the label by one character each time the position reaches the
                        // next power of ten. With next starting at 10, a position of 250 passes 10
                        // and 100, so two characters are added and next becomes 1000. Because
                        // labelTable is walked in order and next only grows, the width carried
                        // between iterations assumes positions do not shrink by a digit later on.
                        while (currentLabel.Position >= next)
                        {
                            labelWidth += singleCharSize.Width;
                            next *= 10;
                        }
                    }

                    int width = Math.Max(labelWidth, 0);

                    // Halves the label width so the collision span can be placed either side of
                    // the peak X.
                    width = Math.Max(width, 0) >> 1;
                    int y = currentLabel.Y;

                    // With a label offset allowed, the left half is tried first and only if it
                    // collides is the right half registered. Without an offset the label must sit
                    // centred, so the full width is registered in one call. The results of these
                    // calls are not used to skip the label.
                    if (LabelOffset != 0.0)
                    {
                        if (Collision.Collides(currentLabel.X - width, currentLabel.X, y))
                        {
                            Collision.Collides(currentLabel.X, currentLabel.X + width, y);
                        }
                    }
                    else
                        Collision.Collides(currentLabel.X - width, currentLabel.X + width, y);


                    ReadOnlyCollection<TextLabelData> labelsFromCollaborator = null;
                    if (PeakLabelBuilderInterface != null)
                    {
                        labelsFromCollaborator = PeakLabelBuilderInterface.AddCustomLabels(
                            this.TraceId, currentLabel.Position, noFormulae);
                        // Each collaborator call overwrites aboveGraph, and the value is kept for
                        // later labels in the loop, so without a collaborator it stays false.
                        aboveGraph = PeakLabelBuilderInterface.LabelAboveGraph();

                    }



                    PeakLabel l = new PeakLabel()
                    {
                        Priority = currentLabel.Priority,
                        X = currentLabel.X,
                        Y = currentLabel.Y,
                        XAnchor = _labelXAnchor,
                        YAnchor = _labelYAnchor,
                        TextAlign = _textAlignment,
                        AboveGraph = aboveGraph,
                        Boxed = _labelBoxed,
                        Rotated = RotateLabels,
                        CanDraw = true,
                        ClientData = p1
                    };

                    ReadOnlyCollection<TextLabelData> textLabelData;
                    
                    // Custom labels from the collaborator take precedence. An empty collection
                    // falls back to the automatic position label, which itself is empty when
                    // position labelling is off.
                    if (labelsFromCollaborator != null && labelsFromCollaborator.Count > 0)
                    {
                        textLabelData = new ReadOnlyCollection<TextLabelData>(labelsFromCollaborator);
                    }
                    else
                    {
                        var labelCollection = new List<TextLabelData>();
                        CreateAutoLabel(currentLabel, labelFormat, labelCollection);
                        textLabelData = new ReadOnlyCollection<TextLabelData>(labelCollection);
                    }

                    l.FillLabel(textLabelData);

                    labelList.Insert(l, currentLabel.Priority);
                }
            }
        }

        private void CreateAutoLabel(ApexLabelCandidate currentLabel, string labelFormat, List<TextLabelData> textLabelData)
        {
            // Only the X position is ever written here, even though the flag comment in
            // SetLabelling mentions intensity.
            if (_labelPosition)
            {
                var label = new TextLabelData(currentLabel.Position.ToString(labelFormat, CultureInfo.CurrentCulture));
                textLabelData.Add(label);
            }
        }

        /// <summary>
        /// The trace's Y values are reported to cursors as intensity.
        /// </summary>
        public override CursorRegion.CursorInputType TraceYValueType()
        {
            return CursorRegion.CursorInputType.CursorIntensity;
        }

        public virtual void SetPeaks(IXYData peakData)
        {
            XYData = peakData;
            // Replacing the data makes any cached normalization out of date.
            InvalidateNormalization();
        }


        /// <summary>
        /// Get label support for connected line traces.
        /// </summary>
        /// <param name="bigO">Offset vector from off range to point in range.</param>
        /// <param name="labelPeaks">Whether to label peaks.</param>
        /// <param name="labelTable">Label candidates table.</param>
        /// <param name="textLabelMarkers">Text label for flag segment text.</param>
        /// <returns>Support object.</returns>
        protected override IConnectedPlotAutoLabelSupport GetLabelSupport(SizeF bigO, bool labelPeaks,
            ApexLabelCandidate[] labelTable,
            TextLabel textLabelMarkers)
        {
            return new XYTraceAutoLabelSupport(labelPeaks, labelTable, XYData);
        }

        public void DrawConnected(Graphics graphics, Color traceColor)
        {
            // The connected drawing only does label work when some label source is active.
            bool labelRequired = _labelPosition || PeakLabelBuilderInterface != null
                || this.LabelMarkers;
            DrawConnected(graphics, traceColor, labelRequired);
        }


        public void DrawLines(Graphics graphics, Color regularColor)
        {
            if (XYData == null) return;


            using (var flagger = new DefaultPeakFlagger(regularColor))
            {
                // Unlike DrawConnected, stick drawing also needs labels when detected annotations
                // are present.
                bool labelRequired = _labelPosition || PeakLabelBuilderInterface != null
                    || this.LabelMarkers || (DetectedAnnotationList != null && DetectedAnnotationList.Count > 0);


                DrawAsLines(flagger, graphics, labelRequired);
            }
        }

        #endregion

        /// <summary>
        /// No cursor input type is tied to the X values of this trace.
        /// </summary>
        public override CursorRegion.CursorInputType TraceXValueType()
        {
            return CursorRegion.CursorInputType.CursorNone;
        }


        #region Interface items for this class

        /// <summary>
        /// Sets the color of the main trace.
        /// </summary>
        public Color XYTraceColor
        {
            set
            {
                TraceColor = value;
            }
        }

        /// <summary>
        /// Sets the style of the main trace (PointToPoint or Stick).
        /// </summary>
        internal Style TraceStyle
        {
            set
            {
                _traceStyle = value;
            }
        }

        /// <summary>
        /// Interface endpoint to set the trace marker list.
        /// </summary>
        public GraphicMarkerList XYTraceMarker
        {
            set
            {
                TraceMarker = value;
            }
        }

        /// <summary>
        /// Called to draw this summary trace, may be both or either of the stick trace and
        /// point to point trace.
        /// </summary>
        /// <param name="graphics">Graphic on which to draw.</param>
        public override void Draw(Graphics graphics)
        {
            if (XYData == null) return;

            // A single point cannot be joined by a line, so it is drawn as a stick even in
            // PointToPoint style.
            if (_traceStyle == Style.PointToPoint && XYData.Length != 1)
                DrawConnected(graphics, TraceColor);
            else
                DrawLines(graphics, TraceColor);

        }
        #endregion

    }

    /// <summary>
    /// Computes position of peak flag labels.
    /// </summary>
    internal class XYTraceAutoLabelSupport : IConnectedPlotAutoLabelSupport
    {
        private readonly bool _labelPeaks;
        private readonly ApexLabelCandidate[] _labelTable;
        private readonly IXYData _data;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="labelPeaks">Whether to generate labels.</param>
        /// <param name="labelTable">Array of label candidates.</param>
        /// <param name="data">Data source.</param>
        public XYTraceAutoLabelSupport(bool labelPeaks, ApexLabelCandidate[] labelTable, IXYData data)
        {
            _labelPeaks = labelPeaks;
            _labelTable = labelTable;
            _data = data;
        }

        /// <summary>
        /// Create label for peak at screen co-ordinates.
        /// </summary>
        /// <param name="xLastPlotted">Horizontal screen position in integer.</param>
        /// <param name="yLastPlotted">Vertical screen position in integer.</param>
        /// <param name="yLastApex">Apex's vertical position in integer.</param>
        /// <param name="previous">Previous data item index.</param>
        /// <param name="label">Label table index.</param>
        /// <param name="tallest">Greatest extent of peak in screen co-ordinates.</param>
        /// <param name="dIntensity">Peak's intensity.</param>
        public void CreateAutomaticLabel(int xLastPlotted, int yLastPlotted, ref int yLastApex, int previous,
            ref int label, int tallest, double dIntensity)
        {
            if (_labelPeaks)
            {
                if (_labelTable != null)
                {
                    if (_data != null)
                    {
                        // Fills the candidate at index label and then advances it. The caller must
                        // size _labelTable to hold every apex reported, because there is no bounds
                        // check here.
                        _labelTable[label].Priority = dIntensity;
                        // Position is taken from the data X at index previous, the item before the
                        // current one, which is treated as the apex.
                        _labelTable[label].Position = _data.X(previous);
                        _labelTable[label].X = xLastPlotted;
                        // Y is placed one pixel above the apex so a bottom-anchored label clears
                        // the trace.
                        _labelTable[label].Y = yLastApex - 1;

                        ++label;
                    }
                }
            }
        }
    }

}
