namespace Welveza.I2MS.ChargeFinder;

using MathNet.Numerics.Statistics;

public class EmpiricalSingleChargeData : ISingleChargeData
{
    /// <summary>
    /// A single slope gives a NaN sample standard deviation. In that case the deviation falls back
    /// to Mean / ratio; for example, a mean of 500000 with the default 25 gives 20000.
    /// </summary>
    public EmpiricalSingleChargeData(int charge, IList<double> slopes, double fallbackMeanStdDevRatio = 25)
    {
        this.Charge = charge;
        this.Mean = slopes.Average();
        this.StandardDeviation = Statistics.StandardDeviation(slopes);

        if (double.IsNaN(this.StandardDeviation)) 
            this.StandardDeviation = this.Mean / fallbackMeanStdDevRatio;

        // A sorted copy is required, because BinarySearch only works on ordered data.
        this.OrderedSlopes = [.. slopes];
        Array.Sort(this.OrderedSlopes);
    }
    public EmpiricalSingleChargeData(int charge, double slopes, double StdDev)
    {
        this.Charge = charge;
        this.Mean = slopes;
        this.StandardDeviation = StdDev;
        this.OrderedSlopes = [slopes];
    }
    public int Charge { get; }
    public double Mean { get; }
    public double StandardDeviation { get; }
    public double[] OrderedSlopes { get; }

    public double GetScoreForSlope(double slope)
    {
        return OneSidedTest(slope);
    }

    public double TwoSidedTest(double slope)
    {
        var delta = Math.Abs(this.Mean - slope);
        var startSlope = this.Mean - delta;
        var endSlope = this.Mean + delta;

        // As in OneSidedTest, a slope not found exactly gives the complement of the insertion
        // index. The two tails are the slopes outside startSlope..endSlope.
        var countBelow = Array.BinarySearch(OrderedSlopes, startSlope);
        if (countBelow < 0)
            countBelow = ~countBelow;
        var countBetween = Array.BinarySearch(OrderedSlopes, endSlope);
        if (countBetween < 0)
            countBetween = ~countBetween;

        return 1 - ((countBetween - countBelow) / (double)OrderedSlopes.Length);
    }

    public double OneSidedTest(double slope)
    {
        int count;
        // When the slope is not found exactly, BinarySearch returns the complement of the
        // insertion index, which is the count of slopes below it.
        var countBelow = Array.BinarySearch(OrderedSlopes, slope);
        if (countBelow < 0)
            countBelow = ~countBelow;
        if (slope >= this.Mean)
            count = OrderedSlopes.Length - countBelow;
        else
            count = countBelow;
        
        return (count / (double)OrderedSlopes.Length);
    }
}
