/*
 * Scores candidate charge states for one target mass from a set of charge-assigned ions. Run sorts
 * the caller's array by m/z in place, splits it into ions whose mass lies within half of
 * massSearchWidth of the target and all others, and reads the charge range off the first and last
 * targeted ions. Per charge it counts targeted ions, and other ions that land near the target's
 * m/z at that charge, then scores each charge as targeted/(targeted+other). Every per-charge array
 * shares one index, maxZ minus charge.
 */
namespace Welveza.I2MS;

using System.Collections.Generic;
using System.ComponentModel;
using Welveza.I2MS.ChargeAssignment;
using Welveza.Tools;

/// <summary>A conglomerate peak m/z and charge assignment algorithm</summary>
/// <param name="parameters"></param>
/// <remarks>
/// See:
/// Yang X, Gross ML. Near-Native Top-Down FTMS for Charge States, Intact Masses, and Higher Order Structures 
/// Determination of Proteins and Protein Complexes. 
/// Anal Chem. 2016; 88(17):8641-8648. doi:10.1021/acs.analchem.6b02127
/// </remarks>
public class Fisher(Fisher.Parameters parameters)
{
    private Fisher.Parameters _parameters = parameters;

    /// <summary>
    /// Both widths are read through these string keys; EnsureDefaultValues supplies 0.8 and 20.0,
    /// and each width is later halved into a ± window.
    /// </summary>
    public class Parameters : ParametersBase
    {
        [Description("The search width for coisolates relative to a target m/z peak")]
        public static string mzIsolationWidth = "mzIsolationWidth";

        [Description("The search width assigning ions to a conglomerate target mass peak")]
        public static string massSearchWidth = "massSearchWidth";

        public override void EnsureDefaultValues()
        {
            SetParameter(mzIsolationWidth, 0.8);
            SetParameter(massSearchWidth, 20.0);
        }
    }

    /// <summary>
    /// One result per candidate charge; Mz is the target mass converted at Charge, and the counts
    /// and Score come from slot maxZ minus Charge.
    /// </summary>
    public class FisherTarget
    {
        public double Mass { get; set; }
        public double Mz { get; set; }
        public int Charge { get; set; }
        public int NumTargetedIons { get; set; }
        public int NumOtherIons { get; set; }
        public double Score { get; set; }
    }

    /// <summary>Given a target peak mass, return a peak m/z and charge for it</summary>
    /// <param name="mass"></param>
    /// <param name="chargeAssignedIons"></param>
    /// <returns></returns>
    public FisherTarget[] Run(double mass, IChargeAssignedIon[] chargeAssignedIons)
    {
        // Pull consts out of Parameters.
        var mzIandloWidth = _parameters.GetParameter<double>(Parameters.mzIsolationWidth);
        var massSearchWidth = _parameters.GetParameter<double>(Parameters.massSearchWidth);

        // Put chargeAssignedIons into m/z order.
        Array.Sort(
            chargeAssignedIons,
            (x, y) => x.Mz.CompareTo(y.Mz));

        // Separate ions into those that will score well, and all other ions
        var (targetedIons, theRest) = SortIons(chargeAssignedIons, mass, massSearchWidth);
        // With no targeted ions, GetPossibleChargeStates would have no first or last ion to read.
        if (targetedIons.Length == 0)
            throw new Exception("No ions in mass window");

        // compute the number of possible charge states
        var (maxZ, numZ) = GetPossibleChargeStates(targetedIons);
        var numTarget = CountTargetedIons(targetedIons, maxZ, numZ);
        var numOther = CountOtherIons(theRest, maxZ, numZ, mass, mzIandloWidth);
        var scores = ScoreFisher(numTarget, numOther);
        return CreateTargets(mass, maxZ, numZ, numTarget, numOther, scores);
    }

