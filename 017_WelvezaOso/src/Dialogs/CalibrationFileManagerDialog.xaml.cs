/*
 * Window that creates its own calibration file manager view model and binds its XAML content to it
 * through DataContext.
 */
using Welveza.Oso.ViewModels;

namespace Welveza.Oso.Dialogs;

public partial class CalibrationFileManagerDialog
{
    private CalibrationFileManagerViewModel _viewModel;

    public CalibrationFileManagerDialog()
        {
        InitializeComponent();

        _viewModel = new CalibrationFileManagerViewModel();
        DataContext = _viewModel;
        }
    }
