/*
 * Declares the data of one chromatogram trace: signal points, peaks, titles and label options.
 */
using System;
using BrimerelFisher.CommonCore.Data;
using BrimerelFisher.CommonCore.Data.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore.Interfaces;

public interface IChromatogramTraceData
{
    IChromatogramSignalAccess Points { get; set; }
    IPeakAccess[] Peaks { get; set; }

    string TitleAboveTrace { get; set; }

    string TitleToRight { get; set; }

    /// <summary>
    /// Marked obsolete, so any use draws a compiler warning.
    /// </summary>
    [Obsolete("Use LabelOptions.BasePeakDecimals")]
    int MassPrecision { get; set; }

    ChromatogramTraceLabelOptions LabelOptions { get; set; }
}
