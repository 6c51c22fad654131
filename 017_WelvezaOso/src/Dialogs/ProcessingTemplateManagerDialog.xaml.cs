/*
 * Dialog code-behind that creates its own ProcessingTemplateManagerViewModel and sets it as the
 * DataContext, so template management runs entirely through bindings.
 */
using Welveza.Oso.ViewModels;

using Syncfusion.UI.Xaml.Grid;

using System.Windows;

namespace Welveza.Oso.Dialogs;

public partial class ProcessingTemplateManagerDialog
{
    private readonly ProcessingTemplateManagerViewModel _viewModel;

    public ProcessingTemplateManagerDialog()
    {
        InitializeComponent();
        _viewModel = new ProcessingTemplateManagerViewModel();

        DataContext = _viewModel;
    }
}
