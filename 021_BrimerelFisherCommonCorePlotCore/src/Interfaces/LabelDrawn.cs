namespace BrimerelFisher.CommonCore.PlotCore.Interfaces;

/// <summary>
/// The callback function signature
/// </summary>
public delegate void LabelDrawn(ILabel label, IBox box);
