/*
 * Scores charges by summing, for each slope, the normal density from each charge's mean and
 * standard deviation, then rescaling so the top charge scores 100. FindCharge does this over a set
 * of samples. GenerateCCips does it per ion and wraps each kept charge with its ion and a derived
 * mass.
 */
namespace Welveza.I2MS.ChargeFinder;

using Welveza.I2MS.ChargeAssignment;
using MathNet.Numerics.Distributions;
using System.Collections.Concurrent;

public class KDEBasedChargeFinder : IChargeFinder
{
    private IChargeData _chargeData;
    public KDEBasedChargeFinder(IChargeData chargeData)
    {
        _chargeData = chargeData;
    }
    public IChargeFinderResultSet FindCharge(ICollection<double> slopeSamples)
    {
        // The array is indexed by Charge - 1, so the charges must run from 1 to Count with no
        // gaps, or the index falls out of range.
        double[] chargeProbs = new double[_chargeData.SingleChargeDatas.Count];

        foreach (double slope in slopeSamples)
            Parallel.ForEach(_chargeData.SingleChargeDatas, (singleChargeData) =>
            {
                var CSMean = singleChargeData.Mean;
                var CSStdDev = singleChargeData.StandardDeviation;
                var dist = new Normal(CSMean, CSStdDev);
                chargeProbs[singleChargeData.Charge - 1] += dist.Density(slope);
            });


        // scaling, so the best charge has a score of 100
        var maxProb = chargeProbs.Max();
        // Dividing by the maximum turns the largest sum into 100. For example, sums of 0.02 and
        // 0.005 become 100 and 25.
        chargeProbs = chargeProbs.Select(x => x / maxProb * 100).ToArray();


        IList<IChargeFinderResult> results = new List<IChargeFinderResult>();

        for (int i = 1; i < chargeProbs.Length - 1; i++)
        {
            // A charge is kept only if it scores above 1, which is one percent of the best.
            if (chargeProbs[i] > 1)
            {
                results.Add(new ChargeFinderResult(i + 1, chargeProbs[i]));
            }
        }
        if (results.Count == 0)
        {
            // When no charge passes the cutoff, charge 0 with score 1 is returned as the only
            // result.
            results.Add(new ChargeFinderResult(0, 1));
        }
        return new ChargeFinderResultSet(results);

    }

    public IChargeFinderResultSet FindCharge(double slope)
    {
        throw new NotImplementedException();
    }



    public IChargeAssignedIon[] GenerateCCips(IList<ISingleIon> singleIons)
    {
        ConcurrentBag<IChargeAssignedIon> CCips = new ConcurrentBag<IChargeAssignedIon>();

        Parallel.ForEach(singleIons, (singleion) =>
            {
                double[] chargeProbs = new double[_chargeData.SingleChargeDatas.Count];
                
                Parallel.ForEach(_chargeData.SingleChargeDatas, (singleChargeData) =>
                {
                    var CSMean = singleChargeData.Mean;
                    var CSStdDev = singleChargeData.StandardDeviation;
                    var dist = new Normal(CSMean, CSStdDev);
                    chargeProbs[singleChargeData.Charge - 1] += dist.Density(singleion.Slope);
                });


                // scaling, so the best charge has a score of 100
                var maxProb = chargeProbs.Max();
                chargeProbs = chargeProbs.Select(x => x / maxProb * 100).ToArray();

                ICollection<IChargeFinderResult> results = new List<IChargeFinderResult>();
                for (int i = 1; i < chargeProbs.Length - 1; i++)
                {
                    if (chargeProbs[i] > 1)
                    {
                        // The mass is m/z times the charge, minus 1.00728 per charge. For example,
                        // m/z 500 at charge 3 gives 1500 - 3.02184 = 1496.97816.
                        results.Add(new ChargeFinderResult(i + 1, chargeProbs[i], singleion.Mz * (i + 1) - 1.00728 * (i + 1)));
                    }
                }
                
                foreach (var result in results)
                {
                    var cc = new WrappingChargeAssignedIon(singleion, result.Charge, result.Score, 0);
                    CCips.Add(cc);
                }




            }
        );

        return CCips.ToArray();
    }



}
