/*
 * Holds the result of a profile calculation: mass and abundance arrays, their abundance sum, point
 * count and maximum abundance.
 */
namespace BrimerelFisher.CommonCore.Element
{
    public class ProfileResult
    {
        //convenience class holding result of profile algorithms
        public double[] ProfileMasses { get; set; }
        public double[] ProfileAbundances { get; set; }
        public double AbundanceSum { get; set; }
        public int PointsInProfScan { get; set; }
        public double MaxProfileAbundance { get; set; }
    }

}
