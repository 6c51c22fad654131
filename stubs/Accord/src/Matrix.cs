// Stands in for Accord.Math's Matrix helpers (Transpose, Dot, Rank, GetColumns),
// handing the work on to MathNet.Numerics.
using System.Linq;
using MathNet.Numerics.LinearAlgebra;

namespace Accord.Math
{
    public static class Matrix
    {
        /// <summary>
        /// Rows become columns; the matrix must be rectangular.
        /// </summary>
        public static double[][] Transpose(double[][] matrix)
        {
            return Matrix<double>.Build.DenseOfRowArrays(matrix).Transpose().ToRowArrays();
        }

        /// <summary>
        /// Matrix times column vector.
        /// </summary>
        public static double[] Dot(double[][] matrix, double[] columnVector)
        {
            return (Matrix<double>.Build.DenseOfRowArrays(matrix) * Vector<double>.Build.DenseOfArray(columnVector)).ToArray();
        }

        /// <summary>
        /// Number of linearly independent columns, from the singular values.
        /// </summary>
        public static int Rank(double[,] matrix)
        {
            return Matrix<double>.Build.DenseOfArray(matrix).Rank();
        }

        /// <summary>
        /// A new matrix made of the given columns, in the given order.
        /// </summary>
        public static double[][] GetColumns(this double[][] matrix, int[] indexes)
        {
            return matrix.Select(row => indexes.Select(i => row[i]).ToArray()).ToArray();
        }
    }
}
