/*
 * Assigns each ion a charge from the slopes of its m/z neighbours rather than from its own slope
 * alone. For each ion, loops step forward and backward through the list while neighbours stay
 * inside an m/z window, so the input must be sorted by ascending m/z. SlidingChargeAssigner pools
 * neighbour slopes, trims outliers around their median and passes the set to the charge finder.
 * The nested SlidingChargeAssigner2 instead averages neighbour slopes and passes the mean with its
 * count. Ions with too few usable neighbours are left out of the output.
 */
using Welveza.I2MS.Kernel;
using Welveza.I2MS.ChargeFinder;

namespace Welveza.I2MS.ChargeAssignment;

public class SlidingChargeAssigner : IChargeAssigner
{
    #region Constructor

    /// <summary>
    /// Takes the window half-width from the resolution calculator at each ion's m/z. The other
    /// constructor uses half of a fixed width instead.
    /// </summary>
    public SlidingChargeAssigner(MultiSampleChargeFinder chargeFinder, ResolutionBandwidthCalculator rescalc, System.ComponentModel.BackgroundWorker worker = null)
    {
        ChargeFinder = chargeFinder;
        _rescalc = rescalc;
        _worker = worker;
    }
    
     public SlidingChargeAssigner(MultiSampleChargeFinder chargeFinder, double FixedWindowWidth, System.ComponentModel.BackgroundWorker worker = null)
    {
        ChargeFinder = chargeFinder;
        fixedWindowWidth = FixedWindowWidth;
        _worker = worker;
    }

    #endregion

    #region Properties

    private MultiSampleChargeFinder ChargeFinder;
    private ResolutionBandwidthCalculator _rescalc;
    private double fixedWindowWidth;
    private System.ComponentModel.BackgroundWorker _worker;

    /// <summary>
    /// The count in both neighbour walks is checked against this limit.
    /// </summary>
    private int maxIons = 10000;

    #endregion



    #region Members

    public IEnumerable<IChargeAssignedIon> Assign(IList<ISingleIon> cips, IProgress<double>? progress = null, CancellationToken token = new())
    {
        // variables for charge assignment
        var slopeList = new List<double>();

        var currentPercent = 50;
        var chargeAssigned = new List<IChargeAssignedIon>(cips.Count);
        for (var i = 0; i < cips.Count; i++)
        {
            // Progress runs from 50 to 100 percent across the list. With 200 ions, the first
            // report, 51, comes at index 4. Without a worker, the value is written to the console.
            if (50 + (int)(((double)i / cips.Count) * 50) > currentPercent)
            {
                if (_worker != null)
                {
                    currentPercent = 50 + (int)(((double) i / cips.Count) * 50);
                    _worker.ReportProgress(currentPercent);
                }
                else
                {
                    currentPercent = 50 + (int)(((double)i / cips.Count) * 50);
                    Console.WriteLine(currentPercent);
                }
                
            } 

            double window;
            if (_rescalc != null)
            {
                // The window extends five theoretical peak widths on each side of the ion.
                window = _rescalc.GetTheoreticalWidth(cips[i].Mz) * 5;
            }
            else
            {
                window = fixedWindowWidth / 2;
            }
            var lowerMzBound = cips[i].Mz - window;
            var upperMzBound = cips[i].Mz + window;
            // Neighbours must also lie within 100000 slope units of this ion's slope to be pooled.
            var lowerSlopeBound = cips[i].Slope - 100000;
            var upperSlopeBound = cips[i].Slope + 100000;
            slopeList = new List<double>();
            int j = 1; // offset
            int count = 0; // maximum slopes used
            // The last ion has no forward neighbours, and the inner break stops the walk at the
            // end of the list.
            if (i != cips.Count - 1)
            {
                while (cips[i + j].Mz <= upperMzBound && count <= maxIons)
                {
                    if (lowerSlopeBound < cips[i + j].Slope && cips[i + j].Slope < upperSlopeBound)
                        slopeList.Add(cips[i + j].Slope);

                    if (i + j >= cips.Count - 1)
                        break;

                    j++;
                }
            }
            // The backward walk starts at j = 0, so the ion's own slope joins the pool.
            j = 0;
            count = 0;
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

            // Outlier trim keeps slopes within a factor of 1.3 of the median. For example, with
            // slopes 80, 100, 100, 200 the median is 100, so 200 is removed and 80 stays.
            if (slopeList.Count > 2)
            {
                slopeList.Sort();
                var median = (float) (slopeList.ElementAt(slopeList.Count / 2) + slopeList.ElementAt((slopeList.Count - 1) / 2));
                median = median / 2;
                var rem = new List<double>();
                foreach (var s in slopeList)
                    if (s > median * 1.3 || s < median/1.3)
                        rem.Add(s);

                foreach (var s in rem)
                    slopeList.Remove(s);
            }
            
            // At least three slopes must remain after trimming; otherwise the ion gets no result.
            if (slopeList.Count() > 2)
                chargeAssigned.Add(new WrappingChargeAssignedIon(cips[i], ChargeFinder.FindCharge(slopeList).BestResult.Charge, 1, 0));
        }

        return chargeAssigned;
    }

