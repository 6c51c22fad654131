/*
 * Holds the text and styling of one annotation: its text, pointer, box, rotation, protection and
 * clear flags, alignment, anchors, placement above the graph, and text and line colours.
 * AnnotationManager keeps one instance as its current settings, copies incoming settings onto it
 * with CopyTo, and reads it when it builds each label. Unset values default to empty text, a
 * centre X and bottom Y anchor, black text and an olive line.
 */
namespace BrimerelFisher.CommonCore.MassSpecPlot.Controls
{
    using System;
    using System.Drawing;

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Enum | AttributeTargets.Interface | AttributeTargets.Delegate)]
    public sealed class AnnotationAttribute : Attribute
    {
        /// <summary>
        /// Empty rather than null, so splitting the text into lines works on a fresh instance and
        /// yields one empty line.
        /// </summary>
        private string _annotationText = string.Empty;
        /// <summary>
        /// Left at the enum's zero value, unlike the two anchors below, which have explicit
        /// defaults.
        /// </summary>
        private TextLabel.TextAlign _textAlignment;
        private TextLabel.XAnchor _textAnchorX = TextLabel.XAnchor.CentreX;
        private TextLabel.YAnchor _textAnchorY = TextLabel.YAnchor.BottomY;
        private Color _textColor = Color.Black;
        private Color _lineColor = Color.Olive;

        public string AnnotationText
        {
            get
            {
                return this._annotationText;
            }
            set
            {
                this._annotationText = value;
            }
        }

        public bool IsPointer
        {
            get;
            set;
        }

        public bool Boxed
        {
            get;
            set;
        }

        public bool Rotated
        {
            get;
            set;
        }

        public bool LabelProtection
        {
            get;
            set;
        }

        public bool ClearAllAnnotations
        {
            get;
            set;
        }

        public TextLabel.TextAlign TextAlignment
        {
            get
            {
                return this._textAlignment;
            }
            set
            {
                this._textAlignment = value;
            }
        }

        public TextLabel.XAnchor XAnchor
        {
            get
            {
                return this._textAnchorX;
            }
            set
            {
                this._textAnchorX = value;
            }
        }

        public TextLabel.YAnchor YAnchor
        {
            get
            {
                return this._textAnchorY;
            }
            set
            {
                this._textAnchorY = value;
            }
        }

        public bool JustAboveTheGraph
        {
            get;
            set;
        }

        public Color TextColor
        {
            get
            {
                return this._textColor;
            }
            set
            {
                this._textColor = value;
            }
        }

        public Color LineColor
        {
            get
            {
                return this._lineColor;
            }
            set
            {
                this._lineColor = value;
            }
        }

        /// <summary>
        /// Copies all twelve settings onto that, overwriting whatever it held; colours, enums,
        /// flags and the text are assigned directly, so the two instances can then be changed
        /// independently. A null target throws ArgumentNullException before anything is written.
        /// </summary>
        public void CopyTo(AnnotationAttribute that)
        {
            if (that == null)
            {
                throw new ArgumentNullException("that");
            }
            that.Boxed = this.Boxed;
            that.Rotated = this.Rotated;
            that.AnnotationText = this.AnnotationText;
            that.IsPointer = this.IsPointer;
            that.LineColor = this.LineColor;
            that.XAnchor = this.XAnchor;
            that.YAnchor = this.YAnchor;
            that.TextAlignment = this.TextAlignment;
            that.JustAboveTheGraph = this.JustAboveTheGraph;
            that.TextColor = this.TextColor;
            that.ClearAllAnnotations = this.ClearAllAnnotations;
            that.LabelProtection = this.LabelProtection;
        }
    }
}
