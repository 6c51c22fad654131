/*
 * Finds kinks in a signal magnitude. GetKinks pads the input with copies of its edge values and
 * convolves it with a symmetric second-derivative kernel, so the output lines up one-to-one with
 * the input. It then collects local maxima above eps times the maximum and local minima below that
 * threshold, sorted by index. The convolution is scalar or, when enabled and SSE4.1 is present,
 * uses Vector128 dot products. filter_kinks trims negative kinks and keeps the strongest positive
 * kink of each run.
 */
using System.Runtime.Intrinsics;
using Welveza.Tools;
using System.Numerics;

namespace Welveza.I2MS.Transients.Segmentation;

public class Kinker
{
    private StoriTransientProcessor.Parameters _parameters;
    private bool _vectorize;

    public Kinker( StoriTransientProcessor.Parameters parameters )
    {
        _parameters = parameters;

        // This is decided once per instance: the parameter and SSE4.1 support must both hold,
        // otherwise the scalar convolution is used.
        _vectorize = _parameters.GetParameter<bool>( StoriTransientProcessor.Parameters.Vectorize ) && System.Runtime.Intrinsics.X86.Sse41.IsSupported;
    }

    public IList<Tuple<int, float>> GetKinks( StoriPlot storiPlot, float eps = 1E-06f )
    {
        // Magnitudes of the complex samples; their maximum scales the peak threshold, and LINQ Max
        // throws on an empty plot.
        var data = storiPlot.Data.Select( x => (float)Complex.Abs( x ) ).ToArray();
        return GetKinks( data, data.Max(), _parameters.GetParameter<int>( StoriTransientProcessor.Parameters.KinkLength ), eps );
    }

    public IList<Tuple<int, float>> GetKinks( Span<float> abs_stori, float abs_stori_max, int kinkLength, float eps = 1E-06f ) //NOTE: This must be .Abs
    {
        var kink_values = get_kink_values( abs_stori, kinkLength );

        // The threshold is relative: with eps 1E-06 and a maximum of 2E+06, a kink must pass 2.
        var kink_height = eps * MathF.Abs( abs_stori_max );
        var agg = new List<Tuple<int, float>>();

        // Positive secondary derivative
        find_peaks( kink_values, kink_height, agg );

        // Negative secondary derivative
        find_neg_peaks( kink_values, kink_height, agg );

        // Sort them
        agg.Sort( ( x, y ) => x.Item1.CompareTo( y.Item1 ) );

        return agg;
    }

    /// <summary>
    /// Removes negative kinks from the passed list itself, keeping only the max_stepdowns most
    /// negative, then walks the rest in index order as GetKinks returns it.
    /// </summary>
    public IList<Tuple<int, float>> filter_kinks( IList<Tuple<int, float>> bunch_of_kinks, int max_stepdowns = 3 )
    {
        // Delete excess stepdowns
        foreach ( var item in bunch_of_kinks.Where( x => x.Item2 < 0 ).OrderBy( x => x.Item2 ).Skip( max_stepdowns ).ToList() )
            bunch_of_kinks.Remove( item );

        // Filter by Borders
        var filt = new List<Tuple<int, float>>();
        // Index of the strongest positive kink in the current run of positives, or null when no
        // run is open.
        int? l_border = null;
        for ( int i = 0; i < bunch_of_kinks.Count; i++ )
        {
            if ( i == 0 && bunch_of_kinks[i].Item2 > 0 )
            {
                l_border = i;
            }
            else if ( l_border is not null && bunch_of_kinks[i].Item2 > 0 )
            {
                if ( bunch_of_kinks[i].Item2 > bunch_of_kinks[l_border.Value].Item2 )
                {
                    l_border = i;
                    if ( i == bunch_of_kinks.Count - 1 )
                        filt.Add( bunch_of_kinks[l_border.Value] );
                }
            }
            else if ( bunch_of_kinks[i].Item2 > 0 )
            {
                l_border = i;
            }
            else
            {
                // A non-positive kink closes the run: it is emitted together with that run's
                // strongest positive kink, so +5, +8, -3 yields -3 and +8.
                filt.Add( bunch_of_kinks[i] );
                if ( l_border is not null )
                    filt.Add( bunch_of_kinks[l_border.Value] );
                l_border = null;
            }
        }

        // Restores index order, since a border kink is added after the negative kink that follows
        // it.
        filt.Sort( ( x, y ) => x.Item1.CompareTo( y.Item1 ) );

        // A trailing run of positives is kept only through its final kink: either in the loop when
        // that kink beats the run, or here when it stands alone after a negative one. For example,
        // +5, +8, -3, +2 gives +8, -3, +2.
        if ( l_border is not null && filt.Count > 0 )
        {
            var filt_last_pol = filt[^1].Item2;
            if ( l_border.Value == bunch_of_kinks.Count - 1 && filt_last_pol < 0 )
                filt.Add( bunch_of_kinks[l_border.Value] );
        }
        return filt;
    }

