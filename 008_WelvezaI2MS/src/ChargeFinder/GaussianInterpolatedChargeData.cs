/*
 * Fills charges 1 to maxCharge from a sparse set. A charge found in the original is reused as it
 * is. A missing charge gets a Gaussian entry whose mean and standard deviation come from linear
 * interpolations over the known charges.
 */
namespace Welveza.I2MS.ChargeFinder;

using MathNet.Numerics;
using Welveza.Tools;

public class GaussianInterpolatedChargeData : IChargeData
{
    public IList<ISingleChargeData> SingleChargeDatas { get; private set; }

    private GaussianInterpolatedChargeData(IList<ISingleChargeData> singleChargeDatas)
    {
        this.SingleChargeDatas = singleChargeDatas;
    }

    public static GaussianInterpolatedChargeData InterpolateMissingCharges(IChargeData original, int maxCharge)
    {
        IList<ISingleChargeData> datas = new List<ISingleChargeData>(maxCharge);

        // A point at charge 0 with mean 0 and spread 0 anchors both interpolations below the
        // lowest known charge.
        var chargesOrg = new[] { 0d }.Concat(original.SingleChargeDatas.Select(s => (double)s.Charge)).ToList();
        var meansOrg = new[] { 0d }.Concat(original.SingleChargeDatas.Select(s => s.Mean)).ToList();
        var stdDevsOrg = new[] { 0d }.Concat(original.SingleChargeDatas.Select(s => s.StandardDeviation)).ToList();

        var meanInterpolation = Interpolate.Linear(chargesOrg, meansOrg);
        // An extra point of zero spread at maxCharge + 1 narrows the spread toward the top. For
        // example, a known charge 2 with mean 10 and spread 1 gives charge 1 a mean of 5 and a
        // spread of 0.5.
        var stdDevInterpolation = Interpolate.Linear(chargesOrg.Concat([maxCharge + 1]), stdDevsOrg.Concat([0d]));

        for (int i = 1; i <= maxCharge; i++)
        {
            // Duplicate charges in the original make SingleOrDefault throw.
            var single = original.SingleChargeDatas.SingleOrDefault(s => s.Charge == i);

            if (single is not null)
            {
                datas.Add(single);
                continue;
            }
            
            var mean = meanInterpolation.Interpolate(i);
            var stdDev = stdDevInterpolation.Interpolate(i);
            datas.Add(new GaussianSingleChargeEmpiricalData(i, mean, stdDev));

        }
        return new GaussianInterpolatedChargeData(datas);
    }
}
