/*
 * Renders a protein sequence as one SVG string, laying residues out in a grid of aminoAcidsPerRow
 * columns spaced 32 wide and 30 tall, with N and C terminus letters, residue-number labels,
 * highlight rectangles, recolored letters and small fragment-ion glyphs at matched cleavage sites.
 * GetSvg writes everything into a single StringBuilder in three passes: highlights, then plain
 * residues and labels, then fragment markers. Later elements paint on top in SVG, so this order
 * decides what covers what. A set of indices already written by highlights is shared between the
 * passes so no letter is drawn twice.
 */
using Welveza.MassSpectrometry;
using Welveza.Results;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TopDownProteomics.Proteomics;

namespace Welveza.Diagrams
{
    public class SvgGenerator
    {
        /// <summary>
        /// matches and highlights may each be null, which skips that pass.
        /// </summary>
        public string GetSvg(string sequence, int aminoAcidsPerRow, IEnumerable<IMatchedTheoreticalFragment> matches, IEnumerable<SvgHighlight> highlights = null)
        {
            var builder = new StringBuilder();
            builder.AppendLine("<svg xmlns=\"http://www.w3.org/2000/svg\" xmlns:xlink=\"http://www.w3.org/1999/xlink\" version=\"1.1\">");

            // magnitude is the digit count of the length: 150 residues gives log10 of 2.17,
            // truncated to 2, plus 1, so 3 digits and an xOffset of 30 to leave room for row
            // labels on the left.
            var magnitude = (int)Math.Log10(sequence.Length) + 1;
            var xOffset = 10 * magnitude;

            // Holds indices whose letter a TextBackground highlight already wrote in its own
            // color; -1 stands for the N terminus and sequence.Length for the C terminus.
            var done = new HashSet<int>();
            // Sorting by the enum value draws every Box before any recolored letter and every
            // Cleavage rectangle last, so boxes sit behind letters; OrderBy is stable, so ties
            // keep their input order.
            if (highlights != null)
                foreach (var highlight in highlights.OrderBy(x => x.HighlightType))
                {
                    var index = highlight.Index;
                    switch (index)
                    {
                        // Any negative index with a Box marks the N terminus, at the fixed
                        // position of the N letter.
                        case < 0 when highlight.HighlightType == SvgHighlightType.Box:
                            // N terminus
                            builder.AppendLine(CreateHighlightBox(14, 12, 22, 23, highlight.Fill, highlight.Opacity));
                            break;

                        // Only -1 recolors the N letter; recording it keeps the default grey N
                        // from being written afterwards.
                        case -1 when highlight.HighlightType == SvgHighlightType.TextBackground:
                            done.Add(index);
                            builder.AppendLine(CreateText(18, 30, highlight.Fill, "N"));
                            break;

                        default:
                            // Same grid as the plain residue pass, so a highlight lands exactly
                            // over its residue; index 25 with 10 per row gives column 6, row 3.
                            // The C terminus (index equal to the length) stays on the last
                            // residue's row, one column to its right, as the plain C letter does.
                            var cell = index == sequence.Length ? index - 1 : index;
                            // index - cell is 1 only for the C terminus: with 20 residues and 10
                            // per row, index 20 uses cell 19, giving column 9 + 1 + 1 = 11, so x =
                            // 352 + xOffset and y = 60.
                            var x = ((cell % aminoAcidsPerRow) + 1 + index - cell) * 32 + xOffset;
                            var y = ((cell / aminoAcidsPerRow) + 1) * 30;
                            switch (index)
                            {
                                case var _ when index == sequence.Length && highlight.HighlightType == SvgHighlightType.TextBackground:
                                    done.Add(index);
                                    builder.AppendLine(CreateText(x, y, highlight.Fill, "C"));
                                    break;

                                case var _ when highlight.HighlightType == SvgHighlightType.Cleavage:
                                    // The cleavage rectangle starts 25 units left of the letter's
                                    // x and is one full column (32) wide, so it covers the space
                                    // before the residue and reaches only 7 units past its x.
                                    builder.AppendLine(CreateHighlightCleavage(x - 25, y - 18, 22, 32, highlight.Fill, highlight.Opacity));
                                    break;

                                case var _ when highlight.HighlightType == SvgHighlightType.Box:
                                    // The rounded box starts 4 left of and 18 above the text
                                    // baseline, 23 wide and 22 tall, around one letter.
                                    builder.AppendLine(CreateHighlightBox(x - 4, y - 18, 22, 23, highlight.Fill, highlight.Opacity));
                                    break;

                                case var _ when highlight.HighlightType == SvgHighlightType.TextBackground:
                                    done.Add(index);
                                    builder.AppendLine(CreateText(x, y, highlight.Fill, sequence[index]));
                                    break;
                            }
                            break;
                    }
                }

            // The default N is drawn grey and not bold unless a TextBackground highlight already
            // drew it.
            if (!done.Contains(-1))
                builder.AppendLine(CreateTerminusText(18, 30, "#333", "N"));

            // Row labels are written only in this pass, so a row whose first or last residue was
            // recolored by a highlight gets no label at that end.
            for (var i = 0; i < sequence.Length; i++)
                if (!done.Contains(i))
                {
                    var x = (i % aminoAcidsPerRow) + 1;
                    var xIndex = (x * 32) + xOffset;
                    var y = (i / aminoAcidsPerRow) + 1;
                    var yIndex = y * 30;
                    // Labels are 1-based residue numbers: with 10 per row, i = 10 is column 1 of
                    // row 2 and gets 11 on the left, and i = 19 is column 10 and gets 20 on the
                    // right; row 1 gets no left label, where the N letter is drawn.
                    if (x == 1 && y > 1)
                    {
                        var tick = (y - 1) * aminoAcidsPerRow + 1;
                        builder.AppendLine(CreateLabelText(xOffset + 32 - 15, yIndex, "#000", tick));
                    }
                    else if (x == aminoAcidsPerRow)
                    {
                        var tick = y * aminoAcidsPerRow;
                        // With 10 per row and xOffset 30, the last letter is at 350, a C letter
                        // would be at 382, and this end-anchored label ends at 414.
                        builder.AppendLine(CreateLabelText((aminoAcidsPerRow * 32) + (2 * (xOffset + 32 - 15)), yIndex, "#000", tick));
                    }

                    builder.AppendLine(CreateText(xIndex, yIndex, "black", sequence[i]));
                    // The plain C letter is written one column right of the last residue, and only
                    // when neither that residue nor the C was drawn by a highlight.
                    if (i == sequence.Length - 1 && !done.Contains(sequence.Length))
                        builder.AppendLine(CreateTerminusText(xIndex + 32, yIndex, "#333", "C"));
                }

            if (matches != null)
                foreach (var match in matches)
                {
                    // Markers sit at the column and row of the cleavage site index, 14 left of
                    // that column's letter and 16 above its baseline.
                    var x = (match.CleavageSiteIndex % aminoAcidsPerRow) + 1;
                    var y = (match.CleavageSiteIndex / aminoAcidsPerRow) + 1;
                    // An N-terminal fragment at the first column moves to an extra column past the
                    // end of the previous row: with 10 per row, index 10 goes from column 1, row 2
                    // to column 11, row 1.
                    if (y > 0 && x == 1 && match.IonType.Terminus == Terminus.N)
                    {
                        x = aminoAcidsPerRow + 1;
                        y--;
                    }

                    builder.AppendLine(CreateFragment((32 * x) + xOffset - 14, y * 30 - 16, match));
                }

            builder.Append("</svg>");
            return builder.ToString();
        }

