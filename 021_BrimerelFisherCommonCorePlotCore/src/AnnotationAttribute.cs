using System;
using BrimerelFisher.CommonCore.PlotCore.Interfaces;


namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// This class holds the collection of settings that are used when the
    /// plot control is asked to display a free form selection annotation.
    /// The dialog will hold this class and use it to fill the controls.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Enum |
        AttributeTargets.Interface | AttributeTargets.Delegate)]
    public sealed class AnnotationAttribute : Attribute, IAnnotationAttribute
    {
        /// <summary>
        /// Gets or sets the annotation text.
        /// </summary>
        /// <value>
        /// The annotation text.
        /// </value>
        public string AnnotationText { get; set; } = String.Empty;

        /// <summary>
        /// Gets or sets a value indicating whether this is a pointer.
        /// </summary>
        /// <value>
        /// <c>true</c> if this a pointer; otherwise, <c>false</c>.
        /// </value>
        public bool IsPointer { get; set; } = false;


        /// <summary>
        /// Gets or sets a value indicating whether the annotation is boxed.
        /// </summary>
        /// <value>
        /// <c>true</c> if boxed; otherwise, <c>false</c>.
        /// </value>
        public bool Boxed { get; set; } = false;


        /// <summary>
        /// Gets or sets a value indicating whether the annotation is rotated.
        /// </summary>
        /// <value>
        /// <c>true</c> if rotated; otherwise, <c>false</c>.
        /// </value>
        public bool Rotated { get; set; }


        /// <summary>
        /// Gets or sets a value indicating whether the label is protected.
        /// </summary>
        /// <value>
        /// <c>true</c> if protected; otherwise, <c>false</c>.
        /// </value>
        public bool LabelProtection { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [clear all annotations].
        /// </summary>
        /// <value>
        /// <c>true</c> if [clear all annotations]; otherwise, <c>false</c>.
        /// </value>
        public bool ClearAllAnnotations { get; set; }


        /// <summary>
        /// Gets or sets a value indicating whether [clear free form annotations in range].
        /// </summary>
        /// <value>
        /// <c>true</c> if [clear free form annotations in range]; otherwise, <c>false</c>.
        /// </value>
        public bool ClearAnnotationsInRange { get; set; }


        /// <summary>
        /// Gets or sets the text alignment.
        /// </summary>
        /// <value>
        /// The text alignment.
        /// </value>
        public TextLabel.TextAlign TextAlignment { get; set; }

        /// <summary>
        /// Gets or sets the X anchor.
        /// </summary>
        /// <value>
        /// The X anchor.
        /// </value>
        public XAnchor XAnchor { get; set; }

        /// <summary>
        /// Gets or sets the Y anchor.
        /// </summary>
        /// <value>
        /// The Y anchor.
        /// </value>
        public YAnchor YAnchor { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the [just above the graph].
        /// </summary>
        /// <value>
        /// <c>true</c> if [just above the graph]; otherwise, <c>false</c>.
        /// </value>
        public bool JustAboveTheGraph { get; set; }

        /// <summary>
        /// Gets or sets the text color.
        /// </summary>
        /// <value>
        /// The color of the text.
        /// </value>
        public PlotColor TextColor { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the pointer line is
        /// calculated automatically. This comes from the PlotControl.
        /// </summary>
        /// <value>
        /// <c>true</c> if [automatic pointer placement]; otherwise, <c>false</c>.
        /// </value>
        public bool AutoPointerPlacement { get; set; }


        /// <summary>
        /// Initializes a new instance of the Attribute class.
        /// </summary>
        public AnnotationAttribute()
        {
            // Default settings used by the annotation dialog: black left-aligned text, anchored at
            // center X and bottom Y, with a 1.0 olive line.
            TextColor = PlotColor.Black;
            TextAlignment = TextLabel.TextAlign.AlignLeft;
            XAnchor = XAnchor.CenterX;
            YAnchor = YAnchor.BottomY;
            LineColor = PlotColor.Olive;
            AnnotationText = String.Empty;
            LineThickness = 1.0f;
        }

        /// <summary>
        /// Gets or sets the color of the line.
        /// </summary>
        /// <value>
        /// The color of the line.
        /// </value>
        public PlotColor LineColor { get; set; }

        /// <summary>
        /// Gets or sets the thickness of the line.
        /// </summary>
        /// <value>
        /// The thickness of the line.
        /// </value>
        public float LineThickness { get; set; }


        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="AnnotationAttribute"/>
        /// is draggable.
        /// </summary>
        /// <value>
        ///   <c>true</c> if draggable; otherwise, <c>false</c>.
        /// </value>
        public bool Draggable { get; set; }


        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="AnnotationAttribute"/>
        /// is selectable.
        /// </summary>
        /// <value>
        ///   <c>true</c> if selectable; otherwise, <c>false</c>.
        /// </value>
        public bool Selectable { get; set; }

        /// <summary>
        /// Gets or sets the formula line.
        /// </summary>
        /// <value>
        /// The formula line.
        /// </value>
        public bool[] FormulaLine { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is bold.
        /// </summary>
        /// <value>
        /// <c>true</c> if bold; otherwise, <c>false</c>.
        /// </value>
        public bool Bold { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is italic.
        /// </summary>
        /// <value>
        ///   <c>true</c> if italic; otherwise, <c>false</c>.
        /// </value>
        public bool Italic { get; set; }

        /// <summary>
        /// Gets or sets the size of the font.
        /// </summary>
        /// <value>
        /// The size of the font.
        /// </value>
        public FontScale FontScale { get; set; }

        /// <summary>
        /// Gets or sets the size of the font.
        /// </summary>
        /// <value>
        /// The size of the font.
        /// </value>
        public double FontSize { get; set; }

        /// <summary>
        /// Gets or sets the font family.
        /// </summary>
        /// <value>
        /// The font family.
        /// </value>
        public string FontFamily { get; set; } = string.Empty;

        /// <summary>
        /// Copies this compatible object to the parameter.
        /// This allows the caller to set up objects in the PlotControl without the GUI code
        /// needing direct access to the annotation manager.
        /// </summary>
        /// <param name="that">The other instance of IAnnotationAttribute.</param>
        public void CopyTo(IAnnotationAttribute that)
        {
            // Every shared setting is copied so that the target matches this instance after the
            // call.
            that.Boxed = Boxed;
            that.Rotated = Rotated;
            that.AnnotationText = AnnotationText;
            that.IsPointer = IsPointer;
            that.LineColor = LineColor;
            that.XAnchor = XAnchor;
            that.YAnchor = YAnchor;
            that.TextAlignment = TextAlignment;
            that.JustAboveTheGraph = JustAboveTheGraph;
            that.TextColor = TextColor;
            that.ClearAllAnnotations = ClearAllAnnotations;
            that.LabelProtection = LabelProtection;
            that.AutoPointerPlacement = AutoPointerPlacement;
            that.Draggable = Draggable;
            that.Selectable = Selectable;
            that.LineThickness = LineThickness;
            that.Bold = Bold;
            that.Italic = Italic;
            that.FontScale = FontScale;
            that.FontSize = FontSize;
            that.FontFamily = FontFamily;

			// The formula flags are cloned so the two objects do not share an array. A null source
			// leaves the target's FormulaLine as it was.
			if (FormulaLine != null)
            {
                bool[] clone = FormulaLine.Clone() as bool[];
                that.FormulaLine = clone;
            }

            // ClearAnnotationsInRange is not part of IAnnotationAttribute, so it is copied only
            // when the target is also an AnnotationAttribute.
            AnnotationAttribute aa = that as AnnotationAttribute;
            if (aa != null)
            {
                aa.ClearAnnotationsInRange = ClearAnnotationsInRange;
            }
        }
    }
}
