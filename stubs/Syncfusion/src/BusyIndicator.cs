// Stand-in for Syncfusion's BusyIndicator: a content holder with the CancelClick and Closed events the
// windows subscribe to. It draws no busy overlay, so neither event is raised.
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Syncfusion.Windows.Tools.Controls
{
    public class BusyIndicator : ContentControl
    {
        public event CancelEventHandler CancelClick;

        public event RoutedEventHandler Closed;
    }
}
