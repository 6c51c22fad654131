using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;
using Math = System.Math;

namespace BrimerelFisher.CommonCore.MassSpecPlot {
    /// <summary>
    /// TextLabel holds a collection of lables and draws them onto a graphics object.
    /// </summary>
    public class TextLabel : DrawnRectangle {
        /// <summary>
        /// Defines how the lines of a label are aligned relative to its position.
        /// </summary>
        /// 
        /// <remarks>
        /// <para>
        /// <b>Required Namespaces</b>: System
        /// </para>
        /// </remarks>
        public enum TextAlign {
            /// <summary>The position relates to the left of the text.</summary>
            AlignLeft,
            /// <summary>The position relates to the center of the text.</summary>
            AlignCentre,
            /// <summary>The postion relates to the right of the text.</summary>
            AlignRight
        }

        /// <summary>
        /// Defines where on the x axis the label is anchored.
        /// </summary>
        /// 
        /// <remarks>
        /// <para>
        /// Defines where on the x axis the <i>first</i> character of the label
        /// will be drawn.
        /// </para>
        /// <para>
        /// If XAnchor=<tt><see cref="LeftX"/></tt> then X will contain the left hand
        /// positon of the first line of text.
        /// </para>
        /// <para>
        /// If XAnchor=<tt><see cref="CentreX"/></tt> then X will contain the horizontal centre of the lines.
        /// </para>
        /// <para>
        /// If XAnchor=<tt><see cref="RightX"/></tt> then X will contain the right hand positon of the first
        /// line of text.
        /// </para>
        /// </remarks>
        public enum XAnchor {
            /// <summary>The x anchor relates to the left of the text.</summary>
            LeftX,
            /// <summary>The x anchor relates to the center of the text.</summary>
            CentreX,
            /// <summary>The x anchor relates to the right of the text.</summary>
            RightX
        }

        /// <summary>
        /// Defines where on the y axis the label is anchored.
        /// </summary>
        /// 
        /// <remarks>
        /// <para>
        /// Defines where on the y axis the <i>first</i> character of the label
        /// will be drawn.
        /// </para>
        /// <para>
        /// If YAnchor=<tt><see cref="TopY"/></tt> then Y will contain the topmost
        /// position of the first line of text.
        /// </para>
        /// <para>
        /// If YAnchor=<tt><see cref="CentreY"/></tt> then Y will contain the vertical
        /// centre of the lines<br/>
        /// </para>
        /// <para>
        /// If YAnchor=<tt><see cref="BottomY"/></tt> then Y will contain the lowermost
        /// position of the first line of text.
        /// </para>
        /// </remarks>
        public enum YAnchor {
            /// <summary>The y anchor relates to the top of the text.</summary>
            TopY,
            /// <summary>The y anchor relates to the center of the text.</summary>
            CentreY,
            /// <summary>The y anchor relates to the bottom of the text.</summary>
            BottomY
        }

        // The amount by which a label is shift left or right to avoid
        // collisions when searching for a better position for the label.
        private const int LabelShiftStep = 3;
        // The number of pixels by which a label is shifted upwards to
        // attempt to more to a position where the label does not collide.
        private const int LabelShiftStepUp = 5;
        private readonly double _formulaExtraHeight = 0.25;
        private readonly double _smallTextReduceHeight = 0.25;
        private readonly float _smallFontReduction = 0.75f;

        private PeakLabel _labels;
        private int _maxShift;
        private Collision _collision;

        /// <summary>
        /// Sets whether or not the text labels are rotated 90 degrees
        /// anticlockwise.
        /// </summary>
        public bool Rotate { get; set; }

