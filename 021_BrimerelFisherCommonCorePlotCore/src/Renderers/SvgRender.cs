/*
 * Builds an SVG document in memory from plot drawing calls. Each draw call turns coordinates,
 * pens, brushes and fonts into SVG element objects and appends them to the group on top of a group
 * stack, whose bottom is a fixed root group. Gradients and clip paths go into a definitions list,
 * with ids built from a per-document random identifier and counters. Optimize rewrites the
 * finished tree: inline style attributes become shared CSS classes, runs of same-class paths are
 * merged, and runs of same-class siblings are wrapped in groups. GetSvgData then hands size,
 * definitions, styles and root group to an SvgData object, and Clear resets all of this state for
 * reuse.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text;
using BrimerelFisher.CommonCore.PlotCore.Interfaces;
using BrimerelFisher.CommonCore.PlotCore.Renderers.SvgElements;

namespace BrimerelFisher.CommonCore.PlotCore.Renderers
{
	[SuppressMessage("Microsoft.Design", "CA1063:Implement IDisposable Correctly")]
	public class SvgRender : IPlotRender, IDisposable
	{
		/// <summary>
		/// Baseline shifts for spans in DrawRotatedString: the negative value lowers subscript text
		/// below the baseline, the positive one raises superscript text.
		/// </summary>
		private const string SubscriptShift = "-15%";
		private const string SuperscriptShift = "15%";

		private readonly int _width;
		private readonly int _height;
		/// <summary>
		/// Gradients and clip paths, which elements reference through url(#id); emptied by Clear.
		/// </summary>
		private readonly List<SvgElement> _definitions = new List<SvgElement>();
		/// <summary>
		/// CSS classes created by ApplyStylesOptimization, one per distinct style string.
		/// </summary>
		private readonly List<SvgCssStyle> _styles = new List<SvgCssStyle>();
		private readonly SvgGroup _rootGroup;
		/// <summary>
		/// The top group receives every new element. The root group sits at the bottom after the
		/// constructor and after Clear, so PopClip calls must match PushClip calls.
		/// </summary>
		private readonly Stack<SvgGroup> _groupStack = new Stack<SvgGroup>();
		private readonly ITextMetricProvider _textMetricProvider;

		/// <summary>
		/// Prefix for gradient and clip-path ids, so ids from separately generated documents
		/// differ; Clear regenerates it.
		/// </summary>
		private string _uniqueIdentifier;
		/// <summary>
		/// The id counters are pre-incremented when used, so the first gradient, style and clip
		/// path are numbered 1; Clear resets them to zero.
		/// </summary>
		private int _lastGradientId;
		private int _lastStyleId;
		private int _lastClipPathId;

		#region Constructor, Destructor and Dispose pattern

		/// <summary>
		/// Constructor creates empty SVG document.
		/// </summary>
		/// <param name="width">The width of the SVG document.</param>
		/// <param name="height">The height of the SVG document.</param>
		/// <param name="provider">The text metric provider.</param>
		public SvgRender(int width, int height, ITextMetricProvider provider)
		{
			_width = width;
			_height = height;
			// One decimal digit: Round turns 12.345 into 12.3.
			NumberPrecision = 1;
			UsePathsForLinesAndRects = true;
			_uniqueIdentifier = GenerateUniqueIdentifier();

			_textMetricProvider = provider;

			// Having node "g" with attribute "transform = translate(0.5,0.5)" improve resolution of rendered image.
			_rootGroup = new SvgGroup { Transform = "translate(0.5,0.5)", Stroke = "none", Fill = "none" };
			// The root group is pushed first so AddElement always has a target group.
			_groupStack.Push(_rootGroup);
		}

		~SvgRender()
		{
			// The finalizer passes false, so the text metric provider is only disposed by an
			// explicit Dispose call.
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		[SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Release other managed resources.
				if(_textMetricProvider is IDisposable d) d.Dispose();
			}
		}
		#endregion

		#region Static Methods

		/// <summary>
		/// Generates a unique identifier of the SVG document.
		/// </summary>
		/// <returns>The unique identifier of the SVG document.</returns>
		[SuppressMessage("Microsoft.Security", "CA5394:DoNotUseInsecureRandomness")]
		private static string GenerateUniqueIdentifier()
		{
			// Mixes a fresh Guid hash with the current tick count in unchecked long arithmetic, so
			// overflow wraps around instead of throwing.
			var fromId = unchecked((17L * 1117 + Guid.NewGuid().GetHashCode()) * 1117L + DateTime.Now.Ticks);

			// 62 symbols, so the value is written in base 62.
			const string digits = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ" + "abcdefghijklmnopqrstuvwxyz";
			var @base = digits.Length;
			var index = 63;
			var workingValue = Math.Abs(fromId);
			var buffer = new char[64];

			// Digits are written right to left from the end of the 64-char buffer. A long has at
			// most 11 base-62 digits, so the two prefix characters always fit. A value of 63 gives
			// digits "11" and the result "U-11"; zero writes no digits and gives "U-".
			while (workingValue != 0)
			{
				var digit = (int)(workingValue % @base);
				buffer[index--] = digits[digit];
				workingValue /= @base;
			}

			buffer[index--] = '-';
			buffer[index--] = 'U';

			// Returns only the filled tail of the buffer, starting at the last character written.
			return new string(buffer, index + 1, 64 - index - 1);
		}

		/// <summary>
		/// Converts PlotColor instance to SVG color string representation.
		/// </summary>
		/// <param name="color">The color to be converted.</param>
		/// <param name="includeAlpha">false to ignore alpha component (if is exists)</param>
		/// <returns>Converted SVG color string.</returns>
		private static string ConvertColor(PlotColor color, bool includeAlpha = true)
		{
			// Any alpha below 255 yields rgba with alpha scaled to 0–1 at three decimals: A=128
			// gives 0.502. Passing false drops alpha entirely, as gradient stops do.
			if (includeAlpha && color.A != 255)
			{
				return $"rgba({color.R},{color.G},{color.B},{(color.A / 255.0).ToString("F3", CultureInfo.InvariantCulture)})";
			}
			var red = color.R;
			var green = color.G;
			var blue = color.B;

			// When each channel has equal high and low nibbles, the three-digit shorthand is used:
			// (255,0,170) = 0xFF,0x00,0xAA gives "#f0a". Otherwise the six-digit form is used,
			// e.g. "#ff00ab".
			if (red >> 4 == (red & 0x0F) && 
				green >> 4 == (green & 0x0F) && 
				blue >> 4 == (blue & 0x0F))
			{
				return $"#{red & 0x0F:x1}{green & 0x0F:x1}{blue & 0x0F:x1}";
			}

			return $"#{red:x2}{green:x2}{blue:x2}";
		}
		
		/// <summary>
		/// Converts PlotFontWeight instance to SVG font-weight string representation.
		/// </summary>
		/// <param name="fontWeight">The font weight to be converted.</param>
		/// <returns>Converted SVG font-weight string.</returns>
		private static string ConvertPlotFontWeight(PlotFontWeights fontWeight)
		{
			switch (fontWeight)
			{
				case PlotFontWeights.Bold:
					return "bold";
				case PlotFontWeights.ExtraBold:
					return "bolder";
			}

			// Any other weight yields null, so no weight value is set on the element.
			return null;
		}

		/// <summary>
		/// Converts PlotFontStyle instance to SVG font-style string representation.
		/// </summary>
		/// <param name="fontStyle">The font style to be converted.</param>
		/// <returns>Converted SVG font-weight string.</returns>
		private static string ConvertPlotFontStyle(PlotFontStyles fontStyle)
		{
			// Non-regular styles use the enum member name in lower case, which must match an SVG
			// font-style keyword.
			return fontStyle == PlotFontStyles.Regular
				       ? null
				       : fontStyle.ToString().ToLowerInvariant();
		}

		/// <summary>
		/// Converts PlotTextAlignment instance to SVG text-anchor string representation.
		/// </summary>
		/// <param name="textAlignment">The text alignment to be converted.</param>
		/// <returns>Converted SVG text-anchor string.</returns>
		private static string ConvertPlotTextAlignment(PlotTextAlignment textAlignment)
		{
			switch (textAlignment)
			{
				case PlotTextAlignment.Left:
					return "start";
				case PlotTextAlignment.Center:
					return "middle";
				case PlotTextAlignment.Right:
					return "end";
			}
			// Any unlisted alignment maps to "inherit".
			return "inherit";
		}

		/// <summary>
		/// Converts PlotStringAlignment instance to SVG dy string representation.
		/// </summary>
		/// <param name="plotStringAlignment">The string alignment to be converted.</param>
		/// <returns>Converted SVG dy string.</returns>
		private static string ConvertPlotStringAlignmentToDy(PlotStringAlignment plotStringAlignment)
		{
			// dy shifts the text down from y. Any value other than Far and Center, including the
			// Near used by DrawText, gives "1em", which puts the top of the text near y. Center
			// ".3em" roughly centres it, and Far null leaves the baseline at y.
			switch (plotStringAlignment)
			{
				case PlotStringAlignment.Far:
					return null;
				case PlotStringAlignment.Center:
					return ".3em";
			}

			return "1em";
		}

		/// <summary>
		/// Apply PlotFont instance to SvgTextElement instance.
		/// </summary>
		/// <param name="element">The target SVG element.</param>
		/// <param name="font">The font.</param>
		private static void ApplyFont(SvgTextElement element, PlotFont font)
		{
			if (element == null || font == null)
				return;

			// Size is written in points with the invariant culture, so the decimal separator is
			// always '.'.
			element.FontSize = font.Size.ToString(CultureInfo.InvariantCulture) + "pt";

			if (font.Face != null)
			{
				element.FontFamily = font.Face.FontFamily;
				element.FontWeight = ConvertPlotFontWeight(font.Face.Weight);
				element.FontStyle = ConvertPlotFontStyle(font.Face.Style);
			}
		}

		/// <summary>
		/// Apply PlotColor instance to SVG drawing element.
		/// </summary>
		/// <param name="element">The target SVG element.</param>
		/// <param name="color">The color.</param>
		private static void ApplyFill(SvgDrawingElement element, PlotColor color)
		{
			if (element == null)
				return;

			element.Fill = ConvertColor(color);
		}

		/// <summary>
		/// Gets combined style declaration of SVG drawing element.
		/// </summary>
		/// <param name="element">The target SVG element.</param>
		/// <param name="clearStyleAttributes">true to clear the style attribute values of the element.</param>
		/// <param name="builder">The StringBuilder instance for combine values (can be null).</param>
		/// <returns>The combined CSS style declaration.</returns>
		private static string GetElementStyle(SvgDrawingElement element, bool clearStyleAttributes, StringBuilder builder = null)
		{
			if (element == null)
				return null;

			// A caller-supplied builder is reused across elements and cleared first.
			if (builder == null)
				builder = new StringBuilder(100);
			else
				builder.Clear();

			// With clearStyleAttributes set, the style attributes are taken off the element, so
			// they appear only in the returned declaration, e.g. "stroke:#000;stroke-width:1".
			foreach (var attribute in element.GetAttributeValues(styleAttributesOnly: true, clearStyleAttributes: clearStyleAttributes))
			{
				if (builder.Length > 0)
					builder.Append(';');
				builder.Append(attribute.Key);
				builder.Append(':');
				builder.Append(Convert.ToString(attribute.Value, CultureInfo.InvariantCulture));
			}

			// An existing Style string is put first. If no attributes follow, the result ends in a
			// bare ';'.
			if (!string.IsNullOrEmpty(element.Style))
			{
				return element.Style + ";" + builder;
			}

			return builder.ToString();
		}

		#endregion

		#region Public properties

		/// <summary>
		/// Digits after the decimal point kept by Round for every coordinate, radius and opacity
		/// written.
		/// </summary>
		public int NumberPrecision { get; set; }

		bool IPlotRender.HasAccurateTextMetrics => false;

		string IPlotRender.Id => "SVG";

		public bool UsePathsForLinesAndRects { get; set; }

		#endregion

		#region Double numbers convert and rounding

		private double Round(double value)
		{
			// Math.Round uses banker's rounding by default: 2.25 at precision 1 gives 2.2, not
			// 2.3.
			return Math.Round(value, NumberPrecision);
		}

		#endregion

		#region Private Methods for stack of SVG groups

		/// <summary>
		/// Elements drawn between PushClip and PopClip land inside the clip group.
		/// </summary>
		private void AddElement(SvgDrawingElement element)
		{
			_groupStack.Peek().Children.Add(element);
		}

		/// <summary>
		/// The group is attached to its parent before it becomes the top, so it appears in the tree
		/// even if nothing is drawn into it.
		/// </summary>
		private void PushGroup(SvgGroup group)
		{
			AddElement(group);
			_groupStack.Push(group);
		}

		private SvgGroup PopGroup()
		{
			return _groupStack.Pop();
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// The root group object is reused and keeps its transform, stroke and fill. Only its
		/// children and the other state are reset.
		/// </summary>
		public void Clear()
		{
			_uniqueIdentifier = GenerateUniqueIdentifier();
			_definitions.Clear();
			_styles.Clear();
			_rootGroup.Children.Clear();
			_groupStack.Clear();
			_groupStack.Push(_rootGroup);
			_lastGradientId = 0;
			_lastStyleId = 0;
			_lastClipPathId = 0;
		}

		/// <summary>
		/// Walks the tree depth first, moving each element's style attributes into a CSS class.
		/// Identical style strings share one class ".sN", and the element gets "sN" with the
		/// leading dot stripped while its inline Style is nulled. Find is linear, so cost grows
		/// with the number of distinct styles.
		/// </summary>
		private void ApplyStylesOptimization(IEnumerable<SvgDrawingElement> items)
		{
			if (items == null)
				return;

			var builder = new StringBuilder();
			foreach (var item in items)
			{
				var style = GetElementStyle(item, clearStyleAttributes: true, builder: builder);
				if (!string.IsNullOrEmpty(style))
				{
					SvgCssStyle cssStyle = _styles.Find(s => s.Style == style);
					if (cssStyle == null)
					{
						_lastStyleId++;
						cssStyle = new SvgCssStyle($".s{_lastStyleId}", style);
						_styles.Add(cssStyle);
					}
					item.Style = null;
					item.Class = cssStyle.Id.Substring(1);
				}
				if (item is SvgGroup group)
					ApplyStylesOptimization(group.Children);
			}
		}

		/// <summary>
		/// Concatenates the data of consecutive SvgPath siblings with equal Class into the first
		/// one and removes the rest. Unclassed paths also compare equal, because null equals null.
		/// A path whose class differs ends the current run without starting a new one; the path
		/// after it can start the next run.
		/// </summary>
		private void MergePathsOptimization(IList<SvgDrawingElement> items)
		{
			if (items == null || items.Count < 2)
				return;

			SvgPath first = null;
			var count = 0;

			var builder = new StringBuilder();
			// Iterates a snapshot because items is shortened by RemoveAt inside the loop.
			foreach (var element in items.ToArray())
			{
				var path = element as SvgPath;
				if (path != null)
				{
					if (first == null)
					{
						first = path;
						count = 1;
					}
					else if (path.Class == first.Class)
					{
						count++;
					}
					else
					{
						path = null;
					}
				}

				if (first != null && path == null)
				{
					if (count > 1)
					{
						builder.Clear();
						builder.Append(first.Data);
						// The run's other paths sit directly after first, so removing at the same
						// index k brings each next one into place. For [P1,P2,P3,R] with one
						// class, reaching R gives count 3 and k 1, and the list becomes [P1,R]
						// with P1 holding all three data strings.
						var k = items.IndexOf(first) + 1;
						for (var i = 1; i < count; i++)
						{
							builder.Append(((SvgPath) items[k]).Data);
							items.RemoveAt(k);
						}
						first.Data = builder.ToString();
					}

					first = null;
					count = 0;
				}

				// Nested groups, such as clip groups, are merged independently.
				if (element is SvgGroup group)
					MergePathsOptimization(group.Children);
			}

			// Closes a run that reaches the end of the list, which the loop never ends itself.
			if (first != null && count > 1)
			{
				builder.Clear();
				builder.Append(first.Data);
				var k = items.IndexOf(first) + 1;
				for (var i = 1; i < count; i++)
				{
					builder.Append(((SvgPath)items[k]).Data);
					items.RemoveAt(k);
				}
				first.Data = builder.ToString();
			}
		}
		
		/// <summary>
		/// Wraps each run of three or more consecutive siblings sharing a non-null class in a new
		/// group that carries the class, and clears the members' own class. Runs of one or two are
		/// left alone: [a,a,a,b] becomes [g(a){a,a,a},b], while [a,a,b] is unchanged.
		/// </summary>
		private void ApplyStyleGroupOptimization(IList<SvgDrawingElement> items)
		{
			if (items == null || items.Count < 2)
				return;

			var group = new SvgGroup();
			// Seeding lastClass with the first item's class lets that item start the first run in
			// the first branch.
			var lastClass = items[0].Class;

			foreach (var item in items.ToArray())
			{
				if (lastClass != null && item.Class == lastClass)
				{
					group.Children.Add(item);
				}
				else
				{
					if (group.Children.Count > 2)
					{
						group.Class = lastClass;

						// Members are consecutive from the first child's index, so repeated
						// RemoveAt there removes exactly the run before the group is inserted in
						// its place.
						var index = items.IndexOf(group.Children[0]);
						foreach (var temp in group.Children)
						{
							temp.Class = null;
							items.RemoveAt(index);
						}

						items.Insert(index, group);

						// A fresh group is needed because the old one is now part of the tree; for
						// short runs the same group is cleared and reused.
						group = new SvgGroup();
					}
					else
					{
						group.Children.Clear();
					}

					lastClass = item.Class;
					group.Children.Add(item);
				}

				if (item is SvgGroup g)
					ApplyStyleGroupOptimization(g.Children);
			}

			if (group.Children.Count > 2)
			{
				group.Class = lastClass;

				var index = items.IndexOf(group.Children[0]);
				foreach (var temp in group.Children)
				{
					temp.Class = null;
					items.RemoveAt(index);
				}

				items.Insert(index, group);
			}
		}

		/// <summary>
		/// Order matters: merging and grouping compare the Class values that
		/// ApplyStylesOptimization assigns. The root group's own style attributes become its inline
		/// Style rather than a class.
		/// </summary>
		public void Optimize(bool mergePaths = true, bool createStyleGroups = true)
		{
			_rootGroup.Style = GetElementStyle(_rootGroup, clearStyleAttributes: true);
			ApplyStylesOptimization(_rootGroup.Children);
			if (mergePaths)
				MergePathsOptimization(_rootGroup.Children);
			if (createStyleGroups)
				ApplyStyleGroupOptimization(_rootGroup.Children);
		}

		public SvgData GetSvgData()
		{
			return new SvgData(_width, _height, _definitions, _styles, _rootGroup, _uniqueIdentifier);
		}

		#endregion

		#region Code snippets for decorating SvgRender object

		#region Linear gradient (brush) creation

		private SvgLinearGradient CreateLinearGradient(PlotColor firstColor, PlotColor secondColor, double angle)
		{
			// ConvertColor is called without alpha for the stops, so transparency goes into the
			// stop opacity instead, and is omitted when the color is opaque.
			var firstOpacity = new Opacity(this, firstColor);
			var secondOpacity = new Opacity(this, secondColor);
			// Ids look like "<identifier>-LG1", numbered by the pre-incremented counter.
			return new SvgLinearGradient(
				$"{_uniqueIdentifier}-LG{++_lastGradientId}",
				angle,
				new SvgGradientStop { Offset = "0%", Color = ConvertColor(firstColor, false), Opacity = firstOpacity.IsOpaque ? null : firstOpacity.Level },
				new SvgGradientStop { Offset = "100%", Color = ConvertColor(secondColor, false), Opacity = secondOpacity.IsOpaque ? null : secondOpacity.Level }
			);
		}

		#endregion
		#region Drawing methods

		/// <summary>
		/// Solid brushes become a color string. Each call with a linear gradient brush adds a new
		/// definition, even for an identical brush, and returns a url(#id) reference to it. Other
		/// brush types give null.
		/// </summary>
		private string ConvertBrush(PlotBrush brush)
		{
			if (brush is PlotSolidColorBrush s)
			{
				return ConvertColor(s.Color);
			}
			else if (brush is PlotLinearGradientBrush l)
			{
				var gradient = CreateLinearGradient(l.Color, l.GradientColor, l.Angle);
				
				_definitions.Add(gradient);

				return $"url(#{gradient.Id})";
			}

			return null;
		}

		private void ApplyStroke(SvgDrawingElement element, IPlotPen pen)
		{
			if (element == null || pen == null)
				return;

			if (pen.Brush != null)
			{
				element.Stroke = ConvertBrush(pen.Brush);
			}
			// Width is set even when the pen has no brush.
			element.StrokeWidth = pen.Width;
			if (pen.DashStyle == null)
				return;

			// create stroke-dasharray
			var offset = pen.DashStyle.Offset;
			var dash = pen.DashStyle.Dashes;
			// A zero offset becomes null, so no offset value is set.
			element.StrokeDashOffset = offset == 0 ? null : (double?)offset;
			if (dash == null || dash.Length == 0)
			{
				element.StrokeDashArray = null;
			}
			else
			{
				// Even-indexed entries (dashes) are lengthened by 2 while odd ones (gaps) are
				// kept: Dashes [4,2] gives "6,2".
				element.StrokeDashArray = string.Join(",", dash.Select((v, i) => ((i & 1) == 0 ? v + 2 : v).ToString(CultureInfo.InvariantCulture)));
			}
		}

		private void ApplyFill(SvgDrawingElement element, PlotBrush brush)
		{
			if (element == null)
				return;

			// A null brush sets Fill to null rather than a color.
			element.Fill = brush == null ? null : ConvertBrush(brush);
		}

		/// <summary>
		/// Writes a command letter and rounded coordinates: 'L' with 10.04, 3.96 at precision 1
		/// gives "L10,4".
		/// </summary>
		private void AppendPointPathData(StringBuilder builder, char commandChar, double x, double y)
		{
			builder.Append(commandChar);
			builder.Append(Round(x).ToString(CultureInfo.InvariantCulture));
			builder.Append(',');
			builder.Append(Round(y).ToString(CultureInfo.InvariantCulture));
		}

		private void AppendLinePathData(StringBuilder builder, PlotPoint startPoint, PlotPoint endPoint)
		{
			// Zero-length lines add no data; the comparison uses unrounded coordinates.
			if (startPoint.X == endPoint.X && startPoint.Y == endPoint.Y)
				return;
			AppendPointPathData(builder, 'M', startPoint.X, startPoint.Y);
			AppendPointPathData(builder, 'L', endPoint.X, endPoint.Y);
		}

		private void AppendRectanglePathData(StringBuilder builder, PlotRectangle rectangle)
		{
			// Right and bottom edges come from rounding X+Width and Y+Height, so a rectangle
			// ending where the next begins shares the same rounded edge value. A rectangle that
			// rounds down to a single point adds no data.
			var x1 = Round(rectangle.X);
			var x2 = Round(rectangle.X + rectangle.Width);
			var y1 = Round(rectangle.Y);
			var y2 = Round(rectangle.Y + rectangle.Height);
			if (x1 == x2 && y1 == y2)
				return;
			AppendPointPathData(builder, 'M', x1, y1);
			AppendPointPathData(builder, 'L', x2, y1);
			AppendPointPathData(builder, 'L', x2, y2);
			AppendPointPathData(builder, 'L', x1, y2);
			builder.Append('Z');
		}

		private void AppendRectanglePathData(StringBuilder builder, PlotRectangleExact rectangle)
		{
			// Same outline as the PlotRectangle overload, for the exact rectangle type.
			var x1 = Round(rectangle.X);
			var x2 = Round(rectangle.X + rectangle.Width);
			var y1 = Round(rectangle.Y);
			var y2 = Round(rectangle.Y + rectangle.Height);
			if (x1 == x2 && y1 == y2)
				return;
			AppendPointPathData(builder, 'M', x1, y1);
			AppendPointPathData(builder, 'L', x2, y1);
			AppendPointPathData(builder, 'L', x2, y2);
			AppendPointPathData(builder, 'L', x1, y2);
			builder.Append('Z');
		}

		private string ConvertPlotPathGeometry(PlotPathGeometry pathGeometry)
		{
			if (pathGeometry == null)
				return null;

			var builder = new StringBuilder();

			// Each figure starts with an M at its start point. Only PlotLineSegment segments are
			// emitted, with L for drawn lines and M for moves, and closed figures end with Z.
			foreach (var figure in pathGeometry.Figures)
			{
				var startPoint = figure.StartPoint;
				AppendPointPathData(builder, 'M', startPoint.X, startPoint.Y);

				foreach (var segmentLine in figure.Segments.OfType<PlotLineSegment>())
				{
					var point = segmentLine.PathPoint;
					if (segmentLine.IsLine)
					{ 
						AppendPointPathData(builder, 'L', point.X, point.Y);
					}
					else
					{
						AppendPointPathData(builder, 'M', point.X, point.Y);
					}
				}
				
				if (figure.IsClosed)
				{
					builder.Append("Z");
				}
			}

			return builder.ToString();
		}

		/// <summary>
		/// With paths off, the rect element rounds width and height directly, so its far edges can
		/// differ by one rounding step from the path form.
		/// </summary>
		private SvgDrawingElement CreateRectangleDrawingElement(PlotRectangle rectangle)
		{
			if (UsePathsForLinesAndRects)
			{
				var builder = new StringBuilder();
				AppendRectanglePathData(builder, rectangle);
				return new SvgPath
				{
					Data = builder.ToString()
				};
			}

			return new SvgRectangle(Round(rectangle.X), Round(rectangle.Y), Round(rectangle.Width), Round(rectangle.Height));
		}

		private SvgDrawingElement CreateRectangleDrawingElement(PlotRectangleExact rectangle)
		{
			if (UsePathsForLinesAndRects)
			{
				var builder = new StringBuilder();
				AppendRectanglePathData(builder, rectangle);
				return new SvgPath
				{
					Data = builder.ToString()
				};
			}

			return new SvgRectangle(Round(rectangle.X), Round(rectangle.Y), Round(rectangle.Width), Round(rectangle.Height));
		}

		public void DrawGradientRectangle(PlotColor firstColor, PlotColor secondColor, PlotLinearGradientMode gradientMode, PlotRectangle rectangle)
		{
			var angle = 0.0;
			// Vertical maps to 90 degrees and Diagonal to 45; any other mode keeps 0.
			switch (gradientMode)
			{
				case PlotLinearGradientMode.Vertical:
					angle = 90;
					break;
				case PlotLinearGradientMode.Diagonal:
					angle = 45;
					break;
			}
			var brush = new PlotLinearGradientBrush(firstColor, secondColor, (int)angle);
			var element = CreateRectangleDrawingElement(rectangle);
			this.ApplyFill(element, brush);
			AddElement(element);
		}

		public void DrawFilledRectangle(PlotColor fillColor, PlotRectangle rectangle)
		{
			var element = CreateRectangleDrawingElement(rectangle);
			ApplyFill(element, fillColor);
			AddElement(element);
		}

		/// <summary>
		/// Private overload for exact rectangles, used by DrawRectangleExact.
		/// </summary>
		private void DrawFilledRectangle(PlotColor fillColor, PlotRectangleExact rectangle)
		{
			var element = CreateRectangleDrawingElement(rectangle);
			ApplyFill(element, fillColor);
			AddElement(element);
		}

		public void DrawPng(byte[] imageData, PlotRectangle rect)
		{
			// Position and size are passed unrounded, and the image bytes are handed to the
			// element as given.
			var imageElement = new SvgPngImage(rect.X, rect.Y, rect.Width, rect.Height, imageData);
			AddElement(imageElement);
		}

		public PlotSize MeasureRotatedString(string text, PlotFont font, float angle, PlotStringFormat format)
		{
			// The string format is not used; the provider is asked for the rotated, non-exact
			// measure.
			return _textMetricProvider.MeasureString(text, font, angle, false);
		}

		public void DrawLine(IPlotPen pen, PlotPoint first, PlotPoint second)
		{
			if (first.X == second.X && first.Y == second.Y)
				return;

			SvgDrawingElement element;

			if (UsePathsForLinesAndRects)
			{
				// Actually, instead "path", may be used "line" element. For this case, it's 
				// better to use "path" instead "line", because optimizer can create a group of "path" elements.
				var builder = new StringBuilder();
				AppendLinePathData(builder, first, second);
				element = new SvgPath
				{
					Data = builder.ToString()
				};
			}
			else
			{
				element = new SvgLine(Round(first.X), Round(first.Y), Round(second.X), Round(second.Y));
			}

			ApplyStroke(element, pen);
			AddElement(element);
		}

		/// <summary>
		/// All lines go into one path element. Zero-length lines are skipped, and if all are
		/// skipped nothing is added.
		/// </summary>
		public void DrawLines(IPlotPen pen, PlotLine[] lines)
		{
			var builder = new StringBuilder(100);
			foreach (var line in lines)
			{
				AppendLinePathData(builder, line.From, line.To);
			}
			if (builder.Length > 0)
			{
				var path = new SvgPath { Data = builder.ToString() };
				ApplyStroke(path, pen);
				AddElement(path);
			}
		}

		public void DrawPathGeometry(PlotBrush brush, IPlotPen pen, PlotPathGeometry path)
		{
			// A null geometry gives null path data.
			var data = ConvertPlotPathGeometry(path);
			var element = new SvgPath { Data = data };
			this.ApplyFill(element, brush);
			ApplyStroke(element, pen);
			AddElement(element);
		}

		public void DrawRotatedString(string text, PlotFont font, float angle, float x, float y, PlotBrush brush, PlotStringFormat format)
		{
			// Null, empty and whitespace-only text adds no element.
			if (string.IsNullOrWhiteSpace(text))
			{
				return;
			}

			var x1 = Round(x);
			var y1 = Round(y);

			var textAnchor = ConvertPlotTextAlignment(format.Alignment);
			var dy = ConvertPlotStringAlignmentToDy(format.LineAlignment);

			var element = new SvgText { X = x1, Y = y1, TextAnchor = textAnchor, Dy = dy };
			ApplyFont(element, font);
			ApplyFill(element, brush);

			if (angle != 0)
			{
				// Rotates about the anchor point in degrees, rounded to NumberPrecision.
				element.Transform = FormattableString.Invariant($"rotate({Round(angle)} {Round(x)} {Round(y)})");
			}

			if (font.UseAlternateSubAndSuperScripts)
			{
				// One normal region means plain text. Otherwise each region becomes a span, and
				// sub- or superscript spans get a shift and 75% of the font size rounded to two
				// decimals: 10pt gives 7.5pt.
				var regions = SubAndSuperScriptConverter.Regions(text);
				if (regions.Count == 1 && regions[0].DetectedStyle == TextSectionStyle.Normal)
				{
					element.Text = text;
				}
				else
				{
					var fontSize = FormattableString.Invariant($"{Math.Round(font.Size * 0.75, 2)}pt");
					foreach (var region in regions)
					{
						var span = new SvgTextSpan {Text = region.PlainText};
						switch (region.DetectedStyle)
						{
							case TextSectionStyle.Subscript:
								span.BaselineShift = SubscriptShift;
								span.FontSize = fontSize;
								break;
							case TextSectionStyle.Superscript:
								span.BaselineShift = SuperscriptShift;
								span.FontSize = fontSize;
								break;
						}

						element.Children.Add(span);
					}
				}
			}
			else
			{
				element.Text = text;
			}

			AddElement(element);
		}

		public void DrawFastFigure(PlotBrush brush, IPlotPen pen, PlotPoint[] points, int validPoints, bool strokeAsBrush, bool closeFigure = false)
		{
			var builder = new StringBuilder();
			// Only the first validPoints entries are used, so the array may be larger than the
			// figure.
			AppendPointPathData(builder, 'M', points[0].X, points[0].Y);
			for (var i = 1; i < validPoints; i++)
			{
				var temp = points[i];
				AppendPointPathData(builder, 'L', temp.X, temp.Y);
			}
			// A filled or explicitly closed figure ends with Z.
			if (brush != null|| closeFigure) builder.Append('Z');
			var element = new SvgPath
			{
				Data = builder.ToString()
			};
			ApplyStroke(element, pen);
			ApplyFill(element, brush);
			// With no pen, strokeAsBrush outlines the figure with its own brush at width 1. For a
			// gradient brush, ConvertBrush adds a second gradient definition.
			if (strokeAsBrush && brush != null && pen == null)
			{
				element.Stroke = ConvertBrush(brush);
				element.StrokeWidth = 1;
			}
			AddElement(element);
		}

		/// <summary>
		/// Same as the IPlotPen overload; IRenderPen is accepted wherever IPlotPen is expected.
		/// </summary>
		public void DrawFastFigure(PlotBrush brush, IRenderPen pen, PlotPoint[] points, int validPoints, bool strokeAsBrush, bool closeFigure = false)
		{
			var builder = new StringBuilder();
			AppendPointPathData(builder, 'M', points[0].X, points[0].Y);
			for (var i = 1; i < validPoints; i++)
			{
				var temp = points[i];
				AppendPointPathData(builder, 'L', temp.X, temp.Y);
			}
			if (brush != null || closeFigure) builder.Append('Z');
			var element = new SvgPath
			{
				Data = builder.ToString()
			};
			ApplyStroke(element, pen);
			ApplyFill(element, brush);
			if (strokeAsBrush && brush != null && pen == null)
			{
				element.Stroke = ConvertBrush(brush);
				element.StrokeWidth = 1;
			}
			AddElement(element);
		}

		public void DrawRectangle(PlotBrush brush, IPlotPen pen, PlotRectangle rectangle)
		{
			var element = CreateRectangleDrawingElement(rectangle);
			ApplyStroke(element, pen);
			ApplyFill(element, brush);
			AddElement(element);
		}

		/// <summary>
		/// Stroke and fill become two elements, with the stroke drawn first and the fill added
		/// after it. Only solid brushes are filled; other brush types draw no fill.
		/// </summary>
		public void DrawRectangleExact(PlotBrush brush, IPlotPen pen, PlotRectangleExact rect)
		{
			if (pen != null)
			{
				var element = CreateRectangleDrawingElement(rect);
				ApplyStroke(element, pen);
				AddElement(element);
			}

			if (brush != null)
			{
				if (brush is PlotSolidColorBrush b)
				{
					DrawFilledRectangle(b.Color, rect);
				}
			}
		}

		public void DrawEllipse(PlotBrush brush, IRenderPen pen, PlotPoint point, double horizontalAxis, double verticalAxis)
		{
			var radiusX = Round(horizontalAxis / 2);
			var radiusY = Round(verticalAxis / 2);
			SvgDrawingElement element;
			// Axes are diameters. When the rounded radii match, a circle is emitted: 10 and 10.02
			// give 5.0 and 5.0 at precision 1.
			if (radiusX == radiusY)
			{
				element = new SvgCircle { CenterX = Round(point.X), CenterY = Round(point.Y), Radius = radiusX };
			}
			else
			{
				element = new SvgEllipse { CenterX = Round(point.X), CenterY = Round(point.Y), RadiusX = Round(horizontalAxis / 2), RadiusY = Round(verticalAxis / 2) };
			}
			ApplyStroke(element, pen);
			ApplyFill(element, brush);
			AddElement(element);
		}

		public void DrawText(string text, PlotFont font, PlotBrush textBrush, double x, double y)
		{
			// Near line alignment yields dy "1em", so y marks the top of the text.
			DrawRotatedString(text, font, 0, (float)x, (float)y, textBrush, new PlotStringFormat { Alignment = PlotTextAlignment.Left, LineAlignment = PlotStringAlignment.Near });
		}

		public void PushClip(PlotRectangle clipGeometry)
		{
			// Ids look like "<identifier>-CP1". The rectangle is stored as a definition, and a
			// group referencing it becomes the new top.
			var clipPathId = _uniqueIdentifier + "-CP" + (++_lastClipPathId);

			var clipPath = new SvgClipPath(new SvgRectangle { X = Round(clipGeometry.X), Y = Round(clipGeometry.Y), Width = Round(clipGeometry.Width), Height = Round(clipGeometry.Height) })
			{
				Id = clipPathId
			};
			_definitions.Add(clipPath);

			var clipGroup = new SvgGroup { ClipPath = "url(#" + clipPathId + ")" };

			PushGroup(clipGroup);
		}

		public void PopClip()
		{
			// The popped group stays in its parent's children; only later elements stop going into
			// it.
			PopGroup();
		}

		public PlotSize MeasureStringExact(string text, PlotFont font)
		{
			return _textMetricProvider.MeasureString(text, font, 0, true);
		}

		public void DrawText(string text, PlotFont font, PlotBrush textBrush, int x, int y, PlotTextAlignment alignment)
		{
			DrawRotatedString(text, font, 0, x, y, textBrush, new PlotStringFormat { Alignment = alignment, LineAlignment = PlotStringAlignment.Near });
		}

		/// <summary>
		/// Smoothing, interpolation and sharp-line requests have no effect on the SVG output.
		/// </summary>
		public void PushSmooth()
		{
		}

		public void PopSmooth()
		{
		}

		public void PushInterpolation(bool smooth)
		{
		}

		public void PopInterpolation()
		{
		}

		public IRenderPen CreatePen(IPlotPen pen)
		{
			return new RenderPen(pen);
		}

		public void DrawLine(IRenderPen pen, PlotPoint first, PlotPoint second)
		{
			// The cast selects the IPlotPen overload; without it this call would resolve to
			// itself.
			DrawLine((IPlotPen)pen, first, second);
		}

		public void DrawRectangle(PlotBrush brush, IRenderPen pen, PlotRectangle rect)
		{
			this.DrawRectangle(brush, (IPlotPen)pen, rect);
		}

		public bool ApplyWpfRenderFixes => false;

		public void PushSharpLineFix()
		{
		}

		public void PopSharpLineFix()
		{
		}

		#endregion

		/// <summary>
		/// Level is the alpha scaled to 0–1 and rounded with the render's NumberPrecision: A=128
		/// gives 0.5 at precision 1.
		/// </summary>
		private record Opacity
		{
			public Opacity(SvgRender render, PlotColor color)
			{
				var opaque = color.A;
				IsOpaque = opaque == 255;
				Level = render.Round(opaque / 255D);
			}

			public double Level { get; }
			public bool IsOpaque { get; }
		}

		/// <summary>
		/// Forwards pen properties to the wrapped pen. A null pen gives a null brush and dash style
		/// and zero width, and Dispose does nothing.
		/// </summary>
		private class RenderPen : IRenderPen
		{
			private readonly IPlotPen _pen;

			public RenderPen(IPlotPen pen)
			{
				_pen = pen;
			}

			#region Implementation of IPlotPen

			public PlotBrush Brush => _pen?.Brush;

			public double Width => _pen?.Width ?? 0;

			public PlotDashStyle DashStyle => _pen?.DashStyle;

			#endregion

			#region Implementation of IDisposable

			public void Dispose()
			{
			}

			#endregion
		}
		#endregion
	}
}
