/*
 * Options dialog code-behind that keeps a typed reference to whatever view model the caller
 * assigns; OK sets DialogResult to true.
 */
using Welveza.Oso.ViewModels;

using System.Windows;

namespace Welveza.Oso.Dialogs;

public partial class OptionsDialog
{
	
    private OptionsViewModel _viewModel;
	

    public OptionsDialog()
    {
	    
        InitializeComponent();
		DataContextChanged += OptionsViewModel_DataContextChanged;
    }

    private void OptionsViewModel_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
	    // A DataContext that is not an OptionsViewModel leaves the field null.
	    _viewModel = e.NewValue as OptionsViewModel;
    }


    private void BtnOkClick(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }

    
}
