/*
 * Assigns each ion a charge from the slopes of neighbours inside an m/z window of one theoretical
 * width, with a 300000 slope tolerance and an optional density-based path. Neighbours are found by
 * walking forward and backward through the list, so the input must be sorted by ascending m/z.
 * With slopeKDEMethod set, neighbour slopes are smoothed into a density profile and centroided,
 * and only the peak nearest the ion's slope goes to the charge finder. Otherwise, the slopes are
 * median-trimmed and passed as a set. Ions with fewer than three usable slopes produce no output.
 */
using Welveza.I2MS.Kernel;
using Welveza.I2MS.ChargeFinder;
using Welveza.MassSpectrometry;
using Welveza.SpectralProcessing;

namespace Welveza.I2MS.ChargeAssignment;

public class SlidingChargeAssignerWithSlope : IChargeAssigner
{
    #region Constructor

    public SlidingChargeAssignerWithSlope(MultiSampleChargeFinder chargeFinder, ResolutionBandwidthCalculator rescalc, System.ComponentModel.BackgroundWorker worker = null, bool slopeKDEMethod = false)
    {
        ChargeFinder = chargeFinder;
        _rescalc = rescalc;
        _slopeKDEMethod = slopeKDEMethod;
        _worker = worker;
    }

    public SlidingChargeAssignerWithSlope(MultiSampleChargeFinder chargeFinder, double FixedWindowWidth, System.ComponentModel.BackgroundWorker worker = null, bool slopeKDEMethod = false)
    {
        ChargeFinder = chargeFinder;
        fixedWindowWidth = FixedWindowWidth;
        _slopeKDEMethod = slopeKDEMethod;
        _worker = worker;
    }

    #endregion

    #region Fields

    #endregion

    #region Properties

    private MultiSampleChargeFinder ChargeFinder;
    private ResolutionBandwidthCalculator _rescalc;
    private double fixedWindowWidth;
    private System.ComponentModel.BackgroundWorker _worker;
    private int maxIons = 1000;
    private bool _slopeKDEMethod;

    #endregion

    #region Members

    public IEnumerable<IChargeAssignedIon> Assign(IList<ISingleIon> cips, IProgress<double>? progress = null, CancellationToken token = new())
    {
        var currentPercent = 0;
        // The density, slope-profile and centroid helpers are built once and reused for every ion.
        var nd = new NormalDistributionFactory(100000);
        var slopeKDECreator = new KdeSlopeCreator(5000, nd);
        var centriodr = new Centroider();
        var chargeAssigned = new List<IChargeAssignedIon>(cips.Count);
        for (var i = 0; i < cips.Count; i++)
        {
            // With a worker, progress runs from 50 to 100 percent. Without one, the console shows
            // 0 to 100.
            if (_worker != null)
            {
                if (50 + (int) (((double) i / cips.Count) * 50) > currentPercent)
                {
                    currentPercent = 50 + (int)(((double)i / cips.Count) * 50);
                    _worker.ReportProgress(currentPercent);
                }

            }
            else
            {
                if ((int) (((double) i / cips.Count) * 100) > currentPercent)
                {
                    currentPercent = (int)(((double)i / cips.Count) * 100);
                    Console.WriteLine(currentPercent);
                }
            }
            
            double window;
            if (_rescalc != null)
            {
                window = _rescalc.GetTheoreticalWidth(cips[i].Mz) * 1;
            }
            else
            {
                window = fixedWindowWidth / 2;
            }
            var lowerMzBound = cips[i].Mz - window;
            var upperMzBound = cips[i].Mz + window;
            // Neighbours more than 300000 slope units from this ion are ignored, and only accepted
            // ones count toward maxIons.
            var lowerSlopeBound = cips[i].Slope - 300000;
            var upperSlopeBound = cips[i].Slope + 300000;
            List<double> slopeList = new List<double>();
            int j = 1; // offset
            int count = 0; // maximum slopes used
            if (i != cips.Count - 1)
            {
                while (cips[i + j].Mz <= upperMzBound && count <= maxIons)
                {
                    if (lowerSlopeBound < cips[i + j].Slope && cips[i + j].Slope < upperSlopeBound)
                    {
                        slopeList.Add(cips[i + j].Slope);
                        count++;
                    }
                    
                    if (i + j >= cips.Count - 1)
                        break;

                    j++;
                }
            }
            j = 0;
            count = 0;
            // The walk starts at j = 0, so the ion's own slope is always a candidate.
            while (cips[i - j].Mz >= lowerMzBound && count <= maxIons)
            {
                if (lowerSlopeBound < cips[i - j].Slope && cips[i-j].Slope < upperSlopeBound)
                {
                    slopeList.Add(cips[i - j].Slope);
                    count++;
                }

                if (i - j == 0)
                    break;
                
                j++;
            }
            
            if(_slopeKDEMethod)
            {
                if (slopeList.Count > 2)
                {
                    (var mzDoubles, double[] liDoubles) = slopeKDECreator.Create(slopeList);
                    var profileSpectrum = new ProfileSpectrum(mzDoubles, liDoubles);
                    var centroidSpectrum = centriodr.CalculateCentroidData(profileSpectrum);
                    // Starts with the first centroid, which is used when only one peak is found.
                    var median = centroidSpectrum.FirstMz;
                    if (centroidSpectrum.Length > 1)
                    {
                        var closestDiffprev = 0.0;
                        foreach (var mz in centroidSpectrum.GetMz())
                        {
                            // Picks the centroid closest to the ion's slope, with closestDiffprev
                            // == 0 marking that none is picked yet. For example, centroids 90000
                            // and 110000 with an ion slope of 104000 pick 110000.
                            if (Math.Abs(cips[i].Slope - mz) < closestDiffprev || closestDiffprev == 0)
                            {
                                closestDiffprev = Math.Abs(cips[i].Slope - mz);
                                median = mz;
                            }
                        }
                    }

                    chargeAssigned.Add(new WrappingChargeAssignedIon(cips[i],
                        ChargeFinder.FindCharge(median, 1).BestResult.Charge, 1, 0));
                }
            }
            else
            {
                if (slopeList.Count > 2)
                {
                    slopeList.Sort();
                    // Uses the same median trim by a factor of 1.3. For example, a median of 100
                    // keeps slopes from about 76.9 to 130.
                    var median = (float) (slopeList.ElementAt(slopeList.Count / 2) + slopeList.ElementAt((slopeList.Count - 1) / 2));
                    median = median / 2;
                    var rem = new List<double>();
                    foreach (var s in slopeList)
                        if (s > median * 1.3 || s < median/1.3)
                            rem.Add(s);

                    foreach (var s in rem)
                        slopeList.Remove(s);

                    // At least three slopes must survive the trim for the ion to get a charge.
                    if (slopeList.Count() > 2)
                        chargeAssigned.Add(new WrappingChargeAssignedIon(cips[i], ChargeFinder.FindCharge(slopeList).BestResult.Charge, 1, 0));
                }
            }
        }

        return chargeAssigned;
    }
    #endregion


}
