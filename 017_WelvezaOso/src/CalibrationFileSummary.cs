/*
 * Represents one calibration file as a bindable row, with its path, display name and last update
 * time. The second constructor also copies the slope and R² from a calibration tab view model. Two
 * selection flags raise change notifications. Marking a row as the selected calibration file
 * stores its path in the user settings.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.IO;

namespace Welveza.Oso;

public class CalibrationFileSummary : ObservableObject
{
    public const string IsSelectedRowPropertyName = "IsSelectedRow";
    private bool _isSelectedRow;

    public const string IsSelectedCalibrationFilePropertyName = "IsSelectedCalibrationFile";
    private bool _isSelectedCalibrationFile;

    public CalibrationFileSummary(string fullPath, string name, DateTime lastUpdate)
    {
        FullPath = fullPath;
        Name = name;
        LastUpdate = lastUpdate;
    }

    /// <summary>
    /// Slope and RSquared are copied once here, so later changes on the view model don't appear
    /// unless these properties are set again.
    /// </summary>
    public CalibrationFileSummary(string fullPath, string name, DateTime lastUpdate, ViewModels.CalibrationTabViewModel calibrationTabViewModel) : this(fullPath, name, lastUpdate)
    {
        CalibrationTabViewModel = calibrationTabViewModel;
        Slope = calibrationTabViewModel.CalibrationSlope;
        RSquared = calibrationTabViewModel.RSquared;
    }

    public string FullPath { get; private set; }
    public string Name { get; private set; }
    public DateTime LastUpdate { get; private set; }
    public ViewModels.CalibrationTabViewModel CalibrationTabViewModel { get; set; }
    public double Slope { get; set; }
    public double RSquared { get; set; }

    public bool IsRealFile
    {
        // The file system is checked on every read, and no change notification is raised when the
        // file appears or disappears.
        get => !string.IsNullOrEmpty(FullPath) && File.Exists(FullPath);
    }

    public bool IsSelectedRow
    {
        get
        {
            return _isSelectedRow;
        }
        set
        {
            // Assigning the current value returns early, so bindings get no redundant
            // PropertyChanged events.
            if (_isSelectedRow == value)
            {
                return;
            }

            _isSelectedRow = value;

            OnPropertyChanged(IsSelectedRowPropertyName);
        }
    }

    public bool IsSelectedCalibrationFile
    {
        get
        {
            return _isSelectedCalibrationFile;
        }
        set
        {
            if (_isSelectedCalibrationFile == value)
            {
                return;
            }

            _isSelectedCalibrationFile = value;

            // Only selecting writes the setting; clearing the flag leaves the last stored path in
            // place.
            if (_isSelectedCalibrationFile)
            {
                Properties.Settings.Default.CalibrationFile = FullPath;
            }

            OnPropertyChanged(IsSelectedCalibrationFilePropertyName);
        }
    }

}
