/*
 * Declares rendering of a caller-set Draw callback into PNG, JPEG, BMP or TIFF streams at a given
 * width and height.
 */
using System;
using System.IO;

namespace BrimerelFisher.CommonCore.PlotCore.Interfaces;

public interface IRenderImage
{
    Action<IPlotRender, int, int> Draw { get; set; }

    void RenderPng(Stream stream, int width, int height);

    void RenderJpeg(Stream stream, int width, int height);

    void RenderBmp(Stream stream, int width, int height);

    void RenderTiff(Stream stream, int width, int height);
}
