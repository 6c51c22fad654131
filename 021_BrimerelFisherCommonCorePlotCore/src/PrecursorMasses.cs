namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// The PrecursorMasses class encapsulates the precursor masses list that is exposed from the file.
    /// </summary>
    public class PrecursorMasses
    {
    }
}
