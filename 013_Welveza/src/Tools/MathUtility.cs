using System.Runtime.CompilerServices;
using Quadruple;

namespace Welveza.Tools
{
    /// <summary>
    /// Small helpers shared across the tool: running extremes, first-of-max and min selection,
    /// tolerant comparison, interpolation and curve fitting. Ties always keep the earliest element.
    /// </summary>
    public static class MathUtility
    {
        #region Min and Max

        /// <summary>
        /// Replaces minimum with newValue if it would reduce minimum.
        /// </summary>
        /// <param name="newValue"></param>
        /// <param name="oldMinimum"></param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReplaceIfLess(double newValue, ref double oldMinimum)
        {
            // The comparison is strict, so an equal value leaves the stored minimum alone. A NaN
            // newValue compares false and is never taken.
            if (newValue < oldMinimum)
            {
                oldMinimum = newValue;
            }
        }

        /// <summary>
        /// Replaces minimum with newValue if it would reduce minimum.
        /// </summary>
        /// <param name="newValue"></param>
        /// <param name="oldMinimum"></param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReplaceIfLess(int newValue, ref int oldMinimum)
        {
            if (newValue < oldMinimum)
            {
                oldMinimum = newValue;
            }
        }

        /// <summary>
        /// Replaces maximum with newValue if it would increase maximum.
        /// </summary>
        /// <param name="newValue"></param>
        /// <param name="oldMaximum"></param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReplaceIfMore(double newValue, ref double oldMaximum)
        {
            // The comparison is strict, so equal values and NaN never replace the stored maximum.
            if (newValue > oldMaximum)
            {
                oldMaximum = newValue;
            }
        }

        /// <summary>
        /// Replaces maximum with newValue if it would increase maximum.
        /// </summary>
        /// <param name="newValue"></param>
        /// <param name="oldMaximum"></param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReplaceIfMore(int newValue, ref int oldMaximum)
        {
            if (newValue > oldMaximum)
            {
                oldMaximum = newValue;
            }
        }

        /// <summary>
        /// Replaces maximum with newValue if it would increase maximum.
        /// </summary>
        /// <param name="newValue"></param>
        /// <param name="oldMaximum"></param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReplaceIfMore(Quad newValue, ref Quad oldMaximum)
        {
            if (newValue > oldMaximum)
            {
                oldMaximum = newValue;
            }
        }

        /// <summary>
        /// Returns the element with the maximum value.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="selector"></param>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException"></exception>
        public static TSource FirstWithMax<TSource>(this IEnumerable<TSource> source, Func<TSource, double> selector)
        {
            using IEnumerator<TSource> enumerator = source.GetEnumerator();
            // An empty sequence has no first element, so it is rejected before the selector is
            // ever called.
            if (!enumerator.MoveNext())
            {
                throw new InvalidOperationException("Sequence has no elements.");
            }

            // The first element seeds the running maximum. This lets the loop use a strict
            // comparison without a sentinel value.
            TSource max = enumerator.Current;
            double maxValue = selector(max);

            // Continue through the sequence until we find the largest element.
            while (enumerator.MoveNext())
            {
                // The selector runs once per element, so a costly selector is not evaluated twice
                // for the running maximum.
                double currentValue = selector(enumerator.Current);
                // The strict greater-than keeps the earliest of several equal maxima. Changing it
                // to >= would return the last one instead.
                if (currentValue > maxValue)
                {
                    maxValue = currentValue;
                    max = enumerator.Current;
                }
            }

            return max;
        }

        /// <summary>
        /// Returns the element with the maximum value.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="selector"></param>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException"></exception>
        public static TSource FirstWithMax<TSource>(this IEnumerable<TSource> source, Func<TSource, Quad> selector)
        {
            using IEnumerator<TSource> enumerator = source.GetEnumerator();
            // Same contract as the double overload: an empty sequence throws before the selector
            // is called.
            if (!enumerator.MoveNext())
            {
                throw new InvalidOperationException("Sequence has no elements.");
            }

            TSource max = enumerator.Current;
            Quad maxValue = selector(max);

            // Continue through the sequence until we find the largest element.
            while (enumerator.MoveNext())
            {
                Quad currentValue = selector(enumerator.Current);
                // The strict comparison keeps the first of several equal maxima.
                if (currentValue > maxValue)
                {
                    maxValue = currentValue;
                    max = enumerator.Current;
                }
            }

            return max;
        }

