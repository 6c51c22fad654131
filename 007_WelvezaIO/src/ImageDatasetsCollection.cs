/*
 * Immutable holders for an imaging dataset. The collection carries a list of per-mass intensity
 * grids together with shared grid dimensions, pixel sizes and the source file's name and location.
 * Each SingleImageData pairs one mass value with its two-dimensional intensity array.
 */
using System.Collections.Generic;

namespace Welveza.IO;

public class ImageDatasetsCollection
{
    #region Public Constructors

    public ImageDatasetsCollection(
        IList<SingleImageData> imageDatas,
        int xDimensionLength,
        int yDimensionLength,
        double xPixelSize,
        double yPixelSize,
        string sourceFileName,
        string sourceFileLocation)
    {
        ImageDatas = imageDatas;
        XDimensionLength = xDimensionLength;
        YDimensionLength = yDimensionLength;
        XPixelSize = xPixelSize;
        YPixelSize = yPixelSize;
        SourceFileName = sourceFileName;
        SourceFileLocation = sourceFileLocation;
    }

    #endregion Public Constructors

    #region Public Properties

    /// <summary>
    /// The list reference is stored as passed, so any later changes the caller makes to it show
    /// through this property.
    /// </summary>
    public IList<SingleImageData> ImageDatas { get; }

    /// <summary>
    /// The dimensions are stored as given; this code does not tie them to the bounds of each
    /// Intensities array.
    /// </summary>
    public int XDimensionLength { get; }

    public int YDimensionLength { get; }

    // Should be in nm
    public double XPixelSize { get; }

    // Should be in nm
    public double YPixelSize { get; }

    public string SourceFileName { get; }

    public string SourceFileLocation { get; }

    #endregion Public Properties
}

public class SingleImageData
{
    #region Public Constructors

    public SingleImageData(double mass, double[,] intensities)
    {
        Mass = mass;
        Intensities = intensities;
    }

    #endregion Public Constructors

    #region Public Properties

    public double Mass { get; }

    /// <summary>
    /// The grid of intensities for this mass, held by reference, so edits made to the array are
    /// visible through this property.
    /// </summary>
    public double[,] Intensities { get; }

    #endregion Public Properties
}
