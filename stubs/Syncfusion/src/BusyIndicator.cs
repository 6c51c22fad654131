// Stand-in for Syncfusion's BusyIndicator: a content holder with the CancelClick and Closed events the
// windows subscribe to. It draws no busy overlay, so neither event is raised.
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Syncfusion.Windows.Tools.Controls
{
    public class BusyIndicator : ContentControl
    {
        // No overlay is shown, so neither event can happen: handlers are accepted and not kept.
        public event CancelEventHandler CancelClick
        {
            add { }
            remove { }
        }

        public event RoutedEventHandler Closed
        {
            add { }
            remove { }
        }
    }
}
