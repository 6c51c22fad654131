/*
 * Exports a SciChartSurface to an image file or to the clipboard, optionally with temporary X/Y
 * visible ranges and with major bands and grid lines hidden. The public overloads take either an
 * explicit output path or ask for one through a save dialog, then hand a delegate that does the
 * actual write to the shared routines. Those routines save the axes' current ranges and band
 * settings, apply the temporary ones, await the delegate, and write the saved values back. PNG,
 * BMP and JPEG are written by SciChart directly; SVG is produced by exporting XPS and converting
 * it with XpsToSvgConverter.
 */
using Microsoft.Win32;
using Welveza.Windows;
using SciChart.Charting;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Core.Extensions;
using SciChart.Data.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Welveza.SpectralViewing;

public static class SpectralViewingUtility
{
    /// <summary>
    /// Writes to the given path with an explicit band choice: false hides major bands and grid
    /// lines for the export only.
    /// </summary>
    public static async Task ExportToFile(this SciChartSurface surface,
        string outputPath,
        bool includeBandsAndGridLines,
        DoubleRange? xRange = null,
        DoubleRange? yRange = null,
        bool useXamlRenderSurface = true)
    {
        await ExportSciChartSurface(surface, 
            outputPath, 
            includeBandsAndGridLines, 
            xRange, 
            yRange, 
            useXamlRenderSurface);
    }

    /// <summary>
    /// Writes to the given path without a band choice, so band and grid line settings are never
    /// read or changed.
    /// </summary>
    public static async Task ExportToFile(this SciChartSurface surface, 
        string outputPath,
        DoubleRange? xRange = null,
        DoubleRange? yRange = null,
        bool useXamlRenderSurface = true)
    {
        await ExportSciChartSurface(surface,
            outputPath,
            xRange,
            yRange,
            useXamlRenderSurface);
    }

    public static async Task ExportToFile(this SciChartSurface surface,
        bool includeBandsAndGridLines,
        DoubleRange? xRange = null,
        DoubleRange? yRange = null,
        bool useXamlRenderSurface = true)
    {
        // A cancelled dialog yields null and the method returns without exporting or touching the
        // axes.
        var outputPath = GetImageOutputPath();
        if (outputPath == null)
            return;

        await ExportSciChartSurface(surface, 
            outputPath, 
            includeBandsAndGridLines,
            xRange,
            yRange,
            useXamlRenderSurface);
    }

    public static async Task ExportToFile(this SciChartSurface surface, 
        DoubleRange? xRange = null,
        DoubleRange? yRange = null,
        bool useXamlRenderSurface = true)
    {
        var outputPath = GetImageOutputPath();
        if (outputPath == null)
            return;

        await ExportSciChartSurface(surface,
            outputPath,
            xRange,
            yRange,
            useXamlRenderSurface);
    }

    /// <summary>
    /// Same flow as the file export, but the delegate places the rendered chart on the clipboard
    /// instead of writing a file.
    /// </summary>
    public static async Task ExportToClipboard(this SciChartSurface surface, 
        ClipboardExportFormat format, 
        bool includeBandsAndGridLines, 
        DoubleRange? xRange = null, 
        DoubleRange? yRange = null, 
        bool useXamlRenderSurface = true)
    {
        await ExportSciChartSurfaceShared(surface,
                includeBandsAndGridLines,
                xRange,
                yRange,
                () => ExportToClipboard(surface, format, useXamlRenderSurface));
    }

    /// <summary>
    /// Passing null as the band setting routes through the range-only path.
    /// </summary>
    public static async Task ExportToClipboard(this SciChartSurface surface, 
        ClipboardExportFormat format, 
        DoubleRange? xRange = null, 
        DoubleRange? yRange = null, 
        bool useXamlRenderSurface = true)
    {
        await ExportSciChartSurfaceShared(surface,
                null,
                xRange,
                yRange,
                () => ExportToClipboard(surface, format, useXamlRenderSurface));
    }

    /// <summary>
    /// Asks for a path and then uses the private path overload, so useXamlRenderSurface takes its
    /// default of true.
    /// </summary>
    public static async Task ExportSciChartSurface(SciChartSurface surface, 
        bool includeBandsAndGridLines, 
        DoubleRange? xRange, 
        DoubleRange? yRange)
    {
        var output = GetImageOutputPath();
        if (output == null)
            return;
        
        await ExportSciChartSurface(surface, 
            output, 
            includeBandsAndGridLines, 
            xRange, 
            yRange);
    }