        /// <summary>
        /// Specifies the maximum amount by which a tag can be shifted in order to
        /// find an empty space for the label.  Excessive shifting can lose the tag
        /// association but too little shift can cause the label to tag association to be unclear.
        /// </summary>
        public int MaxShift {
            get { return _maxShift; }
            // Negative values are clamped to zero. Zero also selects the smaller upward shift step
            // in InitializeAdjustments.
            set { _maxShift = Math.Max(0, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether or not the text label has a line between the label and the
        /// intensity peak.
        /// </summary>
        public bool JoiningLine { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether the marker line is smooth or straight.
        /// </summary>
        public bool SmoothJoiningLine { get; set; }
        /// <summary>
        /// Gets or sets the color of the markers between the label and the intensity peak.
        /// </summary>
        public Color LineColor { get; set; }
        /// <summary>
        /// Gets or sets the pen width of the markers between the label and the intensity peak.
        /// </summary>
        public int LineThickness { get; set; }
        /// <summary>
        /// Gets or sets the color of the text in the text label area.
        /// </summary>
        public Color TextColor { get; set; }

        /// <summary>
        /// Sets a reference to the collision class.
        /// </summary>
        internal Collision Collision {
            set { _collision = value; }
        }

        internal ClashBox ClashBox { get; set; }

        /// <summary>
        /// Gets and Sets the percentage of the width of the widest character in both
        /// the x and y axes which is left either side of the label contents within
        /// the a clash detection box and within the highlighting rectangle.
        /// </summary>
        /// 
        /// <value>
        /// Represents the margin of error when testing collision which accounts for inaccuracies
        /// within the text box size calculator from the <see cref="System.Drawing.Graphics">graphics</see>
        /// object.  The number can range from zero to one.  As this is a percentage value,
        /// 0.1 indicates that the margin of error in two directions will be 10%, that is
        /// 10% of the character width and 10% of the character height will be used to adjust
        /// the size of text bounding box.
        /// </value>
        /// 
        /// <remarks>
        /// <para>
        /// Therotical collision range will be from 0.0 to 1.0.  However, a negative
        /// values <i>over</i> zero causes the testing and display rectangles to overlap
        /// resulting in a slight overlap at the sides.  The overlap is so the label can
        /// be a few pixels overlapping into a peak yet still sit within the defined trace.
        /// </para>
        /// </remarks>
        public double Margin { get; set; }

        /// <summary>
        /// Gets or sets a boolean indicating whether or not the label collides
        /// with the current the intensity plot.  Labels for data peaks tend to
        /// set this flag to TRUE.  Labels for drawn text tend to set this flag
        /// to FALSE.
        /// </summary>
        public bool TestCollision { get; set; }

        /// <summary>
        /// Gets or sets a boolean indicating whether or not the label collides
        /// with the <i>same</i> identical text labels.   Labels for data peaks
        /// are a different trace to the ClashBox check.  Labels for data peaks
        /// tend to set this flag to FALSE. Labels for drawn text tend to set
        /// this flag to TRUE.
        /// </summary>
        public bool TestClashBox { get; set; }

        /// <summary>
        /// Gets or sets a boolean indicating that the maximum number of character lines
        /// are moved inside the <see cref="TextLabel"/> draw area if they would otherwise
        /// not be visible due to being outside the <see cref="TextLabel"/> area.
        /// </summary>
        public bool ForceInGraph { get; set; }

        /// <summary>
        /// Gets or sets the identifier of the trace to which this text belongs.
        /// </summary>
        public int Trace { get; set; }

        /// <summary>
        /// Gets or sets a boolean indicating whether or not the text label is boxed in with
        /// a rectangle.
        /// </summary>
        public bool Boxed { get; set; }

        /// <summary>
        /// Gets or sets a boolean indicating whether or not the doodle describing the text label
        /// is allowed to be set to a y position that is below the Y position of the peak.
        /// </summary>
        public bool AllowLabelsBelowPeakApex { get; set; }

        /// <summary>
        /// Gets or sets a boolean which is used to determine whether the vertical calculation of
        /// a rotated label should add sufficient extra height if when removing it's rotation
        /// by 90 degrees, in order to not overly cramp the label contents in the prior width.
        /// </summary>
        public bool AutoSpaceForRotatedLabels { get; set; }

        /// <summary>
        /// Gets or sets the setting for the amount of space in pixels to reserve in number
        /// when AutoSpaceForRotatedLabels is set true.
        /// </summary>
        public double RotatedLabelSpace { get; set; }

        /// <summary>
        /// Sets whether labels are tested against the trace and against other labels.
        /// </summary>
        /// <param name="protectTrace">Value for <see cref="TestCollision"/>.</param>
        /// <param name="protectLabel">Value for <see cref="TestClashBox"/>.</param>
        public void SetProtection(bool protectTrace, bool protectLabel) {
            TestCollision = protectTrace;
            TestClashBox = protectLabel;
        }

        /// <summary>
        /// Indicates if the rectangle object is considered empty.
        /// </summary>
        /// <returns>True indicates the object is considered empty.</returns>
        /// 
        /// <remarks>
        /// <para>
        /// A TextLabel may be considered empty if it has no lines.
        /// </para>
        /// </remarks>
        public bool IsEmpty() {
            // Empty means no labels at all. A label with zero lines still counts as present.
            return _labels == null;
        }

        /// <summary>
        /// Constructor for <see cref="TextLabel"/>.
        /// </summary>
        public TextLabel() {
            AutoSpaceForRotatedLabels = true;
            // This is a plain 8 pixels; the leading zero has no effect.
            RotatedLabelSpace = 08d;
            Margin = 0.4;
            TextColor = Color.Black;
            LineColor = Color.DarkOliveGreen;
            // Only the default constructor enables shifting. The copy constructor takes
            // PermitShift from its source, or leaves it false when the source is null.
            PermitShift = true;
        }

        /// <summary>
        /// Creates a copy of another <see cref="TextLabel"/>.
        /// </summary>
        /// <param name="textLabel">The text label to copy.</param>
        public TextLabel(TextLabel textLabel) {
            AutoSpaceForRotatedLabels = true;
            RotatedLabelSpace = 08d;
            Margin = 0.4;
            TextColor = Color.Black;
            LineColor = Color.DarkOliveGreen;

            // A null source still gets the defaults set above, but PermitShift and Rotate stay
            // false.
            if (textLabel == null) {
                return;
            }

            // Labels are copied one by one and linked in the source order. Lines whose SmallText
            // flag is set already carry angle brackets from the source, so they are not wrapped
            // again.
            PeakLabel tail = null;
            for (var label = textLabel._labels; label != null; label = label.Next) {
                var newLabel = new PeakLabel(label);
                newLabel.Next = null;
                if (tail == null) {
                    _labels = newLabel;
                } else {
                    tail.Next = newLabel;
                }
                tail = newLabel;
            }

            Rotate = textLabel.Rotate;
            Boxed = textLabel.Boxed;
            _maxShift = textLabel._maxShift;
            JoiningLine = textLabel.JoiningLine;
            SmoothJoiningLine = textLabel.SmoothJoiningLine;
            TestCollision = textLabel.TestCollision;
            TestClashBox = textLabel.TestClashBox;
            LineColor = textLabel.LineColor;
            TextColor = textLabel.TextColor;
            LineThickness = textLabel.LineThickness;
            Margin = textLabel.Margin;
            ForceInGraph = textLabel.ForceInGraph;
            Trace = textLabel.Trace;
            AllowLabelsBelowPeakApex = textLabel.AllowLabelsBelowPeakApex;
            AutoSpaceForRotatedLabels = textLabel.AutoSpaceForRotatedLabels;
            RotatedLabelSpace = textLabel.RotatedLabelSpace;
            _formulaExtraHeight = textLabel._formulaExtraHeight;
            _smallTextReduceHeight = textLabel._smallTextReduceHeight;
            _smallFontReduction = textLabel._smallFontReduction;
            ElbowMarkersPermitted = textLabel.ElbowMarkersPermitted;
            PermitShift = textLabel.PermitShift;
        }

        /// <summary>
        /// Clears all the text labels in the text label area.
        /// </summary>
        /// 
        /// <returns>
        /// Nothing.
        /// </returns>
        /// 
        /// <remarks>
        /// <para>
        /// Clears all the text labels in the text label area.  The memory for the label lines
        /// is <b>not</b> deleted.
        /// </para>
        /// </remarks>
        public void Clear() {
            // Only the head reference is dropped. PeakLabel objects held elsewhere keep their Next
            // links.
            _labels = null;
        }

        /// <summary>
        /// Inserts a label into the label list by comparing the priority
        /// member.
        /// </summary>
        /// 
        /// <param name="label"> The label to be inserted. (see <see cref="PeakLabel"/>)</param>
        /// <param name="priority">The priority of the label.</param>
        public void Insert(PeakLabel label, double priority) {
            if (label == null) {
                throw new ArgumentNullException("label");
            }

            PeakLabel iterator = _labels;
            PeakLabel previous = null;

            for (; iterator != null; iterator = iterator.Next) {
                // The list is kept in descending priority order. A new label goes before the first
                // entry whose priority is lower or equal, so among equal priorities the newest
                // label comes first.
                if (iterator.Priority <= priority) {
                    break;
                }
                previous = iterator;
            }

            // When previous is null the label becomes the new head, which covers both an empty
            // list and a priority higher than every existing label.
            if (previous != null) {
                // insert link after the previous link
                previous.Next = label;
                label.Next = iterator;
            } else {
                // Insert_link before the first link
                label.Next = _labels;
                _labels = label;
            }
        }

        /// <summary>
        /// Creates a new label and adds it to the set of labels being
        /// arranged for the <see cref="TextLabel"/>.
        /// </summary>
        /// 
        /// <param name="lineList">
        /// An array of strings to be displayed onto the text label area.
        /// </param>
        /// <param name="lineCount">
        /// The number of lines in the array.
        /// </param>
        /// <param name="x">
        /// The x position in whole character positions which will be the centre position
        /// of the text label.
        /// </param>
        /// <param name="y">
        /// The y position in character position rows in which  the text label will be have
        /// it's underside margin boundary set. (meaning all labels will have a similar
        /// consistent y baseline)
        /// </param>
        /// <param name="priority">
        /// The priority of the label.
        /// </param>
        /// 
        /// <remarks>
        /// <para>
        /// This method is a convenience method for adding a label the label set to
        /// be arranged.
        /// </para>
        /// </remarks>
        public void Add(char[][] lineList, int lineCount, int x, int y, double priority) {
            if (lineList == null || lineList.Length == 0) {
                return;
            }

            // create array of strings
            var lines = new string[lineCount];
            // The copy count is capped at the shorter of the jagged array and lineCount. Any
            // remaining slots in lines stay null until AddNewLabel replaces them with empty
            // strings.
            var smallestCommonDimension = Math.Min(lineList.Length, lineCount);
            var sb = new StringBuilder();

            for (var counter = 0; counter < smallestCommonDimension; counter++) {
                sb.Clear();
                for (var innerC = 0; innerC < lineList[counter].Length; innerC++) {
                    // A zero char acts as a C-style terminator, so anything after it in a row is
                    // ignored.
                    if (lineList[counter][innerC] == 0) {
                        break;
                    }
                    sb.Append(lineList[counter][innerC]);
                }

                lines[counter] = sb.ToString();
            }

            var newLabel = new PeakLabel() {
                LineList = lines,
                Lines = lineCount,
                X = x,
                Y = y,
                Priority = priority,
                XAnchor = XAnchor.CentreX,
                YAnchor = YAnchor.BottomY,
                TextAlign = TextAlign.AlignCentre
            };

            // insert into list
            AddNewLabel(newLabel);
        }

        /// <summary>
        /// Adds a New Label definition Object to the internal list for rendering onto
        /// the graph during Draw.
        /// </summary>
        /// 
        /// <param name="label">
        /// PeakLabel describing the text contents of the label and how
        /// it is to be arranged in the draw area.
        /// </param>
        public void AddNewLabel(PeakLabel label) {
            if (label == null) {
                throw new ArgumentNullException("label");
            }

            // EnsureCapacity runs first so the LineList, SmallText and Formula indexing below can
            // rely on arrays sized for Lines.
            label.EnsureCapacity();

            var counter = Math.Min(label.LineList.Length, label.Lines);
            for (var innerC = 0; innerC < counter; innerC++) {
                if (label.LineList[innerC] == null) {
                    label.LineList[innerC] = string.Empty;
                }
                // Small-text lines are wrapped in angle brackets here, once per add. Adding the
                // same PeakLabel again would wrap it a second time.
                if (label.SmallText?[innerC] ?? false) {
                    label.LineList[innerC] = "<" + label.LineList[innerC] + ">";
                }
            }

            // The label is linked in directly, not copied. Its Next field is overwritten, so one
            // PeakLabel must not belong to two lists.
            Insert(label, label.Priority);
        }

        /// <summary>
        /// Intended for drag and drop and completely clearing labels from a region
        /// of the display.
        /// </summary>
        /// <param name="anchorXStart">First X position in a window around where the label was placed.</param>
        /// <param name="anchorXEnd">Last X position in a window around where the label was placed.</param>
        /// <param name="traceId">The identifier of trace that the peak label(s) belong to.</param>
        /// <remarks>
        /// The start and end positions are used to deduce the X anchor of each label.
        /// This is to say that if a label is inside the start and end region the label should
        /// be deleted.
        /// </remarks>
        public void DeleteLabelsInXRange(double anchorXStart, double anchorXEnd, int traceId) {
            PeakLabel label = _labels;
            PeakLabel prev = null;
            PeakLabel next;

            while (label != null) {
                next = label.Next;

                // A traceId of -1 matches labels on every trace.
                if (traceId == -1 || label.Trace == traceId) {
                    // trace has not been specified or the label was created for the same trace it matched
                    if (label.Position >= anchorXStart && label.Position <= anchorXEnd) {
                        // The position of the label is within the window
                        if (prev != null) {
                            prev.Next = next;     // set my prev Link to point to my next Link
                        } else {
                            _labels = next;       // we are the first link so assign new first
                        }
                    } else {
                        // prev only advances past labels that are kept. A removed label is never
                        // used as prev, so consecutive removals still unlink correctly.
                        prev = label;
                    }
                } else {
                    prev = label;
                }

                label = next;
            }
        }
        /// <summary>
        /// Looks for a label that is tagging the associated data peak point (clientData).  A clientData use is intended
        /// to be in the form of a PointF which was the coordinate of the point when translated onto the Graphics surface.
        /// </summary>
        /// <param name="clientData">The data object(structure) which is generally a System.Drawing.PointF (but may be any object/struct).</param>
        /// <returns>true if the label is associated and actively being drawn, false otherwise.</returns>
        public bool Flagged(object clientData) {
            var label = _labels;
            bool flagged = false;

            // A PointF arrives boxed, so reference equality would never match a fresh box. Point
            // data is therefore unboxed and compared by value, and the first matching label
            // decides the result.
            if (clientData is PointF same) {
                // Point data is compared by value.
                while (label != null) {
                    var labelData = label.ClientData;
                    // The cast assumes every non-null ClientData in the list is a PointF when
                    // searching by point. Any other type here throws InvalidCastException.
                    if (labelData != null && (PointF)labelData == same) {
                        // We have found the label that matches what is being searched for.
                        flagged = label.CanDraw;
                        break;
                    }
                    label = label.Next;
                }

                return flagged;
            }

            while (label != null) {
                // Other client data is matched by reference, and only the first match is reported.
                if (label.ClientData == clientData) {
                    // We have found the label that matches what is being searched for.
                    flagged = label.CanDraw;
                    break;
                }
                label = label.Next;
            }
            return flagged;
        }
        /// <summary>
        /// Removes the labels that are tagging the associated data peak point (clientData).  A clientData use is intended
        /// to be in the form of a PointF which was the coordinate of the point when translated onto the Graphics surface.
        /// </summary>
        /// <param name="clientData">The data object(structure) which is generally a System.Drawing.PointF (but may be any object/struct).</param>
        /// <returns>true if at least one label was removed, false otherwise.</returns>
        public bool Remove(object clientData) {
            PeakLabel label = _labels;
            PeakLabel prev = null;
            bool removed = false;

            // Every label with a matching point is removed, not only the first.
            if (clientData is PointF same) {
                // Point data is compared by value.
                while (label != null) {
                    PeakLabel next = label.Next;
                    var labelData = label.ClientData;
                    if (labelData != null) {
                        if ((PointF)labelData == same) {
                            // We have found the label that matches what is being searched for, so
                            // it can be removed.
                            removed = true;
                            if (prev != null) {
                                // Remove link from (linked) List by updating prev Links Next to point to what is currently our Next Link.
                                prev.Next = next;
                            } else {
                                // There is no previous Link to update, we are the first link object. so update
                                // the first Link to what is currently our Next link.
                                _labels = next;
                            }
                        } else {
                            // This is not the label we are searching for, so we just record
                            // what the previous link is.
                            prev = label;
                        }
                    } else {
                        prev = label;
                    }
                    label = next;
                }
                return removed;

            }

            while (label != null) {
                PeakLabel next = label.Next;
                if (label.ClientData == clientData) {
                    // We have found the label that matches what is being searched for, so
                    // it can be removed.
                    removed = true;
                    if (prev != null) {
                        // Remove link from (linked) List by updating prev Links Next to point to what is currently our Next Link.
                        prev.Next = next;
                    } else {
                        // There is no previous Link to update, we are the first link object. so update
                        // the first Link to what is currently our Next link.
                        _labels = next;
                    }
                } else {
                    // This is not the label we are searching for, so we just record
                    // what the previous link is.
                    prev = label;
                }
                label = next;
            }
            return removed;
        }

        /// <summary>
        /// Works like <see cref="DeleteLabelsInXRange"/>, only that the deletion is by trace Ids
        /// and there is no X position checks are made.
        /// </summary>
        /// <param name="traceId">The identifier of trace that the peak label(s) belong to.</param>
        public void DeleteLabelsInTrace(int traceId) {
            PeakLabel label = _labels;
            PeakLabel prev = null;
            PeakLabel next;

            while (label != null) {
                next = label.Next;

                // With -1 every label is unlinked, which empties the list.
                if (traceId == -1 || label.Trace == traceId) {
                    // trace has not been specified
                    // or the label was created for the same trace it matched
                    if (prev != null) {
                        prev.Next = next;     // set my prev Link to point to my next Link
                    } else {
                        _labels = next;       // we are the first link so assign new first
                    }
                } else {
                    prev = label;
                }

                label = next;
            }
        }

        /// <summary>
        /// Determines the maximum number of label lines that appear above the
        /// <see cref="TextLabel"/> area.
        /// </summary>
        /// 
        /// <returns>
        /// The maximum number of lines that will appear above the <see cref="TextLabel"/>
        /// area.
        /// </returns>
        /// 
        /// <remarks>
        /// MaxLinesAbove() can be used to allocate adequate space for the <see cref="TextLabel"/>.
        /// This can then be used when the TextRange of <see cref="TextLabel"/> is set.
        /// </remarks>
        public int MaxLinesAbove() {
            int maxNo = 0;

            for (PeakLabel label = _labels; label != null; label = label.Next) {
                if (label.AboveGraph && label.Lines > maxNo) {
                    maxNo = label.Lines;
                }
            }
            return maxNo;
        }

        /// <summary>
        /// Determines the length of the longest text label string that appears
        /// in the <see cref="TextLabel"/> collection.
        /// </summary>
        /// 
        /// <returns>
        /// The number of characters in the longest label line.
        /// </returns>
        /// 
        /// <remarks>
        /// MaxLineLength() can be used to allocate adequate space for the <see cref="TextLabel"/>.
        /// This can then be used when the TextRange of <see cref="TextLabel"/> is set.
        /// </remarks>
        public int MaxLineLength() {
            int maxLength = 0;

            for (PeakLabel label = _labels; label != null; label = label.Next) {
                for (var counter = 0; counter < label.Lines; counter++) {
                    // This indexes up to Lines, which assumes LineList holds at least Lines
                    // entries. AddNewLabel's EnsureCapacity is relied on for that.
                    if (label.LineList[counter].Length > maxLength) {
                        maxLength = label.LineList[counter].Length;
                    }
                }
            }

            return maxLength;
        }

        /// <summary>
        /// Iterates over the peak label collection and sets for each peak in the collection the
        /// X, Y, XEnd and YEnd values relative to mass,intensity data range of a trace.
        /// </summary>
        /// <param name="intensityToPixel">Ratio to convert intensity data of a trace to Graphics pixel space.</param>
        /// <param name="startIntensity">Starting intensity value of the trace (usually zero).</param>
        /// <param name="bottom">Pixel position which corresponds to the starting intensity.</param>
        /// <param name="positionToPixel">Ratio to convert position data of a trace to Graphics pixel space.</param>
        /// <param name="startRange">Starting position value of the trace range.</param>
        /// <param name="xLeft">Pixel position which corresponds to the starting position.</param>
        /// <param name="amplify">Optional amplification applied to the intensities.</param>
        public void Convert(double intensityToPixel, double startIntensity, int bottom,
                            double positionToPixel, double startRange, int xLeft, Amplify amplify) {
            for (PeakLabel label = _labels; label != null; label = label.Next) {
                double intensity = label.Intensity;
                double position = label.Position;

                // Amplification rescales the intensity by a factor that depends on position before
                // it is mapped to pixels, so amplified regions move their labels up with the
                // trace.
                if (amplify != null && amplify.Filled()) {
                    amplify.BeginPlot();
                    intensity = intensity * amplify.Factor(position);
                }

                label.X = (int)((position - startRange) * positionToPixel) + xLeft;
                // intensityToPixel is expected to be negative when the y axis points down, because
                // bottom is the pixel row for startIntensity. For example a ratio of -0.01 with an
                // intensity of 5000 and bottom=400 gives Y=350.
                label.Y = (int)((intensity - startIntensity) * intensityToPixel) + bottom;

                // End coordinates are only recalculated for labels with a pointer line. Otherwise
                // XEnd and YEnd keep their previous values.
                if (label.HasPointerLine) {
                    intensity = label.EndIntensity;
                    position = label.EndPosition;

                    if (amplify != null && amplify.Filled()) {
                        amplify.BeginPlot();
                        intensity = intensity * amplify.Factor(position);
                    }

                    label.XEnd = (int)((position - startRange) * positionToPixel) + xLeft;
                    label.YEnd = (int)((intensity - startIntensity) * intensityToPixel) + bottom;
                }
            }
        }

        /// <summary>
        /// Rename all traces called <see cref="trace1"/> to <see cref="trace2"/>.
        /// </summary>
        /// <param name="trace1">The old name.</param>
        /// <param name="trace2">The new name.</param>
        /// <returns>True if traces have been renamed.</returns>
        /// 
        /// <remarks>
        /// Renames the traces of all the labels in the <see cref="TextLabel"/> area.
        /// Any trace labels named as <see cref="trace1"/> will be renamed to
        /// <see cref="trace2"/>.
        /// </remarks>
        public bool Rename(int trace1, int trace2) {
            var labelId = _labels;
            bool found = false;

            while (labelId != null) {
                if (labelId.Trace == trace1) {
                    labelId.Trace = trace2;
                    found = true;
                }
                labelId = labelId.Next;
            }
            return found;
        }

        /// <summary>
        /// Associates all labels in <see cref="TextLabel"/> with
        /// <see cref="trace1"/> with <see cref="trace2"/> and vice versa.
        /// </summary>
        /// <param name="trace1">First trace id.</param>
        /// <param name="trace2">Second trace id.</param>
        public void SwapLabels(int trace1, int trace2) {
            // -1 serves as a temporary id. Any labels already on trace -1 would end up on trace2.
            Rename(trace1, -1);
            Rename(trace2, trace1);
            Rename(-1, trace2);
        }

        /// <summary>
        /// Performs the drawing of the text content.
        /// </summary>
        /// <param name="graphics"> Reftrnce to the graphics device context.</param>
        public override void Draw(Graphics graphics) {
            InternalDraw(graphics, testOnly: false, flaggedOnly: false);
        }

        /// <summary>
        /// Only evaluates the Text and determines if there clashes and collisions in the labels list that
        /// exist and would prevent drawing, but does not perform any drawing.  The intent is to find out if
        /// there is enough space to fit all the labels or any labels ready to display are clashing.
        /// </summary>
        /// <param name="graphics">Graphics object to check against.</param>
        public void TestDraw(Graphics graphics) {
            InternalDraw(graphics, testOnly: true, flaggedOnly: false);
        }

        /// <summary>
        /// Only labels that have been flagged as being interesting are drawn while the
        /// collision regions or flag settings are ignored.
        /// </summary>
        /// <param name="graphics">The graphics object we are drawing to.</param>
        public void DrawFlagged(Graphics graphics) {
            InternalDraw(graphics, false, true);
        }

        /// <summary>
        /// Performs the drawing of the text content or if it is TestOnly  evaluates the Text and determines if there
        /// clashes and collisions in the labels list that exist and would prevent drawing.  The intent is usually to
        /// find out if there is enough space to fit all the labels or any labels ready to display are clashing.
        /// This method should be treated as a back-end for "Draw" and "TestDraw".
        /// </summary>
        /// <param name="graphics"> Reference to the graphics device context.</param>
        /// <param name="testOnly">True indicates no drawing will take place but tests and space allocations will still be made.</param>
        /// <param name="flaggedOnly">True indicates only flagged labels are drawn.</param>
        private void InternalDraw(Graphics graphics, bool testOnly, bool flaggedOnly) {
            // Without a font or a collision map nothing is placed or drawn, not even a test pass.
            if (DrawFont == null || _collision == null) {
                return;
            }

            Collision labelCollision = _collision;
            // One measured test character is the unit for margins, shift steps and gaps, so layout
            // scales with the font size.
            SizeF sizeOfSingleChar = graphics.MeasureString(Resource1.TestCharacter, DrawFont);
            using (var smallFont = new Font(DrawFont.FontFamily, DrawFont.Size * _smallFontReduction, DrawFont.Style)) {
                using (var format = new StringFormat()) {
                    var delimiterCharacterString = Resource1.DelimiterCharacter;

                    using (var linePen = new Pen(LineColor, (float)GetPenWidth(graphics, LineThickness))) {
                        using (Brush textBrush = new SolidBrush(TextColor)) {
                            // A temporary clash box is used when none has been assigned.
                            bool temporaryClashBox = false;
                            // A temporary clash box is removed again after rendering, so labels
                            // placed in one pass do not block labels in the next. An assigned
                            // ClashBox keeps its contents across calls.
                            if (ClashBox == null) {
                                ClashBox = new ClashBox();
                                temporaryClashBox = true;
                            }

                            InitializeMargins(out int marginPixels, out int marginAdjustment, Margin, sizeOfSingleChar.Width);

                            InitializeAdjustments(sizeOfSingleChar, _maxShift, out int xLabelShiftStep, out int yLabelShiftStep, out int shiftUpValue, out int peakMarkerGap, out int peakCenterAdjust);

                            int xStartPoint = 0;
                            int xEndPoint = 0;
                            // The x range stays 0..0 unless collision testing against the trace is
                            // on.
                            if (TestCollision && _collision != null) {
                                GenericRange<int> coordinates = _collision.Coordinates;
                                xStartPoint = coordinates.Low;
                                xEndPoint = coordinates.High;
                            }

                            var myRl = new RenderLabel(graphics, delimiterCharacterString, smallFont, format, textBrush, linePen, labelCollision, DrawFont, ClashBox) {
                                TraceNumber = Trace,
                                MaxShift = _maxShift,
                                JoiningLine = JoiningLine,
                                RectangleRegion = RectangleRegion,
                                Rotate = Rotate,
                                Boxed = Boxed,
                                FormulaExtraHeight = _formulaExtraHeight,
                                SmallTextReduceHeight = _smallTextReduceHeight,
                                ForceInGraph = ForceInGraph,
                                AllowLabelsBelowPeakApex = AllowLabelsBelowPeakApex,
                                TestCollision = TestCollision,
                                TestClashBox = TestClashBox,
                                SmoothJoiningLine = SmoothJoiningLine,
                                ElbowMarkersPermitted = ElbowMarkersPermitted,
                                LabelShiftStep = LabelShiftStep,
                                MarginPixels = marginPixels,
                                MarginAdjustment = marginAdjustment,
                                SingleChar = sizeOfSingleChar,
                                LeftRightLabelShiftStep = xLabelShiftStep,
                                UpDownLabelShiftStep = yLabelShiftStep,
                                DrawFlaggedOnly = flaggedOnly,
                                XStartPoint = xStartPoint,
                                XEndPoint = xEndPoint,
                                ShiftUpStep = shiftUpValue,
                                PeakMarkerGap = peakMarkerGap,
                                TestOnly = testOnly,
                                PeakCentreAdjust = peakCenterAdjust
                            };

                            RenderLabels(myRl);

                            if (temporaryClashBox) {
                                ClashBox = null;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loops over each peak label value and look at it in turn to do tasks like
        /// drawing or outlining the area of a text label (if it is part of the same SnapShot label list).
        /// </summary>
        /// <param name="myRl">The renderer used to place and draw the labels.</param>
        private void RenderLabels(RenderLabel myRl) {
            // The reject list is built before any label is drawn, so each label is checked against
            // the same collision state. Labels are then handled in list order, so higher
            // priorities claim space first.
            myRl.CreateRejectList(_collision);

            PeakLabel label = _labels;
            while (label != null) {
                myRl.DrawLabel(label);
                label = label.Next;
            }
        }

        /// <summary>
        /// Indicates the appearance of Elbow Markers is permissible .
        /// </summary>
        public bool ElbowMarkersPermitted { get; set; }
        /// <summary>
        /// Gets or sets the permission to move labels to make them fit.
        /// </summary>
        public bool PermitShift { get; set; }
        private static void InitializeMargins(out int marginPixels, out int marginAdjustment, double margin, float singleCharWidth) {
            // The margin is a fraction of a character width, truncated. A 10 pixel character with
            // Margin 0.4 gives 4 pixels, and the adjustment is half of that, 2.
            marginPixels = (int)(singleCharWidth * margin);
            marginAdjustment = (int)(marginPixels / 2.0);
        }

        private static void InitializeAdjustments(SizeF sizeOfSingleChar, int maxShift, out int xLabelShiftStep, out int yLabelShiftStep, out int shiftUpValue, out int peakMarkerGap, out int peakCenterAdjust) {
            // The gap is at least one pixel even for tiny fonts. A 30 pixel high character gives a
            // gap of 2 and a centre adjustment of 10.
            peakMarkerGap = Math.Max(1, (int)(sizeOfSingleChar.Height / 15f));
            peakCenterAdjust = (int)(sizeOfSingleChar.Height / 3f);

            // Shift steps never drop below the fixed minimums of 3 pixels across and 5 pixels up.
            // Their size only grows with larger fonts, for example a 24 pixel wide character gives
            // an 8 pixel step.
            xLabelShiftStep = Math.Max(LabelShiftStep, (int)(sizeOfSingleChar.Width / 3f));
            yLabelShiftStep = Math.Max(LabelShiftStepUp, (int)(sizeOfSingleChar.Height / 2f));
            // A permitted shift uses a quarter of the character height per upward step; with no
            // shift it uses a fifth. A 20 pixel high character gives 5 or 4 pixels.
            if (maxShift != 0) {
                shiftUpValue = (int)(0.25 * sizeOfSingleChar.Height);
            } else {
                shiftUpValue = (int)(0.2 * sizeOfSingleChar.Height);
            }
        }

        /// <summary>
        /// Determines the size of the <see cref="TextLabel"/> bounding box with margins, but only if
        /// the label was not to be rotated.  If the bounding box is to be rotated, the width/height
        /// get swapped.
        /// </summary>
        /// <param name="graphics"> Handle to graphics device context. Not necessarily the one being drawn to.</param>
        /// 
        /// <returns>
        /// The size of the bounding box for this <see cref="TextLabel"/>.
        /// </returns>
        /// 
        /// <remarks>
        /// The point of this method is an accurate means to calculate the size of the
        /// bounding rectangle for the text based on a device independent means and can then
        /// be used to determine precise pointS to draw within.
        /// </remarks>
        public Size CalculateBoundingBox(Graphics graphics) {
            if (graphics == null) {
                return new Size();
            }
            if (DrawFont == null || _labels == null) {
                return new Size();
            }

            var splitAtString = Resource1.DelimiterCharacter;

            // This determines the bounding box of some individual text
            // as we can't set the RectangleRegion as this is only calculating the size of the
            // TextLabel bounding box.
            var sizeOfSingleChar = graphics.MeasureString(Resource1.TestCharacter, DrawFont);

            using (var smallFont = new Font(DrawFont.FontFamily, DrawFont.Size * _smallFontReduction, DrawFont.Style)) {
                InitializeMargins(out int marginPixels, out _, Margin, sizeOfSingleChar.Width);

                // Only the head label, which has the highest priority, is measured. Rotation
                // applies if either this object or that label asks for it.
                var rotateThisLabel = (Rotate || _labels.Rotated);
                return CalculateBoundingBox(graphics, marginPixels, _labels, splitAtString, rotateThisLabel, smallFont);
            }
        }

        /// <summary>
        /// Calculate the ideal marging that would be induced in a 'CalculateBoundingBox'
        /// </summary>
        /// <param name="graphics">Graphics object used for measuring.</param>
        /// <returns>The margin in pixels, or zero without a graphics object.</returns>
        public int MarginInPixels(Graphics graphics) {
            int marginPixels = 0;
            if (graphics != null) {
                var sizeOfSingleChar = graphics.MeasureString(Resource1.TestCharacter, DrawFont);
                InitializeMargins(out marginPixels, out _, Margin, sizeOfSingleChar.Width);
            }
            return marginPixels;
        }

        /// <summary>
        /// Determines the size of the <see cref="TextLabel"/> bounding box
        /// only if the first label was not to be rotated (by 90 degrees) as
        /// set by its first peak label definition.
        /// If the bounding box is to be rotated, the width/height
        /// get swapped.
        /// </summary>
        /// <param name="graphics">Handle to graphics device context.</param>
        /// <returns>The size of the bounding box without margins.</returns>
        /// <remarks>
        /// The point of this method is an accurate means to calculate the size of the
        /// bounding rectangle for the text based on a device independent means and can then
        /// be used to determine precise pointS to draw within.
        /// This method does not add a margin value.
        /// </remarks>
        public Size CalculateExactBoundingBox(Graphics graphics) {
            if (graphics == null) {
                return new Size();
            }
            if (DrawFont == null || _labels == null) {
                return new Size();
            }

            var splitAtString = Resource1.DelimiterCharacter;

            using (var smallFont = new Font(DrawFont.FontFamily, DrawFont.Size * _smallFontReduction, DrawFont.Style)) {
                var rotateThisLabel = (Rotate || _labels.Rotated);
                return CalculateBoundingBox(graphics, 0/*marginPixels*/, _labels, splitAtString, rotateThisLabel, smallFont);
            }
        }

        /// <summary>
        /// Performs the required calculation of the extents of a given <see cref="PeakLabel"/>
        /// object that may be considered the top most in a select <see cref="TextLabel"/> list.
        /// </summary>
        /// <param name="graphics">Graphics object being rendered to (can be a dummy one, we just need measuring capabilities).</param>
        /// <param name="marginPixels">Pixels assigned to be no-text area around a <see cref="TextLabel"/>.</param>
        /// <param name="label">(Top) most <see cref="PeakLabel"/> we will measure.</param>
        /// <param name="splitAtString">The intepretated control character in a string assigned to <see cref="PeakLabel.LineList"/>.</param>
        /// <param name="rotateThisLabel">If true, width/height are swapped in th measurements.</param>
        /// <param name="smallFont"><see cref="PeakLabel.SmallText"/> is measuered using this <see cref="Font"/>.</param>
        /// <returns>A <see cref="Size"/> object with the bounding of the <see cref="TextLabel"/> area.</returns>
        private Size CalculateBoundingBox(Graphics graphics, int marginPixels, PeakLabel label, string splitAtString, bool rotateThisLabel, Font smallFont) {
            var labelSize = new Size(-1, -1);
            bool hasFormula = false;
            bool hasSmallTextFlagged = false;

            // maximumLineWidth tracks the length of the widest character string in the '\n' terminated set.
            int maximumLineWidth = -1;

            if (DrawFont == null || label == null) {
                return labelSize;
            }

            SizeF theStringSize = new SizeF();
            int lineCounter;
            int formulaCounter = 0; // number of lines which contain a str containing formulas
            int smallTextCounter = 0;// number of lines containing smallText

            for (lineCounter = 0; lineCounter < label.Lines; lineCounter++) {
                // The Formula and SmallText flags are read per line up to Lines, so those arrays
                // must cover every line when present.
                if (label.Formula != null && label.Formula[lineCounter]) {
                    // using accurate method MeasureStringExact, as formulae need more acurate height of a text line
                    theStringSize = EnhancedStringDisplay.MeasureStringExact(graphics, label.LineList[lineCounter], DrawFont);
                    hasFormula = true;
                    formulaCounter++;

                    // We still need to perform the split parse
                    var stringDisplay = new EnhancedStringDisplay(label.LineList[lineCounter], splitAtString, graphics, 0, 0, 0, false, false, 0, false, false, true, smallFont, false) {
                        StringFont = DrawFont
                    };
                    // The height comes from the exact measurement, but the width is replaced by
                    // the split-aware length, so delimiter and markup characters do not widen the
                    // box.
                    theStringSize.Width = stringDisplay.GetStringLength(label.LineList[lineCounter]);
                } else if (label.SmallText != null && label.SmallText[lineCounter]) {
                    theStringSize = EnhancedStringDisplay.MeasureStringExact(graphics, label.LineList[lineCounter], DrawFont);
                    hasSmallTextFlagged = true;
                    smallTextCounter++;

                    var stringDisplay = new EnhancedStringDisplay(label.LineList[lineCounter], splitAtString, graphics, 0, 0, 0, false, false, 0, false, false, true, smallFont, false) {
                        StringFont = DrawFont
                    };
                    theStringSize.Width = stringDisplay.GetStringLength(label.LineList[lineCounter]);
                } else {
                    theStringSize = EnhancedStringDisplay.MeasureStringExact(graphics, label.LineList[lineCounter], DrawFont);
                }

                // Widths are truncated to int, so a fractional extra width of less than one pixel
                // can be lost.
                if (theStringSize.Width <= maximumLineWidth) {
                    continue;
                }
                maximumLineWidth = (int)theStringSize.Width;
            }

            // Zero lines or an all-empty label give (-1, -1), which callers should treat as having
            // no box.
            if (lineCounter != 0/* lineCounter contains label.Lines*/ && maximumLineWidth != 0/*and it must never be zero for us to determine a box!*/) {
                // The line height is taken from the last line measured and used for every line. A
                // formula or small-text last line therefore sets the height unit for the whole
                // label.
                var singleLine = (int)theStringSize.Height;
                labelSize.Width = maximumLineWidth + marginPixels;
                // The margin is added once, not per line. For three 12 pixel lines with a 4 pixel
                // margin the height is 40, plus the 1 added below.
                labelSize.Height = (singleLine * lineCounter) + marginPixels;

                if (hasFormula) {
                    // Each formula line adds a quarter of a line, and each small-text line takes a
                    // quarter away. With 12 pixel lines, one formula line adds 3 pixels.
                    labelSize.Height += formulaCounter * (int)(singleLine * _formulaExtraHeight);
                }
                if (hasSmallTextFlagged) {
                    labelSize.Height -= smallTextCounter * (int)(singleLine * _smallTextReduceHeight);
                }

                if (rotateThisLabel) {
                    // Dimensions are swapped if this text label is going to be rotated
                    int swapValue = labelSize.Width;
                    labelSize.Width = labelSize.Height;
                    labelSize.Height = swapValue;
                }

                // One pixel is added on each axis after any swap, to cover the truncated
                // fractions.
                labelSize.Height++;
                labelSize.Width++;
            }

            return labelSize;
        }

        /// <summary>
        /// Get the a string array of the text labels so the array can be ordered
        /// by trace id.
        /// </summary>
        /// <returns>The label lines, indexed by trace id and then by label.</returns>
        public string[][][] GetLabelArray() {
            PeakLabel labelId = _labels;
            var labelList = new List<List<string[]>>();

            // Put the labels into a 2D array indexed by trace Id.
            while (labelId != null) {
                int tracer = labelId.Trace;
                var labelTest = new string[labelId.Lines];
                for (var counter = 0; counter < labelId.Lines; counter++) {
                    labelTest[counter] = labelId.LineList[counter];
                }

                // Does the trace index exist inside the array?
                if (labelList.Count <= tracer) {
                    // no it doesn't need to create the List<> objects
                    // so that it is possible to add the labeltest
                    // object into the link List associated with
                    // a trace.
                    labelList.Capacity = tracer + 1;
                    for (var counter = labelList.Count; counter < labelList.Capacity; counter++) {
                        var next = new List<string[]>();
                        labelList.Add(next);
                    }
                }

                var lst = labelList[tracer];
                lst.Add(labelTest);
                labelId = labelId.Next;
            }

            // create the new 3D array
            var labelArray = new string[labelList.Count][][];
            for (var counter = 0; counter < labelArray.Length; counter++) {
                labelArray[counter] = labelList[counter].ToArray();
            }

            return labelArray;
        }
    } // class TextLabel
} // namespace
