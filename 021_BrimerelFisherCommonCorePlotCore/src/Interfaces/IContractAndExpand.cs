namespace BrimerelFisher.CommonCore.PlotCore.Interfaces;

/// <remarks>
/// Supports ContractLinearBase, ExpandLinearBase
/// </remarks>
public interface IContractAndExpand
{
    /// <summary>
    /// Stretches the vertical scale by the factor. The bool result shows whether the scale changed.
    /// </summary>
    bool ExpandVertical(double factor);

    /// <summary>
    /// Shrinks the vertical scale by the factor. The bool result shows whether the scale changed.
    /// </summary>
    bool ContractVertical(double factor);
}