    /// <summary>
    /// ShowDialog returns a nullable bool that is true only when the user confirms, so cancel or
    /// close gives null. With OverwritePrompt set, choosing an existing file asks before it is
    /// replaced.
    /// </summary>
    public static string? GetImageOutputPath()
    {
        SaveFileDialog saveFileDialog = new()
        {
            Filter = "PNG|*.png|BMP|*.bmp|JPEG|*.jpeg|SVG|*.svg",
            OverwritePrompt = true, 
            Title = "Save Chart"
        };

        if (saveFileDialog.ShowDialog() == true)
            return saveFileDialog.FileName;

        return null;
    }

    /// <summary>
    /// Wraps the image write in a lambda so the shared routine can run it between changing and
    /// restoring the axes.
    /// </summary>
    private static async Task ExportSciChartSurface(SciChartSurface surface,
        string output,
        bool includeBandsAndGridLines,
        DoubleRange? xRange = null,
        DoubleRange? yRange = null,
        bool useXamlRenderSurface = true)
    {
        await ExportSciChartSurfaceShared(surface,
                includeBandsAndGridLines,
                xRange,
                yRange,
                () => ExportChartToImage(surface, output, useXamlRenderSurface));
    }

    /// <summary>
    /// Same as the overload above, but with a null band setting, so only ranges may be changed.
    /// </summary>
    private static async Task ExportSciChartSurface(SciChartSurface surface,
        string output,
        DoubleRange? xRange = null,
        DoubleRange? yRange = null,
        bool useXamlRenderSurface = true)
    {

        await ExportSciChartSurfaceShared(surface,
                null,
                xRange,
                yRange,
                () => ExportChartToImage(surface, output, useXamlRenderSurface));
    }

    /// <summary>
    /// A non-null includeBandsAndGridLines means the caller chose a band setting. False turns major
    /// bands and grid lines off on every axis for the export; true leaves them as they are. Null
    /// skips saving band state entirely. Restores run only after a successful await, so an
    /// exception during export leaves the temporary settings in place.
    /// </summary>
    private static async Task ExportSciChartSurfaceShared(SciChartSurface surface, 
        bool? includeBandsAndGridLines, 
        DoubleRange? xRange, 
        DoubleRange? yRange,
        Func<Task> exportSciChartSurface)
    {
        // bands
        if (includeBandsAndGridLines != null)
        {
            // Null was ruled out above, so this is the caller's value: false hides the bands.
            var hideBands = !includeBandsAndGridLines.GetValueOrDefault();

            // save original values
            var originalXRange = new DoubleRange(surface.XAxis.VisibleRange.Min,
                surface.XAxis.VisibleRange.Max);
            // The limit is kept as the same object, while the visible range on the line above is
            // copied into a new DoubleRange from its Min and Max.
            var originalXRangeLimit = surface.XAxis.VisibleRangeLimit;
            // One entry per Y axis, keyed by axis Id, holding its AutoRange mode, limit and
            // visible range for the later restore.
            var yRangeInfos = new List<AxisRangeInfo>();
            foreach (var yAxis in surface.YAxes)
                yRangeInfos.Add(new(yAxis.Id,
                    yAxis.AutoRange,
                    yAxis.VisibleRangeLimit,
                    yAxis.VisibleRange));

            var originalXMajorBands = surface.XAxis.DrawMajorBands;
            var originalXMajorGridLines = surface.XAxis.DrawMajorGridLines;
            // Per Y axis band and grid line flags, matched by Id when they are written back.
            var originalYDrawMajorBandsGridLines = new List<AxisDrawMajorBandsGridLines>();
            if (surface.YAxes != null)
                foreach (var anIYAxis in surface.YAxes)
                    originalYDrawMajorBandsGridLines.Add(new(
                        anIYAxis.Id,
                        anIYAxis.DrawMajorBands,
                        anIYAxis.DrawMajorGridLines));

            // set new draw bands values
            if (hideBands)
                SetAxesDrawMajorBandsGridLines(surface,
                    false,
                    false,
                    null);

            // set Range values
            if (xRange != null || yRange != null)
                SetAxesRanges(surface, originalXRange, originalXRangeLimit, yRangeInfos, xRange, yRange);

            // do export
            await ExportSciChartSurfaceShared(surface,
                xRange,
                yRange,
                exportSciChartSurface);

            // revert Range values 
            if (xRange != null || yRange != null)
                SetAxesRanges(surface, originalXRange, originalXRangeLimit, yRangeInfos, null, null);

            // revert new draw bands values 
            if (hideBands)
                SetAxesDrawMajorBandsGridLines(surface,
                    originalXMajorBands,
                    originalXMajorGridLines,
                    originalYDrawMajorBandsGridLines);
        }

        // no bands
        else
        {
            // No band setting: only the optional range change wraps the export.
            await ExportSciChartSurfaceShared(surface,
                xRange,
                yRange,
                exportSciChartSurface);
        }
    }

