using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;

namespace BrimerelFisher.CommonCore.MassSpecPlot;

//******************************************************************************
// Synopsis	
// CLASS DESCRIPTION
//	Local object to display the marking data and set the abstract display function
//		another derived class equivalent to the original MFC class
//	Display strings which are broken at break points or at display width limits.
// REMARKS
//	The display functions are virtual:
//		0.	virtual-generic call of "Display".
//		1.	virtual-derived DisplaySplit to take care of common conditions
//		   that are stated, and the supporting the pure virtual function: 
//		Display
//				Call for the next straight string display from the list iteration.
//
//******************************************************************************
internal abstract class StringSplit
{
    protected Graphics _graphics;
    private int _rows;
    protected string _fullString;
    protected string _splitter;
    protected int _width;
    private Font _font;

    //******************************************************************************
    // Synopsis:	Sets the font that we run under
    // Parameters:  font [in] - the font we use
    //******************************************************************************

    public Font StringFont
    {
        get => _font;
        set => _font = value;
    }

    public int Rows
    {
        get => _rows;

        set => _rows = value;
    }

    public abstract void Display(string toDisplay, Brush brush);

    //******************************************************************************
    // Synopsis:	Sets up parameters needed for drawing the strings then calls
    //				the properly wrapped display function above.
    // Parameters:  sFullString	[in] - the full string.
    // Parameters:  sSplitString	[in] - the characters we require for splitting.
    // Parameters:  iwidth	[in] - maximum string length
    //******************************************************************************

    public StringSplit(string sfullString, string splitString, Graphics g, int iwidth)
    {
        _fullString = sfullString;
        _splitter = splitString;
        _width = iwidth;
        _graphics = g;
    }

    //******************************************************************************
    // Synopsis:	Takes the previously determined information and splits a given
    //				string at the proper guidlines, then displays the set strings.
    // Parameters:  brush [in] - the brush we will use to show our string fragment.
    //******************************************************************************

    public void DisplaySplit(Brush brush)
    {
        var splitter = _splitter.Length;

        _rows = 0;

        var toDisplay = _fullString;
        string temp;
        do
        {
            var returnFlags = 0;

            temp = toDisplay;

            // The line is shortened until it fits the width and holds no CRLF. The CRLF test uses
            // culture comparison.
            while (_graphics.MeasureString(temp, _font).Width > _width || temp.IndexOf("\r\n", StringComparison.CurrentCulture) >= 0)
            {
                int index;
                if ((index = temp.IndexOf("\r\n", StringComparison.CurrentCulture)) >= 0)
                {
                    temp = temp.Remove(index);
                    // The flag records which line break was removed so its characters are skipped
                    // from the remaining text.
                    returnFlags = 1;
                }
                else if ((index = temp.IndexOf('\n')) >= 0)
                {
                    temp = temp.Remove(index);
                    returnFlags = 2;
                }
                else
                {
                    // Drop one character, then cut after the last splitter character found. The
                    // splitters are tried in the order they are listed.
                    temp = temp.Remove(temp.Length - 1);
                    for (var i = 0; i < splitter; ++i)
                    {
                        var splitChar = _splitter[i];

                        index = temp.LastIndexOf(splitChar);

                        if ((index >= 0) && (index < temp.Length - 1))
                        {
                            temp = temp.Remove(index + 1);
                            break;
                        }
                    }

                    returnFlags = 0;
                }
            }
            Display(temp, brush);

            var build = new StringBuilder(temp);
            if (returnFlags == 1)
                build.Append("\r\n");
            else if (returnFlags == 2)
                build.Append('\n');

            // The removed break is added back only to measure how much input was used; the
            // displayed text never includes it.
            temp = build.ToString();
            toDisplay = toDisplay.Substring(temp.Length);
        } while (toDisplay.Length != 0 && temp.Length != 0);
    }

    //******************************************************************************
    // Synopsis:	Splits the current string into chunks of the maximum 
    //              segment length, then returns the chunks back to the caller as
    //              a collection of strings.
    // COMMENTS:	Any \n encountered in the string are treated as a segment end,
    //              for proper multi-line capabilities in the plot.
    // Parameters:  stringToSplit - the string to be split.
    // Parameters:  segmentLength - maximum length of a particular string chunk.
    // Returns:     collection of strings containing the chunks.
    //******************************************************************************

    public static List<string> SplitString(string stringToSplit, int segmentLength)
    {
        var result = new List<string>();

        // Any newline forces a split even when the text is short enough.
        while (stringToSplit != null && (stringToSplit.Length > segmentLength || stringToSplit.Contains("\n")))
        {
            var nextSegment = GetStringSegment(ref stringToSplit, segmentLength);
            // Empty pieces, such as those from consecutive newlines, are dropped.
            if (!string.IsNullOrEmpty(nextSegment))
                result.Add(nextSegment);
        }

        if (!string.IsNullOrEmpty(stringToSplit))
            result.Add(stringToSplit);

        return result;
    }

    private static string GetStringSegment(ref string stringToSplit, int segmentLength)
    {
        string retValue;
        var loc = stringToSplit.IndexOf("\n", 0, StringComparison.Ordinal);
        // A newline inside the limit ends the segment there, and the newline itself is consumed.
        if (loc >= 0 && loc < segmentLength)
        {
            retValue = stringToSplit.Substring(0, loc);
            stringToSplit = stringToSplit.Length > loc + 1 ? stringToSplit.Substring(loc + 1) : string.Empty;
        }
        else
        {
            var current = 0;
            var previous = -1;

            // The loop finds the last space before segmentLength. The search starts at index one,
            // so a leading space is never a break point.
            while (current < segmentLength && current != -1)
            {
                previous = current;
                current = stringToSplit.IndexOf(" ", current + 1, StringComparison.CurrentCulture);
            }

            // A hard cut at segmentLength is made when a space falls exactly at the limit or when
            // no usable space exists. For example, "abcdefgh" with a limit of 3 gives "abc".
            if (current <= segmentLength && current != -1 || previous == 0)
            {
                retValue = stringToSplit.Substring(0, segmentLength);
                stringToSplit = stringToSplit.Substring(segmentLength);
            }
            else
            {
                retValue = stringToSplit.Substring(0, previous);
                // Otherwise the text breaks at the space, and the space is dropped.
                stringToSplit = stringToSplit.Length > previous + 1 ? stringToSplit.Substring(previous + 1) : string.Empty;
            }
        }

        return retValue;
    }
}
