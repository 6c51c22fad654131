/*
 * Reads the XPS zip package, follows its relationship and sequence parts down to the first fixed
 * page, then walks that page's element tree and writes a matching SVG element tree to the output
 * stream. AddElement is the recursive step: it maps one element, then applies the shared
 * transform, opacity and clip handling. Clips are collected in a single defs element that is
 * passed down the whole walk. Path geometry and brush colours are rewritten into SVG syntax by the
 * Geometry, Figure, Brush and ParseColor helpers.
 */
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Welveza.Windows;

/// <summary>
/// Converts the first fixed page of an XPS document (a zip package of XAML parts) to SVG: canvases
/// become groups, paths stay paths and glyph runs become text, with their transforms, clips,
/// solid brushes and opacities. Image and visual brushes are not drawn.
/// </summary>
public static class XpsToSvgConverter
{
    private static readonly XNamespace Svg = "http://www.w3.org/2000/svg";

    public static async Task ConvertFile(string xpsPath, string svgPath)
    {
        await using var input = File.OpenRead(xpsPath);
        await using var output = File.Create(svgPath);
        await ConvertStream(input, output);
    }

    /// <summary>
    /// Runs synchronously and returns a completed task; the zip and the writer leave both caller
    /// streams open.
    /// </summary>
    public static Task ConvertStream(Stream xps, Stream svg)
    {
        using var package = new ZipArchive(xps, ZipArchiveMode.Read, leaveOpen: true);
        var page = LoadFirstPage(package);
        // A page without Width or Height gets "0", which also goes into the viewBox.
        var width = (string?)page.Attribute("Width") ?? "0";
        var height = (string?)page.Attribute("Height") ?? "0";
        var defs = new XElement(Svg + "defs");
        var root = new XElement(Svg + "svg", new XAttribute("width", width), new XAttribute("height", height),
            new XAttribute("viewBox", $"0 0 {width} {height}"), defs);
        foreach (var child in page.Elements())
        {
            AddElement(root, child, defs);
        }

        // UTF-8 without a byte order mark.
        using var writer = XmlWriter.Create(svg, new XmlWriterSettings { Encoding = new UTF8Encoding(false), CloseOutput = false });
        new XDocument(root).Save(writer);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Follows the package: root relationships, fixed document sequence, first document, first page.
    /// </summary>
    private static XElement LoadFirstPage(ZipArchive package)
    {
        // The root relationship whose Type ends in "/fixedrepresentation" names the fixed document
        // sequence; First throws if there is none.
        var sequence = Resolve("/", Load(package, "/_rels/.rels").Root!.Elements()
            .First(r => ((string?)r.Attribute("Type"))?.EndsWith("/fixedrepresentation") == true)
            .Attribute("Target")!.Value);
        // Each Source is resolved against the part that contains it.
        var document = Resolve(sequence, FirstSource(Load(package, sequence)));
        var page = Resolve(document, FirstSource(Load(package, document)));
        return Load(package, page).Root!;
    }

    private static string FirstSource(XDocument part) =>
        part.Root!.Descendants().First(e => e.Attribute("Source") is not null).Attribute("Source")!.Value;

    /// <summary>
    /// Puts the part path under an absolute URI so relative targets resolve like URLs, e.g. base
    /// "/Documents/1/FixedDoc.fdoc" and target "Pages/1.fpage" give "/Documents/1/Pages/1.fpage".
    /// </summary>
    private static string Resolve(string basePart, string target) =>
        Uri.UnescapeDataString(new Uri(new Uri("http://xps" + basePart), target).AbsolutePath);

    private static XDocument Load(ZipArchive package, string part)
    {
        // Entry names are unescaped and compared without the leading slash, ignoring case; a
        // missing part makes First throw.
        var entry = package.Entries.First(e =>
            string.Equals(Uri.UnescapeDataString(e.FullName), part.TrimStart('/'), StringComparison.OrdinalIgnoreCase));
        using var stream = entry.Open();
        return XDocument.Load(stream);
    }

    private static void AddElement(XElement parent, XElement element, XElement defs)
    {
        var name = element.Name.LocalName;
        // Any other element, together with its children, is left out of the SVG.
        var svg = name switch
        {
            "Canvas" => new XElement(Svg + "g"),
            "Path" => PathElement(element),
            "Glyphs" => TextElement(element),
            _ => null
        };
        if (svg is null)
        {
            return;
        }

        SetAttribute(svg, "transform", Transform(element));
        SetAttribute(svg, "opacity", (string?)element.Attribute("Opacity"));
        var (clip, clipRule) = Geometry(element, "Clip");
        if (clip is not null)
        {
            // Every child of defs is a clipPath added here, so ids run clip0, clip1 and so on, and
            // each is unique.
            var id = $"clip{defs.Elements().Count()}";
            defs.Add(new XElement(Svg + "clipPath", new XAttribute("id", id),
                new XElement(Svg + "path", new XAttribute("d", clip), new XAttribute("clip-rule", clipRule))));
            svg.SetAttributeValue("clip-path", $"url(#{id})");
        }

        parent.Add(svg);
        // Only canvases recurse, and their children are added inside the new group.
        if (name == "Canvas")
        {
            foreach (var child in element.Elements())
            {
                AddElement(svg, child, defs);
            }
        }
    }

    private static XElement? PathElement(XElement path)
    {
        var (data, fillRule) = Geometry(path, "Data");
        if (data is null)
        {
            return null;
        }

        var svg = new XElement(Svg + "path", new XAttribute("d", data), new XAttribute("fill-rule", fillRule));
        SetPaint(svg, "fill", Brush(path, "Fill"));
        SetPaint(svg, "stroke", Brush(path, "Stroke"));
        SetAttribute(svg, "stroke-width", (string?)path.Attribute("StrokeThickness"));
        return svg;
    }

    private static XElement? TextElement(XElement glyphs)
    {
        var text = (string?)glyphs.Attribute("UnicodeString");
        // A leading "{}" is the XAML escape that stops the rest being read as a markup extension.
        if (text?.StartsWith("{}") == true)
        {
            text = text[2..];
        }

        if (string.IsNullOrEmpty(text))
        {
            return null;
        }

        var svg = new XElement(Svg + "text",
            new XAttribute("x", (string?)glyphs.Attribute("OriginX") ?? "0"),
            new XAttribute("y", (string?)glyphs.Attribute("OriginY") ?? "0"),
            new XAttribute("font-size", (string?)glyphs.Attribute("FontRenderingEmSize") ?? "0"),
            text);
        SetPaint(svg, "fill", Brush(glyphs, "Fill"));
        return svg;
    }

    /// <summary>
    /// A property given inline or as a property element (e.g. Path.Data), or null.
    /// </summary>
    private static XElement? PropertyElement(XElement element, string property) =>
        element.Element(element.Name.Namespace + $"{element.Name.LocalName}.{property}")?.Elements().FirstOrDefault();

    /// <summary>
    /// Path data in SVG syntax and its fill rule. XPS's abbreviated syntax is SVG's plus a leading
    /// F0 (even-odd, the default) or F1 (non-zero).
    /// </summary>
    private static (string? Data, string FillRule) Geometry(XElement element, string property)
    {
        // Even-odd holds unless the geometry or an F1 prefix says otherwise.
        var fillRule = "evenodd";
        var value = (string?)element.Attribute(property);
        var geometry = PropertyElement(element, property);
        if (value is null && geometry is not null)
        {
            if ((string?)geometry.Attribute("FillRule") == "NonZero")
            {
                fillRule = "nonzero";
            }

            value = (string?)geometry.Attribute("Figures")
                ?? string.Join(" ", geometry.Elements().Where(f => f.Name.LocalName == "PathFigure").Select(Figure));
        }

        value = value?.Trim();
        // A value starting with '{' is a markup extension reference, which is not resolved, so the
        // element is dropped.
        if (string.IsNullOrEmpty(value) || value.StartsWith('{'))
        {
            return (null, fillRule);
        }

        // E.g. "F1 M0,0 L10,0" gives "nonzero" and "M0,0 L10,0".
        if (value.StartsWith('F'))
        {
            fillRule = value[1] == '1' ? "nonzero" : "evenodd";
            value = value[2..].Trim();
        }

        return (value, fillRule);
    }

    private static string Figure(XElement figure)
    {
        // E.g. StartPoint "0,0", a PolyLineSegment with Points "10,0 10,10" and IsClosed "true"
        // give "M0,0 L10,0 10,10 Z"; an ArcSegment becomes A with size, rotation, large-arc and
        // sweep flags and end point.
        var text = new StringBuilder($"M{(string?)figure.Attribute("StartPoint")}");
        foreach (var segment in figure.Elements())
        {
            var points = (string?)segment.Attribute("Points");
            text.Append(segment.Name.LocalName switch
            {
                "PolyLineSegment" => $" L{points}",
                "PolyBezierSegment" => $" C{points}",
                "PolyQuadraticBezierSegment" => $" Q{points}",
                "ArcSegment" => $" A{(string?)segment.Attribute("Size")} {(string?)segment.Attribute("RotationAngle")}" +
                                $" {(IsTrue(segment.Attribute("IsLargeArc")) ? 1 : 0)} {((string?)segment.Attribute("SweepDirection") == "Clockwise" ? 1 : 0)}" +
                                $" {(string?)segment.Attribute("Point")}",
                _ => ""
            });
        }

        return IsTrue(figure.Attribute("IsClosed")) ? text.Append(" Z").ToString() : text.ToString();
    }

    private static bool IsTrue(XAttribute? attribute) => string.Equals((string?)attribute, "true", StringComparison.OrdinalIgnoreCase);

    private static string? Transform(XElement element)
    {
        var matrix = (string?)element.Attribute("RenderTransform")
            ?? (string?)PropertyElement(element, "RenderTransform")?.Attribute("Matrix");
        // E.g. "1,0,0,1,10,20" becomes "matrix(1 0 0 1 10 20)".
        return matrix is null || matrix.StartsWith('{') ? null : $"matrix({matrix.Replace(',', ' ')})";
    }

    /// <summary>
    /// The colour and opacity of a solid brush (of a gradient's first stop); null when there is none.
    /// </summary>
    private static (string Color, double Opacity)? Brush(XElement element, string property)
    {
        var value = (string?)element.Attribute(property);
        // An inline colour has no brush opacity of its own, so only its alpha counts.
        var opacity = 1.0;
        if (value is null)
        {
            var brush = PropertyElement(element, property);
            value = (string?)brush?.Attribute("Color")
                ?? (string?)brush?.Descendants().FirstOrDefault(s => s.Name.LocalName == "GradientStop")?.Attribute("Color");
            if (value is null)
            {
                return null;
            }

            // The brush's Opacity multiplies the colour's alpha.
            opacity = double.Parse((string?)brush!.Attribute("Opacity") ?? "1", CultureInfo.InvariantCulture);
        }

        var (color, alpha) = ParseColor(value.Trim());
        return (color, alpha * opacity);
    }

    /// <summary>
    /// #RRGGBB, #AARRGGBB or scRGB (sc#A,R,G,B in linear light) as an sRGB hex colour and an alpha.
    /// </summary>
    private static (string Color, double Alpha) ParseColor(string value)
    {
        if (value.StartsWith("sc#"))
        {
            var c = value[3..].Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            // The last three values are R, G and B; e.g. "sc#0.5,1,0,0" gives "#FF0000" with alpha
            // 0.5, and three values give alpha 1.
            return ($"#{ToSrgb(c[^3]):X2}{ToSrgb(c[^2]):X2}{ToSrgb(c[^1]):X2}", c.Length == 4 ? c[0] : 1);
        }

        if (!value.StartsWith('#'))
        {
            // Anything that is neither scRGB nor hex becomes opaque black.
            return ("#000000", 1);
        }

        var hex = value[1..];
        // E.g. "#80FF0000" gives "#FF0000" and alpha 128 / 255, about 0.502.
        return ("#" + hex[^6..], hex.Length == 8 ? Convert.ToInt32(hex[..2], 16) / 255.0 : 1);
    }

    private static int ToSrgb(double linear)
    {
        var c = Math.Clamp(linear, 0, 1);
        // The sRGB transfer curve: 0.5 linear gives 255 * 0.7354, rounded to 188.
        return (int)Math.Round(255 * (c <= 0.0031308 ? 12.92 * c : 1.055 * Math.Pow(c, 1 / 2.4) - 0.055));
    }

    private static void SetPaint(XElement svg, string name, (string Color, double Opacity)? paint)
    {
        // With no brush the paint is written as "none", so SVG's default black fill is not used.
        svg.SetAttributeValue(name, paint?.Color ?? "none");
        if (paint is { Opacity: < 1 })
        {
            svg.SetAttributeValue(name + "-opacity", paint.Value.Opacity.ToString(CultureInfo.InvariantCulture));
        }
    }

    private static void SetAttribute(XElement svg, string name, string? value)
    {
        if (value is not null)
        {
            svg.SetAttributeValue(name, value);
        }
    }
}
