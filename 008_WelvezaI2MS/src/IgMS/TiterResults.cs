/*
 * Holds the summed areas and standard mass from the titer calculator and recomputes the ratios and
 * concentration on each read.
 */
using System;
using System.Collections.Generic;

namespace Welveza.I2MS.IgMS;

public class TiterResults
{

    public TiterResults()
    {
        PeakSpecData = new List<Tuple<double, double>>();
    }
    public double StdMass { get; set; }

    public double NoiseLevel { get; set; }
    public double AreaLC { get; set; }
    public double AreaFd { get; set; }
    public double AreaStd { get; set; }

    public double AreaFdStd { get; set; }
    /// <summary>
    /// Ratios divide by AreaStd in double arithmetic, so an AreaStd of 0 yields infinity or NaN
    /// rather than an exception.
    /// </summary>
    public double LCStdRatio { get { return AreaLC / AreaStd; } }
    public double TotalRatio { get { return (AreaLC + AreaFd) / AreaStd; } }
    public double FdStdRatio { get { return AreaFd / AreaStd; } }
    /// <summary>
    /// Example: AreaLC 300, AreaFd 100, AreaStd 200 and StdMass 2 give TotalRatio 2 and
    /// Concentration 1.
    /// </summary>
    public double? Concentration { get { return TotalRatio / StdMass; } }

    public double DoC_CV { get; set; }

    public List<Tuple<double, double>> PeakSpecData { get; set; }

}
