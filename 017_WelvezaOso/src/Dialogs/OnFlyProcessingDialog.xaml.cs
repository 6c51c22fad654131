/*
 * Dialog code-behind that creates its own OnFlyProcessingViewModel and sets it as the DataContext,
 * leaving behaviour to bindings.
 */
using Welveza.Oso.ViewModels;

using Syncfusion.UI.Xaml.Grid;

using System.Windows;

namespace Welveza.Oso.Dialogs;

public partial class OnFlyProcessingDialog
{
	private readonly OnFlyProcessingViewModel _viewModel;

	public OnFlyProcessingDialog()
	{
		InitializeComponent();
		_viewModel = new OnFlyProcessingViewModel();

		DataContext = _viewModel;
	}

}
