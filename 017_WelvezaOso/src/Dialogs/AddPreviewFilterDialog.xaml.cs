/*
 * Dialog whose controls bind to a view model it creates itself; OK closes the dialog with a true
 * result.
 */
using Welveza.Oso.Controls;
using Welveza.Oso.ViewModels;
using Welveza.Oso.Messages;
using System.Windows;

namespace Welveza.Oso.Dialogs;

public partial class AddPreviewFilterDialog
{
    private AddPreviewFilterViewModel _viewModel;

    public AddPreviewFilterDialog()
        {
        InitializeComponent();

        _viewModel = new AddPreviewFilterViewModel();
        DataContext = _viewModel;
        }
    private void BtnOkClick( object sender, RoutedEventArgs e )
        {
        // Setting DialogResult closes a dialog opened with ShowDialog and returns true to the
        // caller.
        DialogResult = true;
        }
    }