    /// <summary>
    /// Runs the export delegate with optional temporary ranges. If both xRange and yRange are null,
    /// the axes are left alone and the delegate sees the surface as displayed. If either is given,
    /// SetAxesRanges applies both axes' temporary or original values, and after the await a second
    /// call with null ranges writes the saved values back.
    /// </summary>
    private static async Task ExportSciChartSurfaceShared(SciChartSurface surface,
        DoubleRange? xRange,
        DoubleRange? yRange,
        Func<Task> exportSciChartSurface)
    {
        // NO BANDS

        // save original values
        var originalXRange = new DoubleRange(surface.XAxis.VisibleRange.Min,
            surface.XAxis.VisibleRange.Max);
        var originalXRangeLimit = surface.XAxis.VisibleRangeLimit;
        var yRangeInfos = new List<AxisRangeInfo>();
        foreach (var yAxis in surface.YAxes)
            yRangeInfos.Add(new(yAxis.Id,
                yAxis.AutoRange,
                yAxis.VisibleRangeLimit,
                yAxis.VisibleRange));

        // set range values
        if (xRange != null || yRange != null)
            SetAxesRanges(surface, originalXRange, originalXRangeLimit, yRangeInfos, xRange, yRange);

        // do export
        await exportSciChartSurface();

        // revert Range values 
        if (xRange != null || yRange != null)
            SetAxesRanges(surface, originalXRange, originalXRangeLimit, yRangeInfos, null, null);
    }