        private string CreateTerminusText(int x, int y, string fill, object value)
        {
            const string template = "<text x=\"{0}\" y=\"{1}\" font-family=\"Courier New\" font-size=\"24\" fill=\"{2}\">{3}</text>";
            return string.Format(template, [x, y, fill, value]);
        }

        /// <summary>
        /// The given x is where the number ends, since the text is end-anchored; labels are smaller
        /// and 30% opaque.
        /// </summary>
        private string CreateLabelText(int x, int y, string fill, object value)
        {
            const string template = "<text x=\"{0}\" y=\"{1}\" font-family=\"Courier New\" font-size=\"20\" font-weight=\"bold\" fill=\"{2}\" opacity=\"0.3\" text-anchor=\"end\">{3}</text>";
            return string.Format(template, [x, y, fill, value]);
        }

        private string CreateText(int x, int y, string fill, object value)
        {
            const string template = "<text x=\"{0}\" y=\"{1}\" font-family=\"Courier New\" font-size=\"24\" font-weight=\"bold\" fill=\"{2}\">{3}</text>";
            return string.Format(template, [x, y, fill, value]);
        }

        /// <summary>
        /// Returns an empty string for ion types without a glyph, so they add nothing; a match
        /// implementing IMatchedTheoreticalFragmentColor supplies its own color, others use
        /// GetFragmentColor.
        /// </summary>
        private string CreateFragment(int x, int y, IMatchedTheoreticalFragment match)
        {
            var points = GetFragmentPoints(match.IonType);
            if (points == null || points.Count < 1) return string.Empty;
            var builder = new StringBuilder();
            switch (match)
            {
                case IMatchedTheoreticalFragmentColor color:
                    builder.Append(string.Format("<path stroke=\"{0}\" fill=\"{0}\" d=\"", color.GetHexColorCode()));
                    break;

                default:
                    builder.Append(string.Format("<path stroke=\"{0}\" fill=\"{0}\" d=\"", GetFragmentColor(match.IonType)));
                    break;
            }

            // Points are offsets from (x, y): the path moves to the first, draws lines through the
            // rest and Z closes the polygon, with stroke and fill in one color.
            builder.Append(string.Format("M{0}, {1} ", points[0].Item1 + x, points[0].Item2 + y));
            for (var i = 1; i < points.Count; i++)
                builder.Append(string.Format("L{0}, {1} ", points[i].Item1 + x, points[i].Item2 + y));
            builder.Append("Z\" />");
            return builder.ToString();
        }

