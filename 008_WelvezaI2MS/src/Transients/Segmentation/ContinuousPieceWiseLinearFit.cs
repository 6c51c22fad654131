/*
 * Fits a continuous piecewise-linear model to a signal: break points come from the inherited
 * kink-based selection and are anchored at both ends of the signal. The inherited least-squares
 * fit then returns per-segment slopes and intercepts together with the breaks.
 */
namespace Welveza.I2MS.Transients.Segmentation;

public class ContinuousPieceWiseLinearFit : PieceWiseFitBase
{
    public ContinuousPieceWiseLinearFit( Kinker kinker, int hw = 50, int min_breaks = 0, int max_breaks = 20 )
    {
        _hw = hw;
        _distance = hw;
        _min_breaks = min_breaks;
        _max_breaks = max_breaks;

        _kinker = kinker;
    }

    public override Tuple<double[], double[], int[]> piecewise_fit( double[] y, int kinkLength, bool endpoints = true )
    {
        var x = Enumerable.Range( 0, y.Length ).ToArray();
        var y2 = y.Select( x => (float)x ).ToArray();

        var breaks = get_break_points( y2, kinkLength ).OrderBy( x => x ).ToList();

        // With no break or a single break, the whole signal is fitted as one segment.
        if ( breaks.Count <= 1 )
        {
            breaks = new List<int>( [0, y.Length - 1] );
        }
        else
        {
            // A first break closer than _distance to index 0 is moved to 0; otherwise 0 is
            // inserted before it. For example, with _distance 50 a break at 30 becomes 0.
            if ( breaks[0] >= _distance )
                breaks.Insert( 0, 0 );
            else
                breaks[0] = 0;

            if ( ( y.Length - 1 ) - breaks[^1] >= _distance )
                breaks.Add( y.Length - 1 );
            else
                breaks[^1] = y.Length - 1;
        }

        var breaks_array = breaks.OrderBy( x => x ).ToArray();

        var (betap, betam) = fit_with_breaks( x, y, breaks_array );

        return new Tuple<double[], double[], int[]>( betap, betam, breaks_array );
    }
}