    /// <summary>
    /// Applies xRange and yRange when given; a null argument means that axis gets its saved values
    /// instead, which is how the same method both sets and reverts. A null surface makes it do
    /// nothing. Y axes share one yRange, so every Y axis shows the same span during the export.
    /// </summary>
    private static void SetAxesRanges(SciChartSurface? surface,
        IRange? originalXRange,
        IRange? originalXRangeLimit,
        List<AxisRangeInfo> axisRangeInfos,
        DoubleRange? xRange, 
        DoubleRange? yRange)
    {
        if (surface != null)
        {
            // set visible range so we can change the visible range limit
            surface.XAxis.VisibleRange = null;

            // x axes
            if (xRange != null)
            {
                // The limit is written before the range, both to the same value, so the new
                // visible range lies inside the limit when it is assigned. For example, xRange
                // 400–700 gives an X axis fixed at exactly 400–700.
                surface.XAxis.VisibleRangeLimit = xRange;
                surface.XAxis.VisibleRange = xRange;
            }
            else
            {
                surface.XAxis.VisibleRangeLimit = originalXRangeLimit;
                surface.XAxis.VisibleRange = originalXRange;
            }
            
            // y axes
            if (yRange != null)
            {
                foreach (var yAxis in surface.YAxes)
                {
                    // AutoRange.Never stops the axis from re-fitting to the data and overriding
                    // the forced yRange during the export.
                    yAxis.AutoRange = AutoRange.Never;
                    yAxis.VisibleRangeLimit = yRange;
                    yAxis.VisibleRange = yRange;
                }
            }
            else
            {
                // The saved AutoRange mode is written back too, so a ranged export leaves no Y
                // axis pinned on AutoRange.Never.
                foreach (var yAxis in surface.YAxes)
                {
                    // Saved entries are matched by axis Id, taking the first on duplicates; an
                    // axis with no saved entry keeps whatever it has now.
                    var axisRangeInfo = axisRangeInfos
                        .Where(x => x.Id == yAxis.Id)
                        .FirstOrDefault();
                    if (axisRangeInfo != null)
                    {
                        yAxis.AutoRange = axisRangeInfo.AutoRange;
                        yAxis.VisibleRangeLimit = axisRangeInfo.AbsoluteRange;
                        yAxis.VisibleRange = axisRangeInfo.Range;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Writes the surface to targetPath in the format named by its extension; a null path returns
    /// at once.
    /// </summary>
    private static async Task ExportChartToImage(SciChartSurface surface,
        string? targetPath,
        bool useXamlRenderSurface = true)
    {
        if (targetPath == null)
            return;

        // The extension chosen in the save dialog decides the format, and the match ignores case.
        // ".jpg" is accepted as JPEG, like ".jpeg".
        var extension = Path.GetExtension(targetPath).ToLower();

        // An unknown extension, such as ".gif", throws before anything is rendered. ".svg" maps to
        // Xps because the surface is first written as XPS and then converted.
        SciChart.Core.ExportType exportType = extension switch
        {
            ".png" => SciChart.Core.ExportType.Png,
            ".jpeg" or ".jpg" => SciChart.Core.ExportType.Jpeg,
            ".bmp" => SciChart.Core.ExportType.Bmp,
            ".svg" => SciChart.Core.ExportType.Xps,
            _ => throw new NotImplementedException("Extension not recognized."),
        };

        // export directly from SciChart (these are image formats)
        if (extension != ".svg")
        {
            // Raster formats are written straight to the chosen path in one call.
            surface.ExportToFile(targetPath, exportType, useXamlRenderSurface);
            return;
        }

        // SVG requires extra conversion, we'll do this using XPS as intermediate format
        else
        {
            // SVG requires XAML renderSurface
            useXamlRenderSurface = true;

            // export to XPS
            var tempFilePath = Path.GetTempFileName();
            // The intermediate XPS goes to a fresh temporary file, and the converter then reads it
            // to write the SVG at targetPath.
            surface.ExportToFile(tempFilePath, exportType, useXamlRenderSurface);

            // convert XPS to SVG
            await XpsToSvgConverter.ConvertFile(tempFilePath, targetPath);

            // delete temp XPS file
            try
            {
                // A failed delete of the temporary file is swallowed, so an SVG that was written
                // is not reported as a failed export.
                File.Delete(tempFilePath);
            }
            catch
            {
                // ignore error
            }
        }
    }

    /// <summary>
    /// Renders the surface to a stream and puts it on the clipboard; Png and Svg are the only
    /// accepted formats, and any other value throws.
    /// </summary>
    private static async Task ExportToClipboard(SciChartSurface surface, 
        ClipboardExportFormat format, 
        bool useXamlRenderSurface = true)
    {
        // For Svg the mapped type is not used below: the SVG branch requests XPS by name.
        SciChart.Core.ExportType exportType = format switch
        {
            ClipboardExportFormat.Png => SciChart.Core.ExportType.Png,
            ClipboardExportFormat.Svg => SciChart.Core.ExportType.Xps,
            _ => throw new NotImplementedException("Extension not recognized."),
        };

        // SVG requires an extra step to convert from XPS to SVG
        if (format == ClipboardExportFormat.Svg)
        {
            // SVG requires XAML renderSurface
            useXamlRenderSurface = true;

            // XPS is used as an intermediate format
            var tempFilePath = Path.GetTempFileName();

            // convert XPS to SVG
            using (Stream svgStream = new FileStream(tempFilePath, FileMode.Create))
            {
                // The XPS stream is converted into the temporary file's stream, which is then
                // placed on the clipboard under the SVG MIME type.
                var xpsStream = surface.ExportToStream(SciChart.Core.ExportType.Xps, 
                    useXamlRenderSurface);
                await XpsToSvgConverter.ConvertStream(xpsStream, svgStream);
                Clipboard.SetData("image/svg+xml", svgStream);
            }

            // delete temp file
            try
            {
                File.Delete(tempFilePath);
            }
            catch
            {
                // ignore error
            }
        }

        // otherwise just export to desired image
        else
        {
            var stream = surface.ExportToStream(exportType, useXamlRenderSurface);
            // The rendered stream is placed on the clipboard under the "PNG" format name.
            Clipboard.SetData("PNG", stream);
        }
    }

    /// <summary>
    /// Saved Y axis state for a restore; AbsoluteRange holds the axis VisibleRangeLimit and Range
    /// its VisibleRange.
    /// </summary>
    private record AxisRangeInfo(
        string Id,
        AutoRange AutoRange,
        IRange AbsoluteRange,
        IRange Range);

    /// <summary>
    /// Saved band and grid line flags of one Y axis, keyed by its Id.
    /// </summary>
    private record AxisDrawMajorBandsGridLines(
        string Id,
        bool DrawMajorBands,
        bool DrawMajorGridLines);

    /// <summary>
    /// Sets the X axis flags directly. Each Y axis is first switched off, then given its saved
    /// flags if the list has an entry with its Id. A null list, as used when hiding bands,
    /// therefore leaves all Y bands and grid lines off, and an axis with no entry stays off after a
    /// restore.
    /// </summary>
    private static void SetAxesDrawMajorBandsGridLines(SciChartSurface surface,
        bool xMajorBands,
        bool xMajorGridLines,
        List<AxisDrawMajorBandsGridLines>? yDrawMajorBandsGridLines)
    {
        surface.XAxis.DrawMajorBands = xMajorBands;
        surface.XAxis.DrawMajorGridLines = xMajorGridLines;

        foreach (var yAxis in surface.YAxes)
        {
            yAxis.DrawMajorBands = false;
            yAxis.DrawMajorGridLines = false;

            if (yDrawMajorBandsGridLines != null)
            {
                var yInfo = yDrawMajorBandsGridLines
                    .Where(x => x.Id == yAxis.Id)
                    .FirstOrDefault();

                if (yInfo != null)
                {
                    yAxis.DrawMajorBands = yInfo.DrawMajorBands;
                    yAxis.DrawMajorGridLines = yInfo.DrawMajorGridLines;
                }
            }
        }
    }
}
