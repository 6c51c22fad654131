// Stands in for Accord.Statistics' NonNegativeLeastSquares learner: the Lawson-Hanson active-set
// method, with the unconstrained sub-problems solved by MathNet.Numerics.
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;

namespace Accord.Statistics.Models.Regression.Fitting
{
    /// <summary>
    /// Finds weights x >= 0 minimising |Ax - b|, where the rows of A are the inputs and b the outputs.
    /// </summary>
    public class NonNegativeLeastSquares
    {
        /// <summary>Most variables moved into the passive set before giving up.</summary>
        public int MaxIterations { get; set; } = 100;

        /// <summary>A variable is freed only when its gradient exceeds this.</summary>
        public double Tolerance { get; set; } = 0.001;

        public NonNegativeLeastSquaresResult Learn(double[][] inputs, double[] outputs)
        {
            var a = Matrix<double>.Build.DenseOfRowArrays(inputs);
            var b = Vector<double>.Build.DenseOfArray(outputs);
            int n = a.ColumnCount;
            var x = Vector<double>.Build.Dense(n);
            var passive = new List<int>();

            for (int iteration = 0; iteration < MaxIterations; iteration++)
            {
                var gradient = a.TransposeThisAndMultiply(b - a * x);
                int next = -1;
                for (int j = 0; j < n; j++)
                    if (!passive.Contains(j) && gradient[j] > Tolerance && (next < 0 || gradient[j] > gradient[next]))
                        next = j;
                if (next < 0)
                    break;
                passive.Add(next);

                while (passive.Count > 0)
                {
                    var z = SolvePassive(a, b, passive, n);
                    if (passive.All(j => z[j] > 0))
                    {
                        x = z;
                        break;
                    }

                    // Step from x towards z as far as keeps every passive weight non-negative, then
                    // return the weights that reached zero to the active set.
                    double alpha = passive.Where(j => z[j] <= 0).Min(j => x[j] / (x[j] - z[j]));
                    x = x + alpha * (z - x);
                    passive.RemoveAll(j => x[j] <= 1e-15);
                    foreach (var j in Enumerable.Range(0, n).Where(j => !passive.Contains(j)))
                        x[j] = 0;
                }
            }

            return new NonNegativeLeastSquaresResult(x.ToArray());
        }

        private static Vector<double> SolvePassive(Matrix<double> a, Vector<double> b, List<int> passive, int n)
        {
            var columns = Matrix<double>.Build.DenseOfColumnVectors(passive.Select(j => a.Column(j)));
            var solution = columns.Svd().Solve(b);
            var z = Vector<double>.Build.Dense(n);
            for (int k = 0; k < passive.Count; k++)
                z[passive[k]] = solution[k];
            return z;
        }
    }

    /// <summary>
    /// The fitted weights, one per input column.
    /// </summary>
    public class NonNegativeLeastSquaresResult
    {
        public NonNegativeLeastSquaresResult(double[] weights)
        {
            Weights = weights;
        }

        public double[] Weights { get; }
    }
}