    private float[] get_kink_values( Span<float> y, int kinkLength )
    {
        return compute_2nd_D( y, kinkLength );
    }

    /// <summary>
    /// Padding turns length L into L + 2N. A valid convolution with the 2N + 1 kernel then returns
    /// L values, each centred on its input index: L 100 with N 50 gives 200 padded and 100 out.
    /// </summary>
    private float[] compute_2nd_D( Span<float> inarray, int kernel_N )
    {
        var kernel_array = get_2nd_D_kernel( kernel_N );

        // Prepare the output
        var outarray = new float[inarray.Length + ( 2 * kernel_N )];

        //First kernel_N positions are all the same...
        for ( int i = 0; i < kernel_N; i++ )
            outarray[i] = inarray[0];

        // Second segment is just inarray
        int j = 0;
        for ( int i = kernel_N; i < inarray.Length + kernel_N; i++ )
            outarray[i] = inarray[j++];

        //Third
        for ( int i = inarray.Length + kernel_N; i < outarray.Length; i++ )
            outarray[i] = inarray[inarray.Length - 1];

        // This shift approach is more computationally complex because
        // we're representing `N` by stacking a lot of `N` elements on the
        // edge of the original XIC. The benefit is that there are no edge
        // effects! No degradation of confidence in computation at the edges
        // because of np.convolve.

        // Take the arbitrary convolution of the array
        // and this kerneling mask
        float[] val;

        if ( _vectorize )
            val = DirectValidConvolve2( outarray, kernel_array );
        else
            val = DirectValidConvolve( outarray, kernel_array );

        return val;
    }

    private float[] get_2nd_D_kernel( int N )
    {
        return second_D_bilinear_kernel( N );
    }

    /// <summary>
    /// The weight at offset d from the centre is (N(N+1) - |d|(2N+1)) / denom, so N = 1 gives 1,
    /// -2, 1. The weights are symmetric and sum to zero, so flat and straight stretches map to zero
    /// and only bends respond.
    /// </summary>
    private float[] second_D_bilinear_kernel( int N )
    {
        int window = 2 * N + 1;

        var smooth = 0.5f * N * ( N + 1 );
        var smooth2 = smooth * window / 3f;
        var denom = ( 2f * smooth * smooth ) - ( smooth2 * window );

        var kernel = new float[window];
        var alpha = 2 * smooth;

        int mid = window / 2;

        for ( int i = 0; i < mid; i++ )
            kernel[i] = ( alpha - ( ( mid - i ) * window ) ) / denom;

        for ( int i = mid; i < window; i++ )
            kernel[i] = ( alpha - ( ( i + 1 - window + mid ) * window ) ) / denom;

        return kernel;
    }

