/*
 * Filter dialog code-behind that creates and binds its own PreTransientProcessingFilterViewModel.
 * OK and Cancel set DialogResult to true or false, which closes a window opened with ShowDialog
 * and tells the caller which button was chosen.
 */
using Welveza.Oso.ViewModels;
using Welveza.Oso.Controls;

using System.Windows;

namespace Welveza.Oso.Dialogs;

public partial class PreTransientProcessingFilterDialog
{
    private readonly PreTransientProcessingFilterViewModel _viewModel;

    public PreTransientProcessingFilterDialog()
    {
        InitializeComponent();
        _viewModel = new PreTransientProcessingFilterViewModel();

        DataContext = _viewModel;
    }

    private void BtnOkClick(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }

    private void BtnCancelClick(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }
}