    /// <summary>
    /// The ions are in ascending m/z, so maxZ is the first ion's charge and numZ spans to the last
    /// one inclusive: charges 25 and 20 give maxZ 25, numZ 6.
    /// </summary>
    internal static (int maxZ, int numZ) GetPossibleChargeStates(IChargeAssignedIon[] targetedIons)
    {
        var maxZ = targetedIons[0].Charge;
        var numZ = Math.Abs(maxZ - targetedIons[^1].Charge) + 1;
        return (maxZ, numZ);
    }

    internal (IChargeAssignedIon[] targeted, IChargeAssignedIon[] theRest) SortIons(
        IChargeAssignedIon[] ions,
        double mass,
        double massSearchWidth)
    {
        ICollection<IChargeAssignedIon> targetedIons = new List<IChargeAssignedIon>();
        ICollection<IChargeAssignedIon> theRest = new List<IChargeAssignedIon>();
        for (var i = 0; i < ions.Length; i++)
        {
            // With the default width 20.0 an ion is targeted when its mass is within 10 of the
            // target; the strict < sends an ion exactly 10 away to theRest.
            if (Math.Abs(mass - ChargeAssignmentUtility.GetMass(ions[i])) < 0.5 * massSearchWidth)
                targetedIons.Add(ions[i]);
            else
                theRest.Add(ions[i]);
        }

        var target = targetedIons.ToArray();
        var otherIons = theRest.ToArray();
        Array.Sort(target, (x, y) => x.Mz.CompareTo(y.Mz));
        Array.Sort(otherIons, (x, y) => x.Mz.CompareTo(y.Mz));
        return (target, otherIons);
    }

    internal int[] CountTargetedIons(IChargeAssignedIon[] ions, int maxZ, int numZ)
    {
        var numTarget = new int[numZ];
        foreach (var ion in ions)
        {
            numTarget[maxZ - ion.Charge]++;
        }

        return numTarget;
    }

    internal int[] CountOtherIons(IChargeAssignedIon[] ions, int maxZ, int numZ, double mass, double mzIsoWidth)
    {
        var numOther = new int[numZ];
        foreach (var ion in ions)
        {
            // Rounds the charge the target mass would need to produce this ion's m/z; charges
            // outside maxZ-numZ+1 to maxZ have no slot and are skipped.
            var charge = (int)Math.Round(ProteomicsUtility.FindCharge(mass, ion.Mz, true), 0);
            if (charge > maxZ || charge < maxZ - numZ + 1)
                continue;
            // Despite its name this holds the target's m/z at that charge, using proton mass
            // 1.007276466; the default width 0.8 counts ions within 0.4 of it.
            var monoMass = ProteomicsUtility.ConvertMassToMz(mass, charge, 1.007276466);
            if (Math.Abs(ion.Mz - monoMass) < .5 * mzIsoWidth)
                numOther[maxZ - charge]++;
        }

        return numOther;
    }

    internal double[] ScoreFisher(int[] numTarget, int[] numOther)
    {
        // A straight ratio of "wins/(losses+wins)"
        var scores = new double[numTarget.Length];
        for (var i = 0; i < numTarget.Length; i++)
        {
            // For example, 3 targeted and 1 other give 0.75; a slot where both counts are zero
            // gives 0/0, which is NaN in double arithmetic.
            scores[i] = Convert.ToDouble(numTarget[i]) / Convert.ToDouble(numOther[i] + numTarget[i]);
        }

        return scores;
    }

    internal FisherTarget[] CreateTargets(double mass, int maxZ, int numZ, int[] numTarget, int[] numOther,
        double[] scores)
    {
        var ot = new List<FisherTarget>();
        // Walks from maxZ down numZ charges, so the output keeps the same descending-charge order
        // as the count and score arrays.
        for (var ch = maxZ; ch > maxZ - numZ; ch--)
        {
            var mz = ProteomicsUtility.ConvertMassToMz(mass, ch, 1.007276466);
            ot.Add(new FisherTarget
            {
                Mass = mass,
                Mz = mz,
                Charge = ch,
                NumTargetedIons = numTarget[maxZ - ch],
                NumOtherIons = numOther[maxZ - ch],
                Score = scores[maxZ - ch],
            });
        }

        return ot.ToArray();
    }
}
