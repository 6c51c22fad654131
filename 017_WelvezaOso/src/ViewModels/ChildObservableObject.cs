/*
 * Base for tab view models: stores the owning MainViewModel, tab name and icon, and tracks
 * initialization, selection and whether data was loaded; DataFileClosed resets the loaded flag,
 * then awaits the overridable Cleanup.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Welveza.Oso.ViewModels;

public abstract class ChildObservableObject : ObservableObject
{
    public ChildObservableObject(MainViewModel mainViewModel, string tabName, string imageSource)
    {
        MainViewModel = mainViewModel;

        TabName = tabName;
        ImageSource = new BitmapImage(new Uri("/Images/" + imageSource, UriKind.Relative));
    }

    public MainViewModel MainViewModel { get; }
    public string TabName { get; protected set; }
    public ImageSource ImageSource { get; protected set; }

    protected bool IsInitialized { get; private set; } = false;

    private bool IsSelected { get; set; } = false;
    private bool HasLoadedData { get; set; } = false;

    public async Task DataFileClosed()
    {
        HasLoadedData = false;
        await Cleanup();
    }


    public virtual void OnInitialized()
    {
        IsInitialized = true;
    }

    /// <summary>
    /// HasLoadedData turns true on the first selection and back to false only in DataFileClosed;
    /// nothing here awaits, so the task completes synchronously.
    /// </summary>
    public async Task OnSelected()
    {
        IsSelected = true;
        if (!HasLoadedData)
        {
            HasLoadedData = true;
        }
    }

    public async Task OnUnselected()
    {
        IsSelected = false;
    }

    protected async virtual Task Cleanup()
    {

    }
}