        /// <summary>
        /// a and b ions share one glyph per terminus and c ions have their own; any other ion
        /// family, or another terminus, returns null.
        /// </summary>
        private IList<Tuple<int, int>> GetFragmentPoints(IIonType ionType)
        {
            var ionFamily = ionType.IonPair;
            var terminus = ionType.Terminus;
            if (ionFamily == IonPair.b || ionFamily == IonPair.a)
            {
                if (terminus == Terminus.N) return [
                    new Tuple<int, int>(0, 0),
                    new Tuple<int, int>(6, 2),
                    new Tuple<int, int>(6, 18),
                    new Tuple<int, int>(4, 18),
                    new Tuple<int, int>(4, 4),
                    new Tuple<int, int>(0, 2)
                    ];

                if (terminus == Terminus.C) return [
                    new Tuple<int, int>(4, 3),
                    new Tuple<int, int>(4, 18),
                    new Tuple<int, int>(10, 20),
                    new Tuple<int, int>(10, 18),
                    new Tuple<int, int>(6, 16),
                    new Tuple<int, int>(6, 3)
                    ];
            }

            if (ionFamily == IonPair.c)
            {
                if (terminus == Terminus.N) return [
                    new Tuple<int, int>(0, 0),
                    new Tuple<int, int>(6, 0),
                    new Tuple<int, int>(6, 18),
                    new Tuple<int, int>(4, 18),
                    new Tuple<int, int>(4, 2),
                    new Tuple<int, int>(0, 2)
                    ];

                if (terminus == Terminus.C) return [
                    new Tuple<int, int>(4, 0),
                    new Tuple<int, int>(4, 18),
                    new Tuple<int, int>(10, 18),
                    new Tuple<int, int>(10, 16),
                    new Tuple<int, int>(6, 16),
                    new Tuple<int, int>(6, 0)
                    ];
            }

            return null;
        }

        private string GetFragmentColor(IIonType ionType)
        {
            if (ionType.IonPair == IonPair.a) return "green";
            if (ionType.IonPair == IonPair.b) return "blue";
            if (ionType.IonPair == IonPair.c) return "red";
            return "black";
        }

        /// <summary>
        /// The template writes {3} as width and {2} as height, so here and in
        /// CreateHighlightCleavage height is passed before width: 22 then 23 gives a box 23 wide
        /// and 22 tall.
        /// </summary>
        private string CreateHighlightBox(int x, int y, int height, int width, string fill, double opacity)
        {
            const string template = "<rect x=\"{0}\" y=\"{1}\" rx=\"5\" ry=\"5\" width=\"{3}\" height=\"{2}\" style=\"fill:{4};opacity:{5}\" />";
            return string.Format(template, [x, y, height, width, fill, opacity]);
        }

        private string CreateHighlightCleavage(int x, int y, int height, int width, string fill, double opacity)
        {
            const string template = "<rect x=\"{0}\" y=\"{1}\" rx=\"0\" ry=\"0\" width=\"{3}\" height=\"{2}\" style=\"fill:{4};opacity:{5}\" />";
            return string.Format(template, [x, y, height, width, fill, opacity]);
        }
    }
}
