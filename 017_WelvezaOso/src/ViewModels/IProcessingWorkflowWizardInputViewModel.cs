/*
 * Contract for one input of the processing workflow wizard. It exposes the file path and name,
 * settable running state and progress, preview filters, chart data series and chromatogram
 * annotations. It also offers methods that return the data provider, the calibration summary and
 * the options.
 */
using Welveza.I2MS.Transients;

using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.ViewportManagers;
using SciChart.Charting.Visuals.Annotations;

using System.Collections.Generic;



namespace Welveza.Oso.ViewModels;

public interface IProcessingWorkflowWizardInputViewModel
{
    string FilePath { get; }
    string Name { get; }
    bool IsRunning { get; set; }
    double ProgressValue { get; set; }

    List<IFilterViewModel> PreviewFilters { get; }

    XyDataSeries<int, double> PreprocessedChartData { get; set; }
    XyDataSeries<int, double> PreprocessedChartDataTrend { get; set; }
    XyDataSeries<double, double> SpectralData { get; set; }

    AnnotationCollection ChromatogramAnnotations { get; }
    

    IStoriBytesProvider GetStoriBytesProvider();

    CalibrationFileSummary GetCalibration();
    
    OptionsViewModel GetOptions();
}
