/*
 * Assigns each ion a charge from the slopes of its m/z neighbours. For every ion it gathers the
 * slopes of ions within the calculator's theoretical width in m/z and within 200000 of its own
 * slope, walking up and then down the list, and passes them to the IChargeFinder. Ions with two or
 * fewer gathered slopes produce no output. Progress goes to the BackgroundWorker when one is
 * given, otherwise to the console.
 */
using System.ComponentModel;
using Welveza.I2MS.ChargeFinder;
using Welveza.I2MS.Kernel;

namespace Welveza.I2MS.ChargeAssignment;

/// <inheritdoc />
public class MikesOtherChargeAssigner : IChargeAssigner
{
    private IChargeFinder ChargeFinder;
    /// <summary>
    /// Each direction stops once more than this many slopes have been added, so it collects at most
    /// 101.
    /// </summary>
    private int maxIons = 100;
    private ResolutionBandwidthCalculator _rescalc;
    private BackgroundWorker? _worker;

    public MikesOtherChargeAssigner(IChargeFinder chargeFinder, ResolutionBandwidthCalculator rescalc, BackgroundWorker? worker = null)
    {
        ChargeFinder = chargeFinder;
        _rescalc = rescalc;
        _worker = worker;
    }

    public IEnumerable<IChargeAssignedIon> Assign(IList<ISingleIon> ions, IProgress<double>? progress = null, CancellationToken token = default)
    {
        var count = 0;
        var list = new List<IChargeAssignedIon>(ions.Count);
        for (var j = 0; j < ions.Count; j++)
        {
            if (_worker is not null)
            {
                // With a worker, progress covers 50 to 100 percent, e.g. ion 250 of 1000 reports
                // 62; count only rises, so each value is reported once.
                if (50 + (int)((double)j / ions.Count * 50.0) > count)
                {
                    count = 50 + (int)((double)j / ions.Count * 50.0);
                    _worker.ReportProgress(count);
                }
            }
            else if ((int)((double)j / ions.Count * 100.0) > count)
            {
                count = (int)((double)j / ions.Count * 100.0);
                Console.WriteLine(count);
            }

            // determine the mass tolerance for this mz
            var theoWidth = _rescalc.GetTheoreticalWidth(ions[j].Mz);
            var mzLowerBoundary = ions[j].Mz - theoWidth;
            var mzUpperBoundary = ions[j].Mz + theoWidth;

            var slopeLowerBoundary = ions[j].Slope - 200000;
            var slopeUpperBoundary = ions[j].Slope + 200000;

            // add to the list all the slopes in the range of the mass tolerance regardless of their charge state
            var slopes_list = new List<double>();

            // Each walk stops at the first ion past its m/z boundary, so it finds all neighbours
            // only when ions is sorted by Mz.
            int k = 1;
            int added = 0;
            // The last ion has no neighbours above it, so the upward walk is skipped.
            if (j != ions.Count - 1)
            {
                while (ions[j + k].Mz <= mzUpperBoundary)
                {
                    if (slopeLowerBoundary < ions[j + k].Slope && ions[j + k].Slope < slopeUpperBoundary)
                    {
                        slopes_list.Add(ions[j + k].Slope);
                        added++;
                    }

                    if (j + k >= ions.Count - 1)
                    {
                        break;
                    }

                    if (added > maxIons)
                    {
                        break;
                    }

                    k += 1;
                }
            }

            // The downward walk starts at k 0, so the ion's own slope, which always lies inside
            // its slope window, is included.
            k = 0;
            added = 0;
            while (ions[j - k].Mz >= mzLowerBoundary)
            {
                if (slopeLowerBoundary < ions[j - k].Slope && ions[j - k].Slope < slopeUpperBoundary)
                {
                    slopes_list.Add(ions[j - k].Slope);
                    added++;
                }

                if (j - k == 0)
                {
                    break;
                }

                if (added > maxIons)
                {
                    break;
                }

                k += 1;
            }

            // At least three slopes are required before a charge is looked up.
            if (slopes_list.Count > 2)
            {
                if (slopes_list.Count() > 2)
                {
                    var ionCopy = ions[j];
                    int charge = ChargeFinder.FindCharge(slopes_list).BestResult.Charge;
                    var wrapped = new WrappingChargeAssignedIon(ionCopy, charge, 1, 0);
                    var chargeAssigned = wrapped as IChargeAssignedIon;
                    var x = chargeAssigned;
                    // output a single ion with a charge assigned
                    list.Add(x);
                }
            }
        }

        return list;
    }
}
