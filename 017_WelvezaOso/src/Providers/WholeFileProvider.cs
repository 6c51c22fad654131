using CommunityToolkit.Mvvm.Messaging;
using Welveza.Oso.Messages;

namespace Welveza.Oso.Providers;

/// <summary>
/// Loads a whole result file into the tabs: it reads every table off the calling thread, then
/// sends the same messages, in the same order, as RealTimeFolderMonitor sends for a live run.
/// </summary>
public static class WholeFileProvider
{
    /// <summary>
    /// Returns false when the file holds no charge-assigned ions. The reader is disposed here.
    /// </summary>
    public static async Task<bool> CreateAndLoad(SQLiteI2msReader reader)
    {
        PlotIonInfo[] ions;
        List<I2MS.Database.II2msParameter> parameters;
        List<I2MS.IO.CalibrationChargeState> calibrationChargeStates;
        List<ThresholdAggregateInfo> thresholdAggregates;
        List<I2MS.Database.IScanIonCount> scanCounts;

        using (reader)
        {
            (ions, parameters, calibrationChargeStates, thresholdAggregates, scanCounts) = await Task.Run(() => (
                reader.CreateIonsForPlots().ToArray(),
                reader.CreateI2msParameters().ToList(),
                reader.CreateCalibrationIons().ToList(),
                reader.CreateThresholdAggregates().ToList(),
                reader.CreateScanIonCounts().ToList()));
        }

        WeakReferenceMessenger.Default.Send(new PrepareForDataMessage());
        WeakReferenceMessenger.Default.Send(new ParametersResetMessage(parameters));
        WeakReferenceMessenger.Default.Send(new CalibrationResetMessage(calibrationChargeStates));
        WeakReferenceMessenger.Default.Send(new ThresholdAggregatesResetMessage(thresholdAggregates, IsFiltered: false, IsInitialLoad: true));
        WeakReferenceMessenger.Default.Send(new IonsResetMessage(ions, IsInitialLoad: true));
        WeakReferenceMessenger.Default.Send(new ScanCountsAddedMessage(scanCounts));

        return ions.Length > 0;
    }
}
