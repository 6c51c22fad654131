using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BrimerelFisher.CommonCore.PlotCore.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore
{
    internal abstract class StringSplit
    {
        //region Constructor

        public StringSplit(string fullString, string splitString, IPlotRender render, int width)
        {
            _fullString = fullString;
            _splitter = splitString;
            Graphics = render;
            _width = width;
        }

        //region Methods

        public static List<string> SplitString(string stringToSplit, int segmentLength)
        {
            var split = new List<string>();

            var workingSegment = stringToSplit;

            //fill up the list of strings to be displayed
            while (workingSegment?.Length > segmentLength || workingSegment?.Contains("\n") == true)
            {
                var segment = GetStringSegment(ref workingSegment, segmentLength);
                // Empty segments, such as those from consecutive newlines, are dropped rather than
                // kept as blank lines.
                if (!string.IsNullOrEmpty(segment))
                {
                    split.Add(segment);
                }
            }
            if (!string.IsNullOrEmpty(workingSegment))
                split.Add(workingSegment);

            return split;
        }

        //region Properties

        public int Width { get { return _width; } }

        public PlotFont StringFont { get { return _font; } set { _font = value; } }

        public int Rows
        {
            get { return _rows; }
            set { _rows = value; }
        }

        //region Fields

        protected IPlotRender Graphics;

        private readonly string _fullString;

        private readonly string _splitter;

        private readonly int _width;

        private int _rows;

        private PlotFont _font;

        public abstract void Display(string toDisplay, PlotBrush brush);

        /// <summary>
        /// Splits the string supplied into 'width' wide chunks
        /// </summary>
        /// <param name="brush"></param>
        public void DisplaySplit(PlotBrush brush)
        {
            int length = _splitter.Length;

            _rows = 0;
            var splitString = _fullString;
            string displayed;

            do
            {
                int skipLength = 0;
                displayed = splitString;

                while ((TextRotate.MeasureRotatedString(Graphics, displayed, _font, 0, new PlotStringFormat()).Width > _width) || (displayed.IndexOf('\n') >= 0))
                {
                    //initial check for section reads "\r\n" or "\n" in the middle of the stirng, want to split at '/n'
                    int loc;
                    // "\r\n" is checked before a bare '\n' so the carriage return is not left at
                    // the end of the displayed line.
                    if ((loc = displayed.IndexOf("\r\n", StringComparison.CurrentCulture)) >= 0)
                    {
                        displayed = displayed.Remove(loc);
                        skipLength = 1;
                    }
                    else if ((loc = displayed.IndexOf('\n')) >= 0)
                    {
                        displayed = displayed.Remove(loc);
                        skipLength = 2;
                    }
                    else
                    {
                        //remove the last element and keep trimming until width is accepted
                        displayed = displayed.Remove(displayed.Length - 1);
                        
                        //if we reach the end of the string without meeting the criteria, we split on anything
                        for (int i = 0; i < length; i++)
                        {
                            char ch = _splitter[i];
                            loc = displayed.LastIndexOf(ch);
                            // A delimiter at the very end is ignored so each pass still shortens
                            // the text; the delimiter itself stays on the displayed line.
                            if (loc >= 0 && loc < displayed.Length - 1)
                            {
                                displayed = displayed.Remove(loc + 1);
                                break;
                            }
                        }
                        
                        skipLength = 0;
                    }
                }

                Display(displayed, brush);

                // The consumed length includes the newline that was cut off, so Substring skips
                // past it into the next line.
                var nonDisplayed = new StringBuilder(displayed);

                //if we split on a newline character, we need to account for it in the non-displayed string
                if (skipLength == 1)
                {
                    nonDisplayed.Append("\r\n");
                }
                else if (skipLength == 2)
                {
                    nonDisplayed.Append('\n');
                }

                displayed = nonDisplayed.ToString();
                splitString = splitString.Substring(displayed.Length);

                //cut off any whitespace at the beginning of the string
                uint spaceCount = 0;
                for (int i = 0; i < splitString.Length; i++)
                {
                    if (splitString[i] != ' ') { break; }

                    spaceCount++;
                }
                if (spaceCount > 0)
                {
                    splitString = splitString.Substring((int)spaceCount);
                }

            } while (splitString.Length != 0 && displayed.Length != 0);
        }

        /// <summary>
        /// Removes and returns the next segment from stringToSplit. A newline before segmentLength
        /// wins; otherwise it breaks at the last space below segmentLength, and as a last resort
        /// cuts hard at segmentLength.
        /// </summary>
        private static string GetStringSegment(ref string stringToSplit, int segmentLength)
        {
            string retString;
            var n = stringToSplit.IndexOf("\n", 0, StringComparison.Ordinal);

            //we want to split on the first new line if it exists and the size is less than the width given
            if (n >= 0 && n < segmentLength)
            {
                retString = stringToSplit.Substring(0, n);
                stringToSplit = stringToSplit.Length > n + 1 ? stringToSplit.Substring(n + 1) : string.Empty;
            }
            else //otherwise handle it normally
            {
                int space = 0, prevSpace = -1;
                // Walks space positions forward; prevSpace ends as the last space found before
                // segmentLength, or 0 if none.
                while (space < segmentLength && space != -1)
                {
                    prevSpace = space;
                    space = stringToSplit.IndexOf(" ", space + 1, StringComparison.CurrentCulture);
                }

                //if doesn't break neatly on the line length or if the space is the 0th character
                if (space > segmentLength || space == -1)
                {
                    // prevSpace 0 means no usable space, so the hard cut below applies. Example:
                    // "abcdefgh" with length 3 gives "abc" and leaves "defgh".
                    if (prevSpace != 0)
                    {
                        retString = stringToSplit.Substring(0, prevSpace);
                        stringToSplit = stringToSplit.Length > prevSpace + 1 ? stringToSplit.Substring(prevSpace + 1) : string.Empty;
                        return retString;
                    }
                }

                retString = stringToSplit.Substring(0, segmentLength);
                stringToSplit = stringToSplit.Substring(segmentLength);
            }

            return retString;
        }
    }
}