    #endregion

    /// <summary>
    /// Averages every slope within one theoretical width on each side of the ion and asks the
    /// charge finder with the mean and the sample count. IonAverageCount limits how far each walk
    /// goes by offset.
    /// </summary>
    public class SlidingChargeAssigner2 : IChargeAssigner
    {
        private MultiSampleChargeFinder ChargeFinder;
        private ResolutionBandwidthCalculator _rescalc;
        private double fixedWindowWidth;
        private int maxIons;

        public SlidingChargeAssigner2(int IonAverageCount, MultiSampleChargeFinder chargeFinder, ResolutionBandwidthCalculator rescalc)
        {
            ChargeFinder = chargeFinder;
            _rescalc = rescalc;
            maxIons = IonAverageCount;
        }

        public SlidingChargeAssigner2(int IonAverageCount, MultiSampleChargeFinder chargeFinder, double FixedWindowWidth)
        {
            ChargeFinder = chargeFinder;
            fixedWindowWidth = FixedWindowWidth;
            maxIons = IonAverageCount;
        }


        public IEnumerable<IChargeAssignedIon> Assign(IList<ISingleIon> cips, IProgress<double>? progress = null, CancellationToken token = new())
        {
            var chargeAssigned = new List<IChargeAssignedIon>(cips.Count);
            for (var i = 0; i < cips.Count; i++)
            {
                double window;
                if (_rescalc != null)
                {
                    window = _rescalc.GetTheoreticalWidth(cips[i].Mz);
                }
                else
                {
                    window = fixedWindowWidth / 2;
                }
                var lowerMzBound = cips[i].Mz - window;
                var upperMzBound = cips[i].Mz + window;
                double totalSlope = 0;
                int slopeCount = 0;
                int j = 1; // offset
                if (i != cips.Count - 1)
                {
                    // Takes up to maxIons forward neighbours. The backward walk from j = 0 takes
                    // the ion itself and up to maxIons ions before it.
                    while (cips[i + j].Mz <= upperMzBound && j <= maxIons)
                    {
                        slopeCount++;
                        totalSlope += cips[i + j].Slope;

                        if (i + j >= cips.Count - 1)
                            break;

                        j++;
                    }
                }

                j = 0;
                while (cips[i - j].Mz >= lowerMzBound && j <= maxIons)
                {
                    slopeCount++;
                    totalSlope += cips[i - j].Slope;

                    if (i - j == 0)
                        break;
                        
                    j++;
                }
                
                // When the window is non-negative, the ion itself always counts once, so this
                // requires at least one neighbour.
                if (slopeCount > 1)
                {
                    double avgSlope = totalSlope / slopeCount;
                    // For example, slopes 90, 100 and 110 give a mean of 100, which is passed with
                    // a count of 3.
                    chargeAssigned.Add(new WrappingChargeAssignedIon(cips[i], ChargeFinder.FindCharge(avgSlope, slopeCount).BestResult.Charge, 1, 0));
                }
            }

            return chargeAssigned;
        }
    }
}