    /// <summary>
    /// Full convolution of length a + b - 1: result[i] sums a[i - k] * b[k] over the k that keep i
    /// - k inside a.
    /// </summary>
    private float[] DirectFullConvolve( float[] a, float[] b )
    {
        int extrabits = a.Length + b.Length - 1;
        var result = new float[extrabits];
        for ( int i = 0; i < extrabits; i++ )
        {
            int convidx = i;
            float sum = 0;
            for ( int kidx = 0; kidx < b.Length; kidx++ )
            {
                if ( convidx >= 0 && convidx < a.Length )
                    sum = sum + ( a[convidx] * b[kidx] );
                convidx--;
                result[i] = sum;
            }
        }
        return result;
    }

    /// <summary>
    /// Slides smaller along larger without flipping it, so result[i] is the sum of larger[i + j] *
    /// smaller[j]. This equals convolution here because the kernel is symmetric.
    /// </summary>
    internal float[] DirectValidConvolve( Span<float> larger, Span<float> smaller )
    {
        int len = larger.Length - smaller.Length + 1;
        float[] result = new float[len];
        for ( int i = 0; i < len; ++i )
        {
            var slice = larger.Slice( i );
            for ( int j = 0; j < smaller.Length; ++j )
                result[i] += slice[j] * smaller[j];
        }
        return result;
    }

    /// <summary>
    /// Vector128 counterpart of DirectValidConvolve. For output i it takes copy i % 4 starting at
    /// vector i / 4, so i = 6 reads al2 from vector 1, then dots small.Length vectors with the
    /// kernel.
    /// </summary>
    internal float[] DirectValidConvolve2( Span<float> larger, Span<float> smaller )
    {
        int len = larger.Length - smaller.Length + 1;
        float[] result = new float[len];

        Span<Vector128<float>> al0 = VectorUtility.ConvertToVector128( larger, 0, 0 );
        Span<Vector128<float>> al1 = VectorUtility.ConvertToVector128( larger, 0, 1 );
        Span<Vector128<float>> al2 = VectorUtility.ConvertToVector128( larger, 0, 2 );
        Span<Vector128<float>> al3 = VectorUtility.ConvertToVector128( larger, 0, 3 );

        Span<Vector128<float>> small = VectorUtility.ConvertToVector128( smaller, 0, 0 );

        for ( int i = 0; i < len; ++i )
        {
            int r0 = i % Vector128<float>.Count;
            int r = i / Vector128<float>.Count;

            var ss = al0;

            if ( r0 == 1 )
                ss = al1;
            else if ( r0 == 2 )
                ss = al2;
            else if ( r0 == 3 )
                ss = al3;

            //WARN: Spans are expected to support exactly 1 value more than their length.
            var rr = ss.Slice( r, small.Length );

            result[i] = VectorUtility.DotProduct( rr, small );
        }
        return result;
    }

    /// <summary>
    /// Strict local maxima above height; the two end samples are never tested and flat tops are
    /// missed.
    /// </summary>
    private void find_peaks( float[] a, float height, List<Tuple<int, float>> agg )
    {
        for ( int i = 1; i < a.Length - 1; i++ )
        {
            if ( a[i] > height && a[i - 1] < a[i] && a[i] > a[i + 1] )
                agg.Add( Tuple.Create( i, a[i] ) );
        }
    }

    /// <summary>
    /// Strict local minima below height; as in find_peaks, the end samples are never tested.
    /// </summary>
    private void find_neg_peaks( float[] a, float height, List<Tuple<int, float>> agg )
    {
        for ( int i = 1; i < a.Length - 1; i++ )
        {
            if ( a[i] < height && a[i - 1] > a[i] && a[i] < a[i + 1] )
                agg.Add( Tuple.Create( i, a[i] ) );
        }
    }

    private IList<Tuple<int, float>> find_all_peaks( float[] a )
    {
        var agg = new List<Tuple<int, float>>();

        for ( int i = 1; i < a.Length - 1; i++ )
        {
            if ( a[i - 1] < a[i] && a[i] > a[i + 1] )
            {
                agg.Add( Tuple.Create( i, a[i] ) );
            }
            else if ( a[i - 1] > a[i] && a[i] < a[i + 1] )
            {
                agg.Add( Tuple.Create( i, a[i] ) );
            }
        }
        return agg;
    }
}