        /// <summary>
        /// Returns the element with the minimum value.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="selector"></param>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException"></exception>
        public static TSource FirstWithMin<TSource>(this IEnumerable<TSource> source, Func<TSource, double> selector)
        {
            // Negating the key turns the minimum into the maximum of the negated values. Ties
            // therefore still resolve to the first element. For keys 3, 1, 1 the negated keys are
            // -3, -1, -1, and the first 1 is returned.
            return source.FirstWithMax((t) => -selector(t));
        }

        /// <summary>
        /// Returns the element with the maximum value.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="selector"></param>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException"></exception>
        public static TSource FirstWithMax<TSource>(this Span<TSource> source, Func<TSource, double> selector)
        {
            // The cast reuses the ReadOnlySpan overload, so both span kinds share one loop and one
            // empty-input check.
            return ((ReadOnlySpan<TSource>)source).FirstWithMax((t) => selector(t));
        }

        /// <summary>
        /// Returns the element with the minimum value.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="selector"></param>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException"></exception>
        public static TSource FirstWithMin<TSource>(this Span<TSource> source, Func<TSource, double> selector)
        {
            return ((ReadOnlySpan<TSource>)source).FirstWithMin((t) => selector(t));
        }

        /// <summary>
        /// Returns the element with the maximum value.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="selector"></param>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException"></exception>
        public static TSource FirstWithMax<TSource>(this ReadOnlySpan<TSource> source, Func<TSource, double> selector)
        {
            // An empty span throws the same exception as the enumerable overload, so callers see
            // one error type.
            if (source.IsEmpty || source.Length == 0)
            {
                throw new InvalidOperationException("Sequence has no elements.");
            }

            // Index 0 seeds the running maximum, so the loop starts at 1 and every element is
            // looked at exactly once.
            TSource max = source[0];
            double maxValue = selector(max);

            // Continue through the sequence until we find the largest element.
            for (int i = 1; i < source.Length; i++)
            {
                double currentValue = selector(source[i]);
                if (currentValue > maxValue)
                {
                    maxValue = currentValue;
                    max = source[i];
                }
            }

            return max;
        }

        /// <summary>
        /// Returns the element with the minimum value.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="selector"></param>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException"></exception>
        public static TSource FirstWithMin<TSource>(this ReadOnlySpan<TSource> source, Func<TSource, double> selector)
        {
            // Negation lets the minimum reuse the maximum search, including its first-wins tie
            // rule.
            return source.FirstWithMax((t) => -selector(t));
        }


        /// <summary>
        /// Returns the element with a value closest to a given value.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <param name="value"></param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static T FirstClosestTo<T>(this IEnumerable<T> source, double value, Func<T, double> selector)
        {
            // Distance is the absolute difference, so values equally far above and below the
            // target tie. The earlier element wins. For a target of 5 and keys 4, 6, the element
            // with 4 is returned.
            return source.FirstWithMin((Func<T, double>)((t) => Math.Abs(selector(t) - value)));
        }

        /// <summary>
        /// Provides the index of the first instance of the maximum value based on the selector function.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <param name="selector"></param>
        /// <returns>The index.</returns>
        public static int IndexOfMax<T>(this IList<T> source, Func<T, double> selector)
        {
            // A null or empty list is rejected up front, so the loop always has at least one
            // element.
            if (source == null || source.Count == 0)
            {
                throw new ArgumentException("source must contain values", "source");
            }

            int indexOfMax = -1;
            // The search starts from double.MinValue, and the strict comparison keeps the first
            // index among equal maxima.
            double max = double.MinValue;

            for (int i = 0; i < source.Count; i++)
            {
                double x = selector(source[i]);

                if (x > max)
                {
                    indexOfMax = i;
                    max = x;
                }
            }

            return indexOfMax;
        }

        #endregion

        #region Searching

