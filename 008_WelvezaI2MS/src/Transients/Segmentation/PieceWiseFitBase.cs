using MathNet.Numerics.LinearRegression;
using Welveza.Tools;

namespace Welveza.I2MS.Transients.Segmentation;

public abstract class PieceWiseFitBase
{
    /// <summary>
    /// Half width.
    /// </summary>
    protected int _hw;
    protected int _distance;
    protected int _min_breaks;
    protected int _max_breaks;
    protected Kinker _kinker = null!;

    public abstract Tuple<double[], double[], int[]> piecewise_fit( double[] y, int kinkLength, bool endpoints = true );

    protected IList<int> get_break_points( Span<float> y, int kinkLength )
    {
        if(_kinker is null)
            throw new InvalidOperationException("_kinker is not initialized.");

        // This maximum is the reference for the kink height threshold.
        var local_max = float.MinValue;

        for ( int i = 0; i < y.Length; i++ )
        {
            if ( y[i] > local_max )
                local_max = y[i];
        }

        // Get information about all kinks.
        var abs_kinks = _kinker.GetKinks( y, local_max, kinkLength )
            // dplyr::mutate( val = abs(val) ) not calling filter_kinks b/c we don't throw away pos/neg
            .Select( x => new Tuple<int, float>( x.Item1, Math.Abs( x.Item2 ) ) )
            .OrderByDescending( x => x.Item2 )
            .ToArray();

        // If there are kinks
        if ( abs_kinks.IsNotNullAndAny() )
        {
            // Get the breaks at kinks
            var kinks = new float[y.Length];
            // Writing magnitudes into a zero array turns the kink list into a signal so that peak
            // picking with a minimum spacing can be applied.
            foreach ( var (index, value) in abs_kinks )
            {
                kinks[index] = value;
            }
            var f1 = find_peaks( kinks, _distance );

            // default max = 20, default min = 0
            var num_breaks = Math.Max( Math.Min( f1.Length, _max_breaks ), _min_breaks );

            var break_points = new List<int>();
            // Walks kinks from largest to smallest so the strongest spaced kinks are taken first.
            foreach ( var (index, value) in abs_kinks )
            {
                var found = f1.Contains( index );
                if ( found )
                    break_points.Add( index );
                if ( break_points.Count == num_breaks )
                    break;
            }

            break_points.Sort();

            return break_points;
        }
        else
        {
            return Array.Empty<int>();
        }
    }

    private int[] find_peaks( float[] a, float distance )
    {
        // https://docs.scipy.org/doc/scipy/reference/generated/scipy.signal.find_peaks.html
        // 1 filter to find local maxima
        var (peaks, _, _) = _local_maxima_1d( a );

        // 2 same as peak_heights = x[peaks]
        var peakHeights = peaks.Select( x => a[x] ).ToArray();

        return _select_by_peak_distance( peaks, peakHeights, distance );
    }

    /// <summary>
    /// Finds local maxima, treating a flat top as one peak centred on its plateau; plateaus
    /// touching either end of the array are not peaks.
    /// </summary>
    private Tuple<int[], int[], int[]> _local_maxima_1d( float[] x )
    {
        List<int> midpoints = new List<int>( x.Length );
        List<int> left_edges = new List<int>( x.Length );
        List<int> right_edges = new List<int>( x.Length );

        for ( int i = 1, i_max = x.Length - 1; i < i_max; i++ )
        {
            if ( x[i - 1] < x[i] )
            {
                int i_ahead = i + 1;
                while ( i_ahead < i_max && x[i_ahead] == x[i] )
                    i_ahead += 1;

                if ( x[i_ahead] < x[i] )
                {
                    left_edges.Add( i );
                    right_edges.Add( i_ahead - 1 );
                    midpoints.Add( ( i + i_ahead - 1 ) / 2 );
                    // Skips past the plateau; the loop's increment then moves one sample further,
                    // which cannot be a rise start.
                    i = i_ahead;
                }
            }
        }
        return new Tuple<int[], int[], int[]>( midpoints.ToArray(), left_edges.ToArray(), right_edges.ToArray() );
    }

