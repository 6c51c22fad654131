/*
 * Binds a freshly created ProcessingWorkflowWizardViewModel as the window's DataContext and routes
 * user actions to it. File drops go to HandleFiles, OK awaits spectrum generation, and the Cancel
 * button and busy indicator stop running work. The window closes with true only on successful
 * generation, or with false from an idle Cancel.
 */
#nullable enable

using System;
using System.Windows;
using Welveza.Oso.ViewModels;
using System.ComponentModel;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.Windows.Tools.Controls;

namespace Welveza.Oso.Wizards;

/// <summary>
/// Interaction logic for ProcessingWorkflowWizard.xaml
/// </summary>
public partial class ProcessingWorkflowWizard  : Window
{
    private ProcessingWorkflowWizardViewModel viewModel;
    public ProcessingWorkflowWizard()
    {
        this.InitializeComponent();
        viewModel = new ProcessingWorkflowWizardViewModel();
        this.DataContext = viewModel;
    }
    
    private void GrdBody_OnDrop(object sender, DragEventArgs e)
    {
        if (e.Data.GetDataPresent(DataFormats.FileDrop, true) == true)
        {
            var files = e.Data.GetData(DataFormats.FileDrop, true) as string[];
            (this.DataContext as ProcessingWorkflowWizardViewModel).HandleFiles(files);
        }
    }
    
    private async void BtnOkClick(object sender, RoutedEventArgs e)
    {
        try
        {
            // DialogResult is set only when generation returns true. Any exception, including one
            // from setting DialogResult, is reported in a message box instead of closing the
            // window.
            if (await viewModel.GenerateSpectrum())
            {
                this.DialogResult = true;
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.ToString());
        }
    }

    private void BtnCancelClick(object sender, RoutedEventArgs e)
    {
        // While a process or the assigner is running, Cancel only stops it and returns without
        // closing.
        if (viewModel.IsRunning)
        {
            viewModel.CancelRunningProcess();
            return;
        }
        
        if (viewModel.IsRunningAssigner)
        {
            viewModel.CancelRunningProcess();
            return;
        }
        
        this.DialogResult = false;
    }

    private void BusyIndicatorCancelClickEvent(object sender, CancelEventArgs e)
    {
        viewModel.CancelRunningProcess();
    }

    private void BusyIndicatorClosedEvent(object sender, RoutedEventArgs e)
    {
        viewModel.CancelRunningProcess();
    }
}
