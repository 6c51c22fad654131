/*
 * Describes one input of a batch run: a data file path, a calibration file path and a processing
 * template path. It also holds chart data slots and run status (IsRunning, ProgressValue) that
 * raise change notices. As the wizard input, it resolves its three sources through
 * UtilityService.Service on every call rather than at construction, so each call reads the current
 * files at that moment. Name is fixed when the object is built, while FileName, CalibrationName
 * and ProcessingName are recomputed from the paths on each read.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Welveza.I2MS.IO;
using Welveza.I2MS.Transients;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Annotations;
using System;
using System.Collections.Generic;
using System.IO;

namespace Welveza.Oso.ViewModels
{
    public class BatchProcessingFileViewModel : ObservableObject, IProcessingWorkflowWizardInputViewModel
    {
        public BatchProcessingFileViewModel(string path, string calibrationPath, string processingTemplatePath)
        {
            FilePath = path;
            CalibrationPath = calibrationPath;
            ProcessingTemplatePath = processingTemplatePath;

            // Computed once. FilePath has a setter, so a later FilePath change leaves Name
            // unchanged while FileName follows the new path.
            Name = Path.GetFileName(path);
            // Starts empty, so no preview filters apply until some are added.
            PreviewFilters = new List<IFilterViewModel>();
        }

        public string FilePath { get; set; }
        public string CalibrationPath { get; }
        public string ProcessingTemplatePath { get; }

        public string Name { get; set; }
        public List<IFilterViewModel> PreviewFilters { get; set; }

        /// <summary>
        /// The chart data and annotation properties are plain auto properties. Assigning them
        /// raises no change notice.
        /// </summary>
        public XyDataSeries<int, double> PreprocessedChartData { get; set; }
        public XyDataSeries<int, double> PreprocessedChartDataTrend { get; set; }
        public XyDataSeries<double, double> SpectralData { get; set; }

        public AnnotationCollection ChromatogramAnnotations { get; set; }

        public const string IsRunningPropertyName = "IsRunning";
        private bool _isRunning;

        public bool IsRunning
        {
            get { return _isRunning; }
            set
            {
                if (_isRunning == value)
                {
                    return;
                }

                _isRunning = value;
                OnPropertyChanged(IsRunningPropertyName);
            }
        }

        public const string ProgressValuePropertyName = "ProgressValue";
        private double _progressValue;

        public double ProgressValue
        {
            get { return _progressValue; }
            set
            {
                if (_progressValue == value)
                {
                    return;
                }

                _progressValue = value;
                OnPropertyChanged(ProgressValuePropertyName);
            }
        }

        public IStoriBytesProvider GetStoriBytesProvider()
        {
            // Delegates to the shared UtilityService instance with the current FilePath, so a
            // changed FilePath takes effect on the next call.
            return UtilityService.Service.GetStoriBytesProvider(FilePath);
        }

        public CalibrationFileSummary GetCalibration()
        {
            // Constructing a FileInfo does not require the file to exist. LastWriteTime and the
            // name are read when this method runs.
            var fileInfo = new FileInfo(CalibrationPath);
            var name = UtilityService.Service.GetPrettyName(fileInfo, Welveza.Oso.Properties.Settings.Default.CalibrationFileDirectory);
            return new CalibrationFileSummary(fileInfo.FullName, name, fileInfo.LastWriteTime);

        }

        public OptionsViewModel GetOptions()
        {
            // A null result from the template reader is turned into an exception, so callers get
            // either options or a thrown Exception, never null.
            return UtilityService.Service.GetSelectedTemplateParameters(ProcessingTemplatePath, null) ??
                 throw new Exception("Can't read template processing file");
        }

        /// <summary>
        /// Unlike Name, this is recomputed from FilePath on every read.
        /// </summary>
        public String FileName
        {
            get
            {
                return Path.GetFileName(FilePath);
            }
        }

        public string CalibrationName
        {
            get
            {
                return Path.GetFileName(CalibrationPath);
            }
        }

        public string ProcessingName
        {
            get
            {
                return Path.GetFileName(ProcessingTemplatePath);
            }
        }
    }
}
