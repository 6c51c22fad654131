/*
 * Describes one graph heading: which side it belongs to, the text block to show, and two flags for
 * extending it toward the top or bottom. Values are set only through the constructor and are
 * read-only afterwards.
 */
using System;

namespace BrimerelFisher.CommonCore.MassSpecPlot.Controls
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Enum | 
        AttributeTargets.Interface | AttributeTargets.Delegate)]
    public sealed class HeadingAttribute : Attribute
    {
        private HeadingManager.HeaderPosition _headerPosition;
        private TextBlock _textBlock;
        private bool _toTop;
        private bool _toBottom;

        public HeadingManager.HeaderPosition HeaderPosition => _headerPosition;

        public TextBlock HeaderTextBlock => _textBlock;

        public bool ToTop => _toTop;

        public bool ToBottom => _toBottom;

        /// <summary>
        /// Leaves HeaderPosition at Top, the enum's zero value, with a null text block and both
        /// flags false.
        /// </summary>
        public HeadingAttribute()
        {
        }

        /// <summary>
        /// toTop and toBottom are only used by HeadingManager for Right and Left headings.
        /// </summary>
        public HeadingAttribute(HeadingManager.HeaderPosition headerPosition, TextBlock headerTextBlock,
            bool toTop, bool toBottom)
        {
            _headerPosition = headerPosition;
            _textBlock = headerTextBlock;
            _toTop = toTop;
            _toBottom = toBottom;
        }
    }
}
