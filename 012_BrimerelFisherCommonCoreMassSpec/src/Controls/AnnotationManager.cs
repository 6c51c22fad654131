/*
 * Turns the current annotation settings into free-form text labels, keeping every label in its own
 * list and on the attached graph plot. Callers set or clear the settings with AnnotationUpdate,
 * call AnnotationHandler once per annotation, and use AnnotationSet to rebuild the plot's
 * annotations from the list. When no plot is assigned, labels are still stored.
 */
namespace BrimerelFisher.CommonCore.MassSpecPlot.Controls
{
    using System.Collections.Generic;

    public class AnnotationManager
    {
        private readonly AnnotationAttribute _annotationAttribute = new AnnotationAttribute();
        private GraphPlotBase _graphPlot;

        private readonly List<TextLabel> _freeFormAnnotation = new List<TextLabel>();

        public GraphPlotBase GraphPlot
        {
            get
            {
                return this._graphPlot;
            }
            set
            {
                this._graphPlot = value;
            }
        }

        public AnnotationAttribute Attributes
        {
            get
            {
                return this._annotationAttribute;
            }
        }

        /// <summary>
        /// The high ends of the ranges place the label and set its truncated priority, and the low
        /// ends mark the end of its pointer line: for x 100 to 250 and y 10 to 500, the label sits
        /// at 250 and 500 with priority 500 and points to 100 and 10. Settings are copied out, so
        /// later updates leave existing labels as they are.
        /// </summary>
        public void AnnotationHandler(DoubleRange xDataRange, DoubleRange yDataRange, int selectedTrace)
        {
            var textLabel = new TextLabel();
            // One label line per newline-separated part; a trailing newline adds an empty line.
            var lineList = this._annotationAttribute.AnnotationText.Split('\n');
            var lines = lineList.Length;
            var flagArray = new bool[lines];
            for (var index = 0; index < lines; ++index)
            {
                flagArray[index] = false;
            }
            var peakLabel = new PeakLabel
            {
                LineList = lineList,
                Lines = lines,
                Priority = (int)yDataRange.High,
                XAnchor = this._annotationAttribute.XAnchor,
                YAnchor = this._annotationAttribute.YAnchor,
                TextAlign = this._annotationAttribute.TextAlignment,
                AboveGraph = this._annotationAttribute.JustAboveTheGraph,
                Boxed = this._annotationAttribute.Boxed,
                Rotated = this._annotationAttribute.Rotated,
                Position = xDataRange.High,
                Intensity = yDataRange.High,
                HasPointerLine = this._annotationAttribute.IsPointer,
                EndPosition = xDataRange.Low,
                EndIntensity = yDataRange.Low,
                Trace = selectedTrace,
                Formula = flagArray
            };
            textLabel.AddNewLabel(peakLabel);
            var label = textLabel;
            label.LineColor = this._annotationAttribute.LineColor;
            label.TextColor = this._annotationAttribute.TextColor;
            label.AllowLabelsBelowPeakApex = true;
            label.AutoSpaceForRotatedLabels = this._annotationAttribute.Rotated;
            label.RotatedLabelSpace = 3.0;
            label.SetProtection(this._annotationAttribute.JustAboveTheGraph, this._annotationAttribute.LabelProtection);
            label.Trace = selectedTrace;
            label.PermitShift = false;
            this._graphPlot?.AddAnnotation(label);
            this._freeFormAnnotation.Add(label);
        }

        /// <summary>
        /// Does nothing without a plot; otherwise clears the plot's annotations and re-adds each
        /// stored label in creation order.
        /// </summary>
        public void AnnotationSet()
        {
            if (this._graphPlot == null)
            {
                return;
            }
            this._graphPlot.ClearAnnotation();
            if (this._freeFormAnnotation != null)
            {
                foreach (var textLabel in this._freeFormAnnotation)
                {
                    this._graphPlot.AddAnnotation(textLabel);
                }
            }
        }

        /// <summary>
        /// Null is ignored. A set clear flag empties the plot and the list and takes none of the
        /// other settings; otherwise all settings replace the held ones for later labels.
        /// </summary>
        public void AnnotationUpdate(AnnotationAttribute attribute)
        {
            if (attribute == null)
            {
                return;
            }
            if (attribute.ClearAllAnnotations)
            {
                if (this._graphPlot != null)
                {
                    this._graphPlot.ClearAnnotation();
                }
                this._freeFormAnnotation?.Clear();
            }
            else
            {
                attribute.CopyTo(this._annotationAttribute);
            }
        }
    }
}
