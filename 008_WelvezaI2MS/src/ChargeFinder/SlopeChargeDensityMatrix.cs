/*
 * Builds and queries a table of cumulative slope probabilities for each charge. Row charge − 1
 * holds, in column c, the fraction of that charge's slopes at or below c × slopeDelta.
 * CreateFromCalibrationData fills rows for calibrated charges straight from their slopes and
 * records slope quantiles for each. It then fits a line per quantile across charges and fills
 * every other charge up to the highest from those lines. GetChargeLikelihoods turns the table into
 * per-charge probabilities for a slope interval by interpolating the cumulative values at both
 * ends and subtracting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics;
using Welveza.Tools;

namespace Welveza.I2MS.ChargeFinder;

public class SlopeChargeDensityMatrix
{
    private double _slopeDelta;
    /// <summary>
    /// Row index is charge − 1; column c is the slope c × _slopeDelta.
    /// </summary>
    private double[,] _chargeSlopeCumulativeProbabilityMatrix; // charge x slope


    public SlopeChargeDensityMatrix(double[,] chargeSlopeCumulativeProbabilityMatrix, double slopeDelta)
    {
        _chargeSlopeCumulativeProbabilityMatrix = chargeSlopeCumulativeProbabilityMatrix;
        _slopeDelta = slopeDelta;
    }

    public double SlopeDelta => _slopeDelta;
    public double[,] Matrix => _chargeSlopeCumulativeProbabilityMatrix;


    /// <summary>
    /// Returns the available charge likelihoods ordered by the charge state between minSlope and maxSlope.
    /// </summary>
    public double[] GetChargeLikelihoods(double minSlope, double maxSlope)
    {
        if (minSlope >= maxSlope)
        {
            throw new ArgumentException("Min slope must be strictly less than max slope.");
        }

        // Slopes become fractional column indexes, e.g. with slopeDelta 0.5, minSlope 1.25 gives
        // 2.5 and maxSlope 2.0 gives 4.
        double leftFlatMassIdx = minSlope / _slopeDelta;
        double rightFlatMassIdx = maxSlope / _slopeDelta;

        if (leftFlatMassIdx < 0)
        {
            leftFlatMassIdx = 0;
        }

        // Clamping right to the last column guarantees the flooredX + 1 reads below stay in range,
        // since a non-integer index lies strictly below the last column.
        if (rightFlatMassIdx > _chargeSlopeCumulativeProbabilityMatrix.GetLength(1) - 1)
        {
            rightFlatMassIdx = _chargeSlopeCumulativeProbabilityMatrix.GetLength(1) - 1;
        }

        double[] chargeLikelihoods = new double[_chargeSlopeCumulativeProbabilityMatrix.GetLength(0)];

        // An interval lying wholly above the table, or collapsed by clamping, yields all zeros.
        if (leftFlatMassIdx >= rightFlatMassIdx)
        {
            return chargeLikelihoods;
        }

        int flooredLeft = (int)Math.Floor(leftFlatMassIdx);
        int flooredRight = (int)Math.Floor(rightFlatMassIdx);

        for (int charge = 0; charge < _chargeSlopeCumulativeProbabilityMatrix.GetLength(0); charge++)
        {
            double leftFlatCumulativeProb;
            if (flooredLeft == leftFlatMassIdx)
            {
                leftFlatCumulativeProb = _chargeSlopeCumulativeProbabilityMatrix[charge, flooredLeft];
            }
            else
            {
                // Builds the line through the two neighbouring columns and evaluates it at the
                // fractional index, e.g. 2.5 takes the midpoint of columns 2 and 3.
                leftFlatCumulativeProb = MathUtility
                    .LinearInterpolationToFindY((double)flooredLeft, _chargeSlopeCumulativeProbabilityMatrix[charge, flooredLeft],
                        (double)flooredLeft + 1, _chargeSlopeCumulativeProbabilityMatrix[charge, flooredLeft + 1])(leftFlatMassIdx);
            }

            double rightFlatCumulativeProb;
            if (flooredRight == rightFlatMassIdx)
            {
                rightFlatCumulativeProb = _chargeSlopeCumulativeProbabilityMatrix[charge, flooredRight];
            }
            else
            {
                rightFlatCumulativeProb = MathUtility
                    .LinearInterpolationToFindY((double)flooredRight, _chargeSlopeCumulativeProbabilityMatrix[charge, flooredRight],
                        (double)flooredRight + 1, _chargeSlopeCumulativeProbabilityMatrix[charge, flooredRight + 1])(rightFlatMassIdx);
            }

            // Entry charge − 1 is the probability mass between the two slopes for that charge.
            chargeLikelihoods[charge] = rightFlatCumulativeProb - leftFlatCumulativeProb;
        }

        return chargeLikelihoods;
    }

    public static SlopeChargeDensityMatrix CreateFromCalibrationData(IList<EmpiricalSingleChargeData> empiricalSingleChargeDatas, int numSlopeRows, int inverseQuantileFraction)
    {
        // Sorting puts the highest calibrated charge last, which sets the number of rows.
        empiricalSingleChargeDatas = empiricalSingleChargeDatas
            .OrderBy(e => e.Charge).ToArray();

        int numCharge = empiricalSingleChargeDatas.Last().Charge;
        // Last() is taken as each set's largest slope, so OrderedSlopes are expected ascending.
        // slopeDelta below makes the final column land on maxSlope, e.g. 10 / (101 − 1) = 0.1.
        double maxSlope = empiricalSingleChargeDatas.Max(e => e.OrderedSlopes.Last());

        // ROWS: charge - 1
        // COLS: cumulative fraction
        double slopeDelta = maxSlope / (numSlopeRows - 1);
        double[,] chargeSlopeCumulativeProbabilityMatrix = new double[numCharge, numSlopeRows];

        // ROWS: calibration charge
        // COLS: quantile
        double[,] calQuantiles = new double[empiricalSingleChargeDatas.Count, inverseQuantileFraction + 1];
        // e.g. inverseQuantileFraction 4 gives interval 0.25 and quantile levels 0, 0.25, 0.5,
        // 0.75, 1.
        double ccfQuantileInterval = 1d / inverseQuantileFraction;

        for (int i = 0; i < empiricalSingleChargeDatas.Count; i++)
        {
            var currCalibrationCharge = empiricalSingleChargeDatas[i];
            int currCharge = currCalibrationCharge.Charge;
            int numCoeffsWithCurrCharge = currCalibrationCharge.OrderedSlopes.Length;
            int ccfIndex = 0, quantileFractionIndex = 0;

            for (int j = 0; j < numCoeffsWithCurrCharge; j++)
            {
                var currCoefficient = currCalibrationCharge.OrderedSlopes[j];
                // Fraction of the set lying before slope j, i.e. j / n.
                double currFractional = (double)j / numCoeffsWithCurrCharge;

                // Each column boundary ccfIndex * slopeDelta that this slope exceeds gets
                // the fraction of slopes below it. The j-- call re-examines the same slope, so one
                // slope can close several boundaries.
                if (ccfIndex < numSlopeRows && currCoefficient > ccfIndex * slopeDelta)
                {
                    // e.g. slopes {1, 2, 3, 4} with slopeDelta 1.5: boundary 0 gets 0, 1.5 gets
                    // 0.25, 3.0 gets 0.75, and 4.5 gets 1 after the loop.
                    chargeSlopeCumulativeProbabilityMatrix[currCharge - 1, ccfIndex] = currFractional;

                    ccfIndex++;
                    j--;
                    continue;
                }

                // Quantile q records the first slope whose preceding fraction exceeds q ×
                // interval; boundaries are always written before quantiles for the same slope.
                if (quantileFractionIndex < inverseQuantileFraction && currFractional > quantileFractionIndex * ccfQuantileInterval)
                {
                    calQuantiles[i, quantileFractionIndex] = currCoefficient;

                    quantileFractionIndex++;
                    j--;
                    continue;
                }

                // The top quantile column is the set's largest slope.
                if (j >= numCoeffsWithCurrCharge - 1)
                {
                    calQuantiles[i, inverseQuantileFraction] = currCoefficient;
                }
            }

            // Boundaries at or beyond the largest slope hold the whole set.
            for (; ccfIndex < numSlopeRows; ccfIndex++)
            {
                chargeSlopeCumulativeProbabilityMatrix[currCharge - 1, ccfIndex] = 1d;
            }
        }

        var quantileFits = new QuantileRegression[inverseQuantileFraction + 1];
        var calCharges = empiricalSingleChargeDatas.Select(e => (double)e.Charge).ToArray();
        // Each quantile level gets its own straight-line fit of slope against calibration charge.
        for (int quantileIndex = 0; quantileIndex < inverseQuantileFraction + 1; quantileIndex++)
        {
            double[] currFamilyQuantile = Enumerable.Range(0, empiricalSingleChargeDatas.Count).Select(i => calQuantiles[i, quantileIndex]).ToArray();

            var (fitIntercept, fitSlope) = MathNet.Numerics.Fit.Line(calCharges, currFamilyQuantile);
            double currRSquared = MathNet.Numerics.GoodnessOfFit.RSquared(calCharges.Select(c => fitSlope * c + fitIntercept), currFamilyQuantile);

            var currQuantileFit = new QuantileRegression(ccfQuantileInterval * quantileIndex, fitSlope, fitIntercept, currRSquared);
            quantileFits[quantileIndex] = currQuantileFit;

            // R² is only printed; it does not affect the table.
            Console.WriteLine($"Goodness of fit of quantile {currQuantileFit.Quantile}: {currQuantileFit.RSquared}");
        }

        // Every charge from 1 to the highest with no calibration data; these rows come only from
        // the fitted lines.
        int[] distinctCharges = Enumerable.Range(1, numCharge).Except(empiricalSingleChargeDatas.Select(e => e.Charge).ToArray()).ToArray(); // The rest of the charges to estimate
        var quantileFractionsAfterFirst = quantileFits.Select(q => q.Quantile).ToArray();

        foreach (var charge in distinctCharges)
        {
            // Predicted slope at each quantile level for this charge, in quantile order.
            var fromQuantilesToCharge = quantileFits.Select(q => q.Slope * charge + q.Intercept).ToArray();

            // determine which are floor and ceiling of charge
            int nextIndex = 0;
            for (int ccfIndex = 0; ccfIndex < numSlopeRows; ccfIndex++)
            {
                // This uses the same column boundary as in the calibration pass, ccfIndex *
                // slopeDelta.
                double currMass = slopeDelta * ccfIndex;

                // nextIndex counts the predicted quantile slopes at or below the boundary;
                // boundaries only grow, so it carries over between columns. The walk assumes these
                // predicted slopes increase with quantile.
                while (nextIndex < fromQuantilesToCharge.Length && fromQuantilesToCharge[nextIndex] <= currMass)
                {
                    nextIndex++;
                }

                // Every predicted quantile lies at or below this boundary.
                if (nextIndex >= fromQuantilesToCharge.Length)
                {
                    // set value to one.
                    chargeSlopeCumulativeProbabilityMatrix[charge - 1, ccfIndex] = 1d;
                    continue;
                }

                // No predicted quantile reaches this boundary.
                if (nextIndex == 0)
                {
                    // set value to zero.
                    chargeSlopeCumulativeProbabilityMatrix[charge - 1, ccfIndex] = 0;
                    continue;
                }

                // lowCharge is the predicted slope of quantile nextIndex − 1, the one just below
                // the boundary.
                double lowCharge = fromQuantilesToCharge[nextIndex - 1];

                // Interpolates between neighbouring quantile levels, e.g. interval 0.25, predicted
                // slopes {1, 2, 3, 4, 5}, boundary 2.5: nextIndex 2, so 0.25 + 0.5 × 0.25 = 0.375.
                chargeSlopeCumulativeProbabilityMatrix[charge - 1, ccfIndex] = quantileFractionsAfterFirst[nextIndex - 1] +
                    ((currMass - lowCharge) / (fromQuantilesToCharge[nextIndex] - lowCharge)) *
                        ccfQuantileInterval;
            }
        }

        return new SlopeChargeDensityMatrix(chargeSlopeCumulativeProbabilityMatrix, slopeDelta);
    }

    /// <summary>
    /// One quantile level's line fit across charges, slope value = Slope × charge + Intercept, with
    /// its R².
    /// </summary>
    private class QuantileRegression
    {
        public QuantileRegression(double quantile, double slope, double intercept, double rSquared)
        {
            Quantile = quantile;
            Slope = slope;
            Intercept = intercept;
            RSquared = rSquared;
        }


        public double Quantile { get; set; }
        public double Slope { get; set; }
        public double Intercept { get; set; }
        public double RSquared { get; set; }
    }
}
