/*
 * Fits a two-parameter model, scan count and lambda, to observed isotope intensities. It does this
 * by bounded BFGS minimisation of PoissonModelObjectiveFunction, whose value is a relative RMS
 * residual. FitMultiIons fits once from the caller's guess, then refits with lambda repeatedly
 * doubled, and then, starting again from the guess, repeatedly halved. It keeps the
 * lowest-residual fit and stops once one falls below the residual tolerance. FitMultiIons2 instead
 * refits from the best point so far with wider bounds. Both wrap the estimates and the fitted
 * curve in MultiIonModellerResult.
 */
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.Optimization;

namespace Welveza.I2MS.SpectrumCreation
{
    public class MultiIonPoissonModeller
    {
        /// <summary>
        /// Relative RMS residual below which a fit is accepted and no more restarts are tried.
        /// </summary>
        private double _residualTolerance;
        /// <summary>
        /// Restart budget after the first fit; FitMultiIons splits it between doubling and halving
        /// lambda, FitMultiIons2 spends it all on refits.
        /// </summary>
        private int _maxIterations;
        /// <summary>
        /// These three tolerances and the iteration cap are passed unchanged to every
        /// BfgsBMinimizer.
        /// </summary>
        private double _gradientTolerance;
        private double _parameterTolerance;
        private double _functionProgressTolerance;
        private int _minimizerMaxIterations;

        public MultiIonPoissonModeller(double residualTolerance = 0.1,
            int maxIterations = 9,
            double gradientTolerance = 1e-10,
            double parameterTolerance = 1e-10,
            double functionProgressTolerance = 1e-10,
            int minimizerMaxIterations = 1000)
        {
            this._residualTolerance = residualTolerance;
            this._maxIterations = maxIterations;
            this._gradientTolerance = gradientTolerance;
            this._parameterTolerance = parameterTolerance;
            this._functionProgressTolerance = functionProgressTolerance;
            this._minimizerMaxIterations = minimizerMaxIterations;
        }

        /// <summary>
        /// Both lists must index the same isotopes, and the observed values must not all be zero.
        /// </summary>
        public MultiIonModellerResult FitMultiIons(IList<double> theoreticalIsotopes,
            IList<double> observedIsotopes,
            double initialGuessNumScans,
            double initialGuessLambda)
        {
            var V = Vector<double>.Build;

            var initialGuess = V.Dense([initialGuessNumScans, initialGuessLambda]); //(scans, lambda)
            var currentGuess = initialGuess;
            var obj = new PoissonModelObjectiveFunction(theoreticalIsotopes, observedIsotopes);

            int iterationCounter = 0;
            var minimizer = new BfgsBMinimizer(_gradientTolerance, _parameterTolerance, _functionProgressTolerance, _minimizerMaxIterations);
            // Bounds are scans in [1, 100000 × guess] and lambda in [1e-10, 1000000 × guess]; the
            // lambda floor keeps 1/lambda in the gradient finite. The guesses must be large enough
            // that each upper bound exceeds its lower bound.
            var result = minimizer.FindMinimum(obj, V.Dense([1.0, 1e-10]), V.Dense([currentGuess[0] * 100000, currentGuess[1] * 1000000]), currentGuess);
            // With the default budget of 9 this allows 9 − (9 − 1)/2 = 5 doubling tries. Up to 4
            // remain for halving, and an accepted fit ends both loops because the halving loop
            // checks the same residual first.
            while (iterationCounter < _maxIterations - (_maxIterations - 1) / 2)
            {
                if (result.FunctionInfoAtMinimum.Value < _residualTolerance)
                {
                    break;
                }
                // Only lambda moves, e.g. 0.01 becomes 0.02, 0.04 and so on, and its upper bound
                // scales with each new start.
                currentGuess = V.Dense([currentGuess[0], currentGuess[1] * 2]);
                iterationCounter++;
                // A restart replaces the kept result only when strictly better, so ties keep the
                // earlier fit.
                var result2 = minimizer.FindMinimum(obj, V.Dense([1.0, 1e-10]), V.Dense([currentGuess[0] * 100000, currentGuess[1] * 1000000]), currentGuess);
                if (result2.FunctionInfoAtMinimum.Value < result.FunctionInfoAtMinimum.Value)
                {
                    result = result2;
                }
            }

            // Halving starts again from the caller's guess, not from the last doubled lambda.
            currentGuess = initialGuess;
            // The counter is not reset, so this loop only uses the tries the doubling loop left
            // over.
            while (iterationCounter < _maxIterations)
            {
                if (result.FunctionInfoAtMinimum.Value < _residualTolerance)
                {
                    break;
                }
                currentGuess = V.Dense([currentGuess[0], currentGuess[1] / 2]);
                iterationCounter++;
                var result2 = minimizer.FindMinimum(obj, V.Dense([1.0, 1e-10]), V.Dense([currentGuess[0] * 100000, currentGuess[1] * 1000000]), currentGuess);
                if (result2.FunctionInfoAtMinimum.Value < result.FunctionInfoAtMinimum.Value)
                {
                    result = result2;
                }
            }

            // The cast relies on the reported evaluation object coming from obj, so its Fit holds
            // the predictions from that object's latest EvaluateAt.
            var fit = ((PoissonModelObjectiveFunction)result.FunctionInfoAtMinimum).Fit;
            return new MultiIonModellerResult(result.FunctionInfoAtMinimum.Value, result.MinimizingPoint[0], result.MinimizingPoint[1], fit);
        }

