/*
 * Base for tab view models: each one holds the shared MainViewModel, a tab caption and an icon.
 * Selection calls toggle IsSelected and set HasLoadedData when it is still false. DataFileClosed
 * clears that flag and then awaits the overridable Cleanup, so the next OnSelected sets it again.
 * OnInitialized only marks IsInitialized, which derived classes can read.
 */
using GalaSoft.MvvmLight;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Welveza.Oso.ViewModels
{
    public abstract class ChildViewModelBase : ViewModelBase
    {
        public ChildViewModelBase(MainViewModel mainViewModel, string tabName, string imageSource)
        {
            this.MainViewModel = mainViewModel;
            this.TabName = tabName;
            // For example, "tab.png" becomes the relative path /Images/tab.png.
            this.ImageSource = new BitmapImage(new System.Uri("/Images/" + imageSource, System.UriKind.Relative));
        }

        public MainViewModel MainViewModel { get; }
        public string TabName { get; protected set; }
        public ImageSource ImageSource { get; protected set; }
        protected bool IsInitialized { get; private set; }
        private bool IsSelected { get; set; }
        private bool HasLoadedData { get; set; }

        public async Task DataFileClosed()
        {
            // The flag is reset before Cleanup, so it is already false while derived cleanup runs.
            this.HasLoadedData = false;
            await this.Cleanup();
        }

        public async Task OnSelected()
        {
            this.IsSelected = true;
            if (!this.HasLoadedData)
            {
                this.HasLoadedData = true;
            }
        }

        public async Task OnUnselected()
        {
            this.IsSelected = false;
        }

        public virtual void OnInitialized()
        {
            this.IsInitialized = true;
        }

        protected virtual async Task Cleanup()
        {
        }
    }
}
