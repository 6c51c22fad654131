namespace BrimerelFisher.CommonCore.Xtraction;

/// <summary>
/// Used to define the type of scan.
/// </summary>
public enum ScanType
{
    /// <summary>
    /// Profile-type scan
    /// </summary>
    Profile = 0,
    /// <summary>
    /// Centroid-type scan
    /// </summary>
    Centroid = 1
}
