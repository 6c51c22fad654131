/*
 * Objective for the bounded minimiser. At a point (numScans, lambda) it predicts each isotope from
 * its theoretical value t as numScans·lambda·t·e^(−lambda·t). Its value is the square root of the
 * summed squared residuals over the observed sum of squares, returned with the analytic gradient.
 * Each EvaluateAt overwrites Point, Value, Gradient and Fit, while CreateNew and Fork give
 * separate instances over the same isotope lists.
 */
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.Optimization;

namespace Welveza.I2MS.SpectrumCreation
{
    public class PoissonModelObjectiveFunction : IObjectiveFunction
    {
        private IList<double> _theoreticalIsotopes;
        private IList<double> _observedIsotopes;
        private double _observedSumOfSquares;
        private object _padlock;

        public IList<double> Fit { get; private set; } = [];
        public IList<double> ExpectedIsotopesAtPoint { get; private set; } = [];

        public PoissonModelObjectiveFunction(IList<double> theoreticalIsotopes, IList<double> observedIsotopes)
        {
            this._theoreticalIsotopes = theoreticalIsotopes;
            this._observedIsotopes = observedIsotopes;
            // Denominator of the relative residual, so the observed values must not all be zero.
            this._observedSumOfSquares = observedIsotopes.Sum(d => d * d);
            this._padlock = new object();
            this.Point = Vector<double>.Build.Dense(2);
            this.Gradient = Vector<double>.Build.Dense(2);
        }

        public double Value { get; private set; }
        public bool IsGradientSupported => true;
        public Vector<double> Gradient { get; set; }

        public PoissonModelObjectiveFunction CreateNewAux()
        {
            return new PoissonModelObjectiveFunction(_theoreticalIsotopes, _observedIsotopes) { _padlock = this._padlock };
        }

        IObjectiveFunction IObjectiveFunctionEvaluation.CreateNew()
        {
            return CreateNewAux();
        }

        public Vector<double> Point { get; set; }
        public bool IsHessianSupported { get; }
        public Matrix<double> Hessian => null;

        /// <summary>
        /// Observed values are read by theoretical index, so the observed list must be at least as
        /// long.
        /// </summary>
        public void EvaluateAt(Vector<double> point)
        {
            var V = Vector<double>.Build;

            var numScans = point[0];
            var lambda = point[1];
            var poisson = GetPoisson(lambda);
            var residual = GetResidual(numScans);
            double valueSumOfSquares = 0;
            double gradSumOfProducts = 0;
            double gradSumOfProducts2 = 0;
            var fit = new double[_theoreticalIsotopes.Count];

            for (var i = 0; i < _theoreticalIsotopes.Count; i++)
            {
                var mass = _theoreticalIsotopes[i];
                var observed = _observedIsotopes[i];
                var unweightedPredicted = poisson(mass);
                // Example: numScans 10, lambda 0.5, t 1 gives 0.5·e^−0.5 ≈ 0.303 unweighted, 3.03
                // predicted, and against an observed 3 a residual of 0.03.
                var predicted = residual(observed, unweightedPredicted);
                fit[i] = unweightedPredicted * numScans;
                valueSumOfSquares += predicted * predicted;
                gradSumOfProducts += predicted * unweightedPredicted;
                // 1/lambda − t is the lambda-derivative of lambda·t·e^(−lambda·t) divided by that
                // value.
                gradSumOfProducts2 += predicted * unweightedPredicted * ((1 / lambda) - mass);
            }

            // For value √(S/O), each partial is Σ r·∂r/∂p over value·O; dividing by O/numScans
            // applies the numScans factor in ∂r/∂lambda.
            valueSumOfSquares = Math.Sqrt(valueSumOfSquares / _observedSumOfSquares);
            gradSumOfProducts /= valueSumOfSquares * _observedSumOfSquares;
            gradSumOfProducts2 /= valueSumOfSquares * _observedSumOfSquares / numScans;

            Point = point;
            Value = valueSumOfSquares;
            Gradient = V.Dense([gradSumOfProducts, gradSumOfProducts2]);
            Fit = fit;
        }

        /// <summary>
        /// The clone shares the value and gets copies of point and gradient, but its Fit stays
        /// empty until it evaluates.
        /// </summary>
        public IObjectiveFunction Fork()
        {
            var clone = CreateNewAux();
            clone.Point = this.Point.Clone();
            clone.Value = this.Value;
            clone.Gradient = this.Gradient.Clone();
            clone._padlock = this._padlock;
            return clone;
        }

        private Func<double, double> GetPoisson(double lambda)
        {
            return (t) =>
            {
                return lambda * t * Math.Exp(-lambda * t);
            };
        }

        private Func<double, double, double> GetResidual(double a)
        {
            return (o, p) =>
            {
                return p * a - o;
            };
        }
    }
}
