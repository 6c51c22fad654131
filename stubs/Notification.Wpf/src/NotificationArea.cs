// Stand-in for Notification.Wpf's NotificationArea, the element a window names as the place for its toasts.
// It draws nothing.
using System.Windows.Controls;

namespace Notification.Wpf.Controls
{
    public class NotificationArea : Control
    {
    }
}