        /// <summary>
        /// Returns the index of the first occurrence of an item that satisfies the condition.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="items"></param>
        /// <param name="predicate"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        public static int FindIndex<T>(this IEnumerable<T> items, Func<T, bool> predicate)
        {
            if (items == null) throw new ArgumentNullException("items");
            if (predicate == null) throw new ArgumentNullException("predicate");

            // The counter moves with the enumeration, so the returned index is the element's
            // position in enumeration order.
            int retVal = 0;
            foreach (var item in items)
            {
                // The search stops at the first match, so the rest of a lazy sequence is never
                // enumerated.
                if (predicate(item)) return retVal;
                retVal++;
            }
            // -1 means no element satisfied the predicate.
            return -1;
        }

        /// <summary>
        /// Returns the index of the first occurrence of an item that satisfies the condition.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="items"></param>
        /// <param name="predicate"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        public static int FindIndex<T>(this IList<T> items, Func<T, bool> predicate)
        {
            if (items == null)
            {
                throw new ArgumentNullException("items");
            }

            if (predicate == null)
            {
                throw new ArgumentNullException("predicate");
            }

            // Indexed access avoids creating an enumerator for lists. The result is the same as
            // the enumerable overload.
            for (int i = 0; i < items.Count; i++)
            {
                if (predicate(items[i]))
                {
                    return i;
                }
            }

            return -1;
        }

        #endregion

        #region Comparison

        /// <summary>
        /// Determines whether two values are equivalent within a relative epsilon.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns>TRUE if they are within a relative epsilon.</returns>
        public static bool EqualWithinRelativeEpsilon(double x, double y, double relativeEpsilon = 1e-15)
        {
            // Exact equality is checked first, so two zeros and two equal infinities count as
            // equal. The relative test alone would reject them.
            if (x == y)
            {
                return true;
            }
            else
            {
                double absXVal = Math.Abs(x), absYVal = Math.Abs(y);
                // The tolerance scales with the larger magnitude. For 1000 and 1000.5 with an
                // epsilon of 1e-3, the limit is 1.0005, so the values count as equal.
                double maxValue = absXVal > absYVal ? absXVal : absYVal;
                // The comparison is strict. When one value is 0 and the other is not, the limit is
                // |other| times epsilon. The difference equals |other|, so the values count as
                // equal only if epsilon exceeds 1.
                return Math.Abs(x - y) < (maxValue * relativeEpsilon);
            }
        }

        /// <summary>
        /// Determines whether two values are equivalent within a relative epsilon.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns>TRUE if they are within a relative epsilon.</returns>
        public static bool EqualWithinRelativeEpsilon(Quad x, Quad y, Quad relativeEpsilon)
        {
            // The Quad overload has the same rules: exact equality first, then a tolerance
            // relative to the larger magnitude.
            if (x == y)
            {
                return true;
            }
            else
            {
                Quad absXVal = Quad.Abs(x), absYVal = Quad.Abs(y);
                Quad maxValue = absXVal > absYVal ? absXVal : absYVal;
                return Quad.Abs(x - y) < (maxValue * relativeEpsilon);
            }
        }

        #endregion

        #region Interpolation

        /// <summary>
        /// Given two points x0y0 and x1y1, linearly interpolates to find X given Y.
        /// </summary>
        /// <param name="y"></param>
        /// <param name="x0"></param>
        /// <param name="y0"></param>
        /// <param name="x1"></param>
        /// <param name="y1"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double LinearInterpolationToFindX(double y, double x0, double y0, double x1, double y1)
        {
            // Solves the line through both points for x. y0 must differ from y1, or the division
            // is by zero. For (0,0) and (10,5), y = 2 gives x = 4.
            return (y - y0) * (x1 - x0) / (y1 - y0) + x0;
        }

        /// <summary>
        /// Given two points x0y0 and x1y1, linearly interpolates to find Y given X.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="x0"></param>
        /// <param name="y0"></param>
        /// <param name="x1"></param>
        /// <param name="y1"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double LinearInterpolationToFindY(double x, double x0, double y0, double x1, double y1)
        {
            // Solves the line through both points for y. x0 must differ from x1. For (0,0) and
            // (10,5), x = 4 gives y = 2.
            return (x - x0) * (y1 - y0) / (x1 - x0) + y0;
        }

        #endregion

        #region Curve Fitting

