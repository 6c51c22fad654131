namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// The bio peaks of one scan with the colours they are drawn in.
    /// </summary>
    public class BioPeakData
    {
        public BioPeak[] PeakInformation { get; set; }
        public PlotColor[] PeakColors { get; set; }
    }
}