    /// <summary>
    /// Keeps the highest peaks and drops any lower peak closer than the ceiling of distance.
    /// </summary>
    private int[] _select_by_peak_distance( int[] peaks, float[] peakValues, float distance )
    {
        var ind_len = peaks.Length;
        var distanceCeiling = MathF.Ceiling( distance );
        var keep = Enumerable.Repeat( true, ind_len ).ToArray();

        // Prepare array of flags indicating which peaks to keep
        // Create map from `i` (index for `peaks` sorted by `peak_heights`)
        // to `j` (index for `peaks` sorted by position). This array is used to
        // keep track of locations already kept in `keep` during evaluation.
        var priority_to_position = Enumerable.Range( 0, ind_len ).ToArray();
        // Sorts peakValues in place; ties keep no defined order.
        Array.Sort( peakValues, priority_to_position );

        // Highest priority first -> iterate in reverse order (decreasing)
        for ( int i = ind_len - 1; i > -1; i-- )
        {
            // Translate `i` to `j` which points to current position in
            // `priorityPeaks` and `keep`
            var j = priority_to_position[i];

            if ( keep[j] == false )
            {
                continue;
            }

            // Found a peak that can be kept -> Skip further processing of adjacent peaks
            // that are within `distanceCeiling`

            // Look for peaks that are within `distanceCeiling` behind the current peak and mark them as unkeepable.
            // To increase efficiency, we'll only consider *valid* adjacent peak indices, of which there may be fewer than
            // the total prescribed window size.
            var k = j - 1;
            while ( 0 <= k && peaks[j] - peaks[k] < distanceCeiling )
            {
                keep[k] = false;
                k--;
            }

            // Look for peaks that are within `distance_ceiling` ahead of the current
            // peak and mark them as unkeepable, similar to the loop above.
            k = j + 1;
            while ( k < ind_len && peaks[k] - peaks[j] < distanceCeiling )
            {
                keep[k] = false;
                k++;
            }
        }

        var keepers = new List<int>();

        for ( int i = 0; i < ind_len; i++ )
        {
            if ( keep[i] )
                keepers.Add( peaks[i] );
        }

        return keepers.ToArray();
    }

    protected (double[], double[]) fit_with_breaks( int[] x, double[] y, int[] breaks )
    {
        // Columns are intercept, x and one hinge term per interior break, which makes the fitted
        // line continuous at every break.
        var beta = MultipleRegression.NormalEquations( assemble_regression_matrix( breaks, x ), y, false );
        var preds = predict( beta, breaks );

        // Set up the slopes
        var betap = new double[beta.Length - 1];

        // Slopes come from the predicted values at consecutive breaks, so segment i runs from
        // breaks[i] to breaks[i + 1].
        for ( int i = 0; i < preds.Length - 1; i++ )
        {
            betap[i] = ( preds[i + 1] - preds[i] ) / ( breaks[i + 1] - breaks[i] );
        }

        // Set up the intercepts
        var betam = new double[beta.Length - 1];

        for ( int i = 0; i < betam.Length; i++ )
        {
            betam[i] = preds[i] - ( betap[i] * breaks[i] );
        }

        // Return the slopes and intercepts separately.
        // Each scan represents a separate piecewise linear fit, and they’re saved separately for downstream performance.
        return (betap, betam);
    }

    private double[] predict( double[] beta, int[] breaks )
    {
        var X = assemble_regression_matrix( breaks, breaks );
        var yhat = new double[breaks.Length];

        for ( int i = 0; i < X.Length; i++ )
        {
            for ( int j = 0; j < X[i].Length; j++ )
            {
                yhat[i] += X[i][j] * beta[j];
            }
        }

        return yhat;
    }

    /// <summary>
    /// Requires at least two breaks; hinge column j + 2 is x beyond breaks[j + 1], and zero before
    /// it.
    /// </summary>
    private double[][] assemble_regression_matrix( int[] breaks, int[] x )
    {
        var X = new double[x.Length][];

        for ( int i = 0; i < x.Length; i++ )
        {
            X[i] = new double[breaks.Length];

            X[i][0] = 1;
            X[i][1] = x[i];

            for ( int j = 0; j < breaks.Length - 2; j++ )
            {
                if ( x[i] > breaks[j + 1] )
                    X[i][j + 2] = x[i] - breaks[j + 1];
                else
                    X[i][j + 2] = 0;
            }
        }

        return X;
    }
}