        public MultiIonModellerResult FitMultiIons2(IList<double> theoreticalIsotopes,
            IList<double> observedIsotopes,
            double initialGuessNumScans,
            double initialGuessLambda)
        {
            var V = Vector<double>.Build;

            var initialGuess = V.Dense([initialGuessNumScans, initialGuessLambda]); //(scans, lambda)
            var currentGuess = initialGuess;
            var obj = new PoissonModelObjectiveFunction(theoreticalIsotopes, observedIsotopes);

            int iterationCounter = 0;
            var minimizer = new BfgsBMinimizer(_gradientTolerance, _parameterTolerance, _functionProgressTolerance, _minimizerMaxIterations);
            // This first fit caps each parameter at twice the guess; later refits widen the caps
            // to FitMultiIons' factors.
            var result = minimizer.FindMinimum(obj, V.Dense([1.0, 1e-10]), V.Dense([currentGuess[0] * 2, currentGuess[1] * 2]), currentGuess);
            while (iterationCounter < _maxIterations)
            {
                if (result.FunctionInfoAtMinimum.Value < _residualTolerance)
                {
                    break;
                }
                // Every refit starts from the kept best point.
                currentGuess = result.MinimizingPoint;
                iterationCounter++;
                var result2 = minimizer.FindMinimum(obj, V.Dense([1.0, 1e-10]), V.Dense([currentGuess[0] * 100000, currentGuess[1] * 1000000]), currentGuess);
                if (result2.FunctionInfoAtMinimum.Value < result.FunctionInfoAtMinimum.Value)
                {
                    result = result2;
                }
            }
            var fit = ((PoissonModelObjectiveFunction)result.FunctionInfoAtMinimum).Fit;
            return new MultiIonModellerResult(result.FunctionInfoAtMinimum.Value, result.MinimizingPoint[0], result.MinimizingPoint[1], fit);
        }

        public class MultiIonModellerResult
        {
            public MultiIonModellerResult(double residual, double estimatedNumScans, double estimatedLambda, IList<double> fit)
            {
                this.Residual = residual;
                this.EstimatedNumScans = estimatedNumScans;
                this.EstimatedLambda = estimatedLambda;
                this.Fit = fit;
            }

            public double Residual { get; }
            public double EstimatedNumScans { get; }
            public double EstimatedLambda { get; }
            /// <summary>
            /// Product of the fitted parameters, e.g. 20 scans × lambda 0.5 gives 10.
            /// </summary>
            public double EstimatedAbundance => EstimatedNumScans * EstimatedLambda;
            public IList<double> Fit { get; }
        }
    }
}
