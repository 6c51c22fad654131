/*
 * Dialog code-behind that creates its own FilterTemplateManagerViewModel and sets it as the
 * DataContext, leaving all behaviour to bindings.
 */
using Welveza.Oso.ViewModels;

using Syncfusion.UI.Xaml.Grid;

using System.Windows;

namespace Welveza.Oso.Dialogs;

public partial class FilterTemplateManagerDialog
{
	private readonly FilterTemplateManagerViewModel _viewModel;

	public FilterTemplateManagerDialog()
	{
		InitializeComponent();
		_viewModel = new FilterTemplateManagerViewModel();

		DataContext = _viewModel;
	}
}