        /// <summary>
        /// Evaluates how close given y-values are to an ideal fit with some number of independent variables.
        /// </summary>
        /// <param name="y"></param>
        /// <param name="fitY"></param>
        /// <returns>The coefficient of determination.</returns>
        public static double CoefficientOfDetermination(IList<double> y, IList<double> fitY)
        {
            // The y and fitY lists are paired by index and must have the same count. An empty y
            // throws from Average.
            double yAvg = y.Average();
            double ssResiduals = 0;
            double ssObserved = 0;

            for (int i = 0; i < y.Count; i++)
            {
                double difference = y[i] - fitY[i];
                // This accumulates the residual sum of squares against the fit.
                ssResiduals += Math.Pow(difference, 2);
                difference = y[i] - yAvg;
                // This accumulates the total sum of squares against the mean of y.
                ssObserved += Math.Pow(difference, 2);
            }

            // The result is R squared = 1 - SSres/SStot. If all y are equal, SStot is 0 and the
            // division gives NaN or an infinity. For y = 1, 2, 3 and fit 1, 2, 4, SSres is 1 and
            // SStot is 2, so R squared is 0.5.
            return 1.0 - (ssResiduals / ssObserved);
        }

        /// <summary>
        /// Evaluates how close given y-values are to an ideal fit with some number of independent variables.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="fitFunction"></param>
        /// <returns>The coefficient of determination.</returns>
        public static double CoefficientOfDetermination(IList<double> x, IList<double> y, Func<double, double> fitFunction)
        {
            // The fit function is evaluated at each x, and that list is compared to y by index.
            return CoefficientOfDetermination(y, x.Select(fitFunction).ToList());
        }

        /// <summary> 
        /// Fits quadratic equation to three points. 
        /// </summary> 
        /// <param name="x1">point 1 horizontal coordinate</param> 
        /// <param name="x2">point 2 horizontal coordinate</param> 
        /// <param name="x3">point 3 horizontal coordinate</param> 
        /// <param name="y1">point 1 vertical coordinate</param> 
        /// <param name="y2">point 2 vertical coordinate</param> 
        /// <param name="y3">point 3 vertical coordinate</param> 
        /// <returns>The a, b and c coefficients of the equation.</returns>
        public static Tuple<double, double, double> FitQuadraticToThreePoints( 
            double x1, double x2, double x3, 
            double y1, double y2, double y3 )
        { 
            // The x values must be distinct, or one of the divisions is by zero. For (0,0), (1,1),
            // (2,4): a = (1 + 4/(0-2)) / (1-2) = 1.
            double a = ( ( y2 - y1 ) / ( x2 - x1 ) + ( ( y3 - y1 ) / ( x1 - x3 ) ) ) / ( x2 - x3 ); 
            // b is the slope between the first two points minus the quadratic part. For the
            // example above, b = 1 - 1*(1+0) = 0.
            double b = ( y2 - y1 ) / ( x2 - x1 ) - a * ( x2 + x1 ); 
            // c makes the curve pass through the first point. For the example above, c = 0 - 0 - 0
            // = 0.
            double c = y1 - ( a * x1 * x1 ) - ( b * x1 );

            return Tuple.Create(a, b, c);
        }

        /// <summary>
		/// Fits a quadratic equation and solves for the vertex.
		/// </summary>
		/// <param name="x1"></param>
		/// <param name="x2"></param>
		/// <param name="x3"></param>
		/// <param name="y1"></param>
		/// <param name="y2"></param>
		/// <param name="y3"></param>
		/// <returns></returns>
		public static QuadraticFit FitQuadraticAndFindVertex(double x1, double x2, double x3, double y1, double y2, double y3)
        {
            // Getting quadratic fit while setting basis function to (0,0)
            double basisX = x2;
            // The x values are shifted so that x2 sits at 0. This keeps the fit well conditioned
            // when the x values are large and close together. The coefficients are then in shifted
            // coordinates.
            var quadRes = FitQuadraticToThreePoints(x1 - basisX, x2 - basisX, x3 - basisX, y1, y2, y3);

            // Solving for vertex.
            double a = quadRes.Item1, b = quadRes.Item2, c = quadRes.Item3;
            // The vertex lies where the derivative is zero, at -b/(2a). A zero a (collinear
            // points) gives an infinite or NaN vertex.
            double vX = -b / (2 * a);
            // At the vertex, a*vX^2 equals -b*vX/2, so y = b*vX/2 + c. The y value does not change
            // under the x shift.
            double vY = (vX * b) / 2 + c;

            // Expanding a(x-h)^2 + b(x-h) + c with h = x2 gives the coefficients back in the
            // original x. For h = 1, a = 1, b = 0, c = 0, the result is x^2 - 2x + 1.
            double aB = a, bB = b - 2 * a * basisX, cB = a * basisX * basisX - b * basisX + c;

            // Only vertexX is shifted back. vertexY needs no correction.
            return new QuadraticFit(aB, bB, cB, vX + basisX, vY);
        }

