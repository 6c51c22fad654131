/*
 * Makes the main view model the window's DataContext, loads and saves application settings, and
 * passes dropped files and tab changes to view models. Closing is held off until the view model's
 * WaitForRealTime finishes.
 */
using Welveza.Oso.ViewModels;
using Welveza.Oso.Properties;
using Welveza.Windows;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using MessageBox = System.Windows.MessageBox;

namespace Welveza.Oso
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly MainViewModel _viewModel;
        public MainWindow()
        {
            _viewModel = new();
            InitializeComponent();
            WindowsUtility.LoadSettingsFromWindowsStorage(Settings.Default);
            DataContext = _viewModel;

            this.Closing += MainWindow_Closing;
        }


        private async void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Settings.Default.Save();
            WindowsUtility.SaveSettingsToWindowsStorage(Settings.Default);
            // The first close is always cancelled; the handler unsubscribes itself before calling
            // Close again, so the second close goes through.
            e.Cancel = true;

            // Lets the Closing event return before the rest runs, so Close is not called while the
            // window is still closing, even if the awaited task has already completed.
            await Task.Yield();

            await _viewModel.WaitForRealTime();

            this.Closing -= MainWindow_Closing;
            this.Close();
        }

        private async void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The newly selected tab's OnSelected is awaited before the old tab's OnUnselected
            // runs.
            if (e.AddedItems?.Count == 1 && e.AddedItems[0] is ChildObservableObject added)
            {
                await added.OnSelected();
            }

            if (e.RemovedItems?.Count == 1 && e.RemovedItems[0] is ChildObservableObject removed)
            {
                await removed.OnUnselected();
            }
        }

        private async void Window_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var data = e.Data.GetData(DataFormats.FileDrop, true) as string[];
                // Only a single dropped file is processed; dropping several files does nothing.
                if (data.Length == 1)
                {
                    await _viewModel.ProcessDatabaseFile(data[0]);
                }
            }
        }
    }
}
