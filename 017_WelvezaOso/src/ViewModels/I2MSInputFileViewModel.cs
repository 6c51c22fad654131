/*
 * Wraps one processed result file as an input for the processing workflow wizard. The constructor
 * stores the path and its file name. Calibration and options are not stored here but read from the
 * owning wizard view model on each call. Preview series, annotations and filters are plain
 * settable properties that raise no notifications. IsRunning and ProgressValue raise
 * property-changed events so bound views follow the work. Asking this input for transient bytes
 * always throws StoriBytesProviderException.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Welveza.I2MS.Kernel;
using Welveza.I2MS.Transients;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Annotations;
using System.Collections.Generic;
using System.IO;

namespace Welveza.Oso.ViewModels
{
    public class I2MSInputFileViewModel : ObservableObject, IProcessingWorkflowWizardInputViewModel
    {
        public I2MSInputFileViewModel(string path, ProcessingWorkflowWizardViewModel processingWorkflowWizardViewModel)
        {
            FilePath = path;
            ProcessingWorkflowWizardViewModel = processingWorkflowWizardViewModel;
            // Only the last path segment is kept, e.g. a path ending in run1.i2ms gives the name
            // run1.i2ms.
            Name = Path.GetFileName(path);
            // The filter list starts empty rather than null, so callers can add to it at once.
            PreviewFilters = new List<IFilterViewModel>();
        }

        public string FilePath { get; set; }
        public ProcessingWorkflowWizardViewModel ProcessingWorkflowWizardViewModel { get; }
        public string Name { get; set; }
        public List<IFilterViewModel> PreviewFilters { get; set; }
        public XyDataSeries<int, double> PreprocessedChartData { get; set; }
        public XyDataSeries<int, double> PreprocessedChartDataTrend { get; set; }
        public XyDataSeries<double, double> SpectralData { get; set; }
        public AnnotationCollection ChromatogramAnnotations { get; set; }

        /// <summary>
        /// The constant is the string passed to OnPropertyChanged, so it must match the property's
        /// name for bindings to refresh.
        /// </summary>
        public const string IsRunningPropertyName = "IsRunning";
        private bool _isRunning = false;

        /// <summary>
        /// Gets/sets the value of the <see cref="IsRunning"/> property.
        /// </summary>
        public bool IsRunning
        {
            get => _isRunning;

            set
            {
                // Writing the current value returns early, so listeners get no event when nothing
                // changed.
                if (_isRunning == value)
                {
                    return;
                }

                _isRunning = value;

                OnPropertyChanged(IsRunningPropertyName);
            }
        }

        public const string ProgressValuePropertyName = "ProgressValue";
        private double _progressValue = 0;

        /// <summary>
        /// Gets/sets the value of the <see cref="ProgressValue"/> property.
        /// </summary>
        public double ProgressValue
        {
            get => _progressValue;

            set
            {
                // The comparison is exact, so any change in the double, however small, raises a
                // notification.
                if (_progressValue == value)
                {
                    return;
                }

                _progressValue = value;

                OnPropertyChanged(ProgressValuePropertyName);
            }
        }

        /// <summary>
        /// A result file holds ions, not transients, so it has no bytes to read; the callers show
        /// this exception's message.
        /// </summary>
        public IStoriBytesProvider GetStoriBytesProvider()
        {
            throw new StoriBytesProviderException("An .i2ms/.dmt file holds processed ions, not transients.");
        }

        public CalibrationFileSummary GetCalibration()
        {
            // This reads the wizard's current selection on every call, so a selection changed
            // after this input was created is still seen.
            return ProcessingWorkflowWizardViewModel.SelectedCalibrationFile;
        }

        public OptionsViewModel GetOptions()
        {
            return ProcessingWorkflowWizardViewModel.OptionsViewModel;
        }
    }
}
