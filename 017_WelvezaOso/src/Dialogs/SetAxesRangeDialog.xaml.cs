/*
 * Axes range dialog code-behind. OK closes it with a true result, and Reset asks a bound
 * AxesRangeViewModel to reset, doing nothing for any other DataContext.
 */
using Welveza.Oso.ViewModels;

using System.Windows;

namespace Welveza.Oso.Dialogs;

public partial class SetAxesRangeDialog
{
    public SetAxesRangeDialog()
    {
        InitializeComponent();
    }

    private void BtnOkClick(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }

    private void BtnResetClick(object sender, RoutedEventArgs e)
    {
        var vm = DataContext as AxesRangeViewModel;

        vm?.Reset();
    }
}