        /// <summary>
        /// Returns the function required to find y given x.
        /// </summary>
        /// <param name="x0"></param>
        /// <param name="y0"></param>
        /// <param name="x1"></param>
        /// <param name="y1"></param>
        /// <returns>The interpolation function.</returns>
        public static Func<double, double> LinearInterpolationToFindY(double x0, double y0, double x1, double y1)
        {
            // The slope is computed once and captured, so each call of the returned function costs
            // one multiply and one add. x0 must differ from x1.
            double slope = (y1 - y0) / (x1 - x0);
            return (double x) => (x - x0) * slope + y0;
        }

        #endregion

        #region Mathematical Functions

        /// <summary>
        /// Returns the logarithm of the specified base of a specified number.
        /// </summary>
        /// <param name="quad"></param>
        /// <param name="logBase"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double Log(Quad quad, Quad logBase)
        {
            // Change of base, done in Quad precision before the result is narrowed to double. For
            // quad = 8 and base 2, the result is 3.
            return Quad.Log(quad) / Quad.Log(logBase);
        }

        /// <summary>
        /// Computes a Cartesian product using operator chaining.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="sequences"></param>
        /// <returns></returns>
        /// <example>
        /// var example = new[]
        /// {
        ///     new [] { "Red", "White", "Green" }, 
        ///     new [] { "Small", "Large" }, 
        ///     new [] { "Rubber", "Plastic" }
        /// };
        /// 
        /// var results = example.CartesianProduct().Select(values => string.Join(" ", values));
        /// 
        /// Console.WriteLine(string.Join(System.Environment.NewLine, results));
        /// </example>
        /// <returns>The Cartesian product sequence</returns>
        public static IEnumerable<IEnumerable<T>> CartesianProduct<T>(this IEnumerable<IEnumerable<T>> sequences)
        {
            // base case: 
            IEnumerable<IEnumerable<T>> accumulator = new[] { Enumerable.Empty<T>() };

            // Each step pairs every prefix built so far with each item of the next sequence. The
            // result is lazy, and the order varies the last sequence fastest. An empty inner
            // sequence yields no combinations. An empty outer sequence yields one empty
            // combination.
            return sequences.Aggregate(
                accumulator,
                (accseq, sequence) => accseq.SelectMany(
                    accitem => sequence,
                    (accitem, item) => accitem.Concat(new[] { item })));
        }

        /// <summary>
        /// Computes a weighted average.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="DivideByZeroException"></exception>
        public static double WeightedAverage<T>(this IEnumerable<T> records, Func<T, double> value, Func<T, double> weight)
        {
            if (records == null)
            {
                throw new ArgumentNullException("records", "records is null.");
            }

            // The count is kept so an empty input can be told apart from input whose weights sum
            // to zero.
            int count = 0;
            double valueSum = 0.0;
            double weightSum = 0.0;

            foreach (T item in records)
            {
                count++;
                double itemWeight = weight(item);
                // Each value is scaled by its weight. Dividing by the weight sum then gives the
                // weighted mean. Values 2 and 4 with weights 1 and 3 give (2 + 12) / 4 = 3.5.
                valueSum += value(item) * itemWeight;
                weightSum += itemWeight;
            }

            if (count == 0)
            {
                throw new ArgumentException("records is empty.");
            }

            // A single record returns its value regardless of its weight, including a zero weight.
            // This step enumerates records a second time.
            if (count == 1)
            {
                return value(records.Single());
            }

            // With several records whose weights sum to exactly zero, there is no defined average,
            // so the method throws instead of returning NaN or an infinity.
            if (weightSum != 0)
            {
                return valueSum / weightSum;
            }

            throw new DivideByZeroException($"Division of {valueSum} by zero.");
        }

        #endregion

        // A given quadratic is represented as y = a * x^2 + b*x + c, where a is not 0.
        public readonly record struct QuadraticFit(double a, double b, double c, double vertexX, double vertexY);
    }
}
