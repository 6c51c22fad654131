/*
 * Keeps the free-form text annotations that users enter, tagged with Key, and mirrors them into
 * the attached GraphPlotBase. AnnotationHandler either clears tagged annotations over an X range
 * or builds a PeakLabel from the current attributes, wraps it in a TextLabel, and adds it to both
 * the plot and the local list. AnnotationUpdate copies dialog settings into the shared attribute
 * object that later labels are built from. AnnotationSet, ReplaceAll and Remove re-push the whole
 * local list to the plot. GraphPlot must be set before AnnotationHandler or ResetKnownAnnotations,
 * which use it without a null check.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using BrimerelFisher.CommonCore.PlotCore.Interfaces;


namespace BrimerelFisher.CommonCore.PlotCore
{
	/// <summary>
	/// Manage generic user text as entered into the TextAnnotation dialog.
	/// </summary>
    public class AnnotationManager
	{
		/// <summary>
		/// Every label created here carries this key, so ClearAnnotation(Key) and
		/// ResetKnownAnnotations touch only these annotations and leave other plot annotations
		/// alone.
		/// </summary>
		public const string Key = "free form annotation";

		private readonly AnnotationAttribute _annotationAttribute = new AnnotationAttribute();
		private readonly List<TextLabel> _freeFormAnnotation = new List<TextLabel>();
		private GraphPlotBase _graphPlot;

	    /// <summary>
	    /// Gets the attributes.
	    /// </summary>
	    public AnnotationAttribute Attributes
	    {
            get
            {
                return _annotationAttribute;
            }
	    }


        /// <summary>
        /// Gets or sets the graph plot.
        /// </summary>
        public GraphPlotBase GraphPlot
        {
            get
            {
                return _graphPlot;
            }
            set
            {
                _graphPlot = value;
            }
        }

        /// <summary>
        /// Gets the labels.
        /// </summary>
	    public ReadOnlyCollection<TextLabel> Labels
	    {
            get
            {
                return new ReadOnlyCollection<TextLabel>(_freeFormAnnotation);
            }
	    }
		/// <summary>
		/// Deals with mouse click actions for annotating.  Can be in the style
		/// of a bounding box or annotate specific point(s) based on the selected
		/// attributes.
		/// </summary>
		/// <param name="rangeOfDataX">The range of data x.</param>
		/// <param name="rangeOfDataY">The range of data y.</param>
		/// <param name="selectedTrace">The selected trace.</param>
		public void AnnotationHandler(DoubleRange rangeOfDataX, DoubleRange rangeOfDataY, int selectedTrace)
		{
			// Don't want to delete just the touchey feely ones.
			if (_annotationAttribute.ClearAnnotationsInRange)
			{
				// The plot removes the labels in range, then the local list is rebuilt from the
				// plot so it no longer holds the removed labels.
				_graphPlot.ClearTextAnnotation(rangeOfDataX, Key, selectedTrace);
				ResetKnownAnnotations();
				return;
			}

			PeakLabel label = ConvertToLabel();
			// The label spans from (high X, high Y) to (low X, low Y) of the selected box;
			// Priority is the high Y truncated to int.
			UpdateLabelPosition(label, rangeOfDataX, rangeOfDataY, selectedTrace);

			TextLabel tl = CreateTextLabel(selectedTrace);
			tl.AddNewLabel(label);

			_graphPlot.AddAnnotation(tl);
			_freeFormAnnotation.Add(tl);
		}

		/// <summary>
		/// Bodge the key in so as not to disrupt the existing code in the plot control
		/// which re-plots all the labels when any one changes.
		/// </summary>
		public void AnnotationSet()
		{
			if (_graphPlot == null)
			{
				return;
			}

			// Clearing the key first and then re-adding each stored label means repeated calls
			// never leave duplicates on the plot.
			_graphPlot.ClearAnnotation(Key);
			if (_freeFormAnnotation != null)
			{
				foreach (TextLabel label in _freeFormAnnotation)
				{
					_graphPlot.AddAnnotation(label);
				}
			}
		}

        public void AnnotationUpdate(IAnnotationAttribute attribute)
        {
            if (attribute != null)
			{
				// When ClearAllAnnotations is set, the other settings in the attribute are not
				// copied into the stored attributes.
				if (attribute.ClearAllAnnotations)
				{
                    _graphPlot?.ClearAnnotation(Key);
                    _freeFormAnnotation?.Clear();
				}
				else
				{
                    attribute.CopyTo(_annotationAttribute);                    
				}
			}
        }

        public TextLabel CreateTextLabel(int selectedTrace)
        {
            // Labels placed just above the graph are never draggable here, and only draggable
            // labels are drawn after the peak labels.
            bool draggable = _annotationAttribute.Draggable && !_annotationAttribute.JustAboveTheGraph;
            TextLabel tl = new TextLabel
            {
                LineColor = _annotationAttribute.LineColor,
                LineThickness = _annotationAttribute.LineThickness,
                TextColor = _annotationAttribute.TextColor,
                AllowLabelsBelowPeakApex = true,
                AutoSpaceForRotatedLabels = _annotationAttribute.Rotated,
                RotatedLabelSpace = 3.0,
                Trace = selectedTrace,
                PermitShift = false,
                JoiningLine = false,
                Key = Key,
                DrawAfterPeakLabels = draggable,
                Bold = _annotationAttribute.Bold,
                Italic = _annotationAttribute.Italic,
                FontScale = _annotationAttribute.FontScale,
                FontSize = _annotationAttribute.FontSize,
                FontFamily = _annotationAttribute.FontFamily
            };
            tl.SetProtection(_annotationAttribute.JustAboveTheGraph,
                _annotationAttribute.LabelProtection);
            return tl;
        }

        public void ReplaceAll(IList<TextLabel> labels)
		{
			// The stored list becomes exactly the given labels, and the plot is then
			// resynchronised through AnnotationSet.
			_freeFormAnnotation.Clear();
            _freeFormAnnotation.AddRange(labels);
            AnnotationSet();
		}

		public void Remove (TextLabel label)
		{
			_freeFormAnnotation.Remove(label);
			AnnotationSet();
		}

        public void ResetKnownAnnotations()
		{
			ReadOnlyCollection<IAnnotations> collection = _graphPlot.AnnotationList;

			_freeFormAnnotation.Clear();

            // Only TextLabel instances whose Key matches are kept, so other annotation types in
            // the plot list are skipped.
            foreach (IAnnotations annotation in collection)
			{
                TextLabel textLabel = annotation as TextLabel;
				if ((textLabel != null) && (textLabel.Key == Key))
				{
					_freeFormAnnotation.Add(textLabel);
				}
			}
		}
		
		private static void UpdateLabelPosition(PeakLabel label, DoubleRange rangeOfDataX, DoubleRange rangeOfDataY,
			int selectedTrace)
        {
            label.Priority = (int) rangeOfDataY.High;
            label.Position = rangeOfDataX.High;
            label.Intensity = rangeOfDataY.High;
            label.EndPosition = rangeOfDataX.Low;
            label.EndIntensity = rangeOfDataY.Low;
            label.Trace = selectedTrace;
        }

		private PeakLabel ConvertToLabel()
		{
			string[] text = StringToLineList(_annotationAttribute.AnnotationText);
			int size = text.Length;
			// The formula flags are sized to the number of text lines: surplus flags are dropped
			// and missing ones stay false, so three lines with two flags give a third flag of
			// false.
			bool[] formula = new bool[size];
			bool[] source = _annotationAttribute.FormulaLine;
			if (source != null)
			{
				Array.Copy(source, formula, Math.Min(size, source.Length));
			}

			PeakLabel tl = new PeakLabel
			{
				Draggable = _annotationAttribute.Draggable,
				Selectable = _annotationAttribute.Selectable,
				LineList = text,
				Lines = size,
				XAnchor = _annotationAttribute.XAnchor,
				YAnchor = _annotationAttribute.YAnchor,
				TextAlign = _annotationAttribute.TextAlignment,
				AboveGraph = _annotationAttribute.JustAboveTheGraph,
				Boxed = _annotationAttribute.Boxed,
				Rotated = _annotationAttribute.Rotated,
				HasPointerLine = _annotationAttribute.IsPointer,
				ValidPointerLine = _annotationAttribute.IsPointer,
				Formula = formula,
				AutoPointerPlacement = _annotationAttribute.AutoPointerPlacement
			};
			return tl;
		}

		public static string[] StringToLineList(string text)
		{
		    string[] lineList;

			// "\r\n" is tested first so Windows line ends do not leave a trailing '\r' on each
			// line. If any "\r\n" is present, lone '\n' characters stay inside lines. Text with no
			// line break, including an empty string, gives a one-element array.
			if (text.IndexOf("\r\n", StringComparison.Ordinal) > -1)
			{
				lineList = text.Split(new[] { "\r\n" }, StringSplitOptions.None);
			}
			else if (text.IndexOf('\n') > -1)
			{
				lineList = text.Split('\n');
			}
			else
			{
				lineList = new[] { text };
			}

		    return lineList;
		}

		/// <summary>
		/// Joins lines with "\r\n", the reverse of StringToLineList, so "a\nb" comes back as
		/// "a\r\nb". An empty array gives an empty string.
		/// </summary>
		public static string LineListToString(string[] lineList)
		{
			string temp = string.Empty;
			if (lineList == null)
			{
				throw new ArgumentNullException("lineList");
			}

			bool first = true;
			foreach (string line in lineList)
			{
				if (first)
				{
					temp = line;
					first = false;
				}
				else
				{
					temp = temp + "\r\n" + line;
				}
			}
			return temp;
		}
	}
}
