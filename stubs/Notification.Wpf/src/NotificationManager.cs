// Stand-in for the Notification.Wpf toast library: the manager interface and its Show call.
// It draws nothing; a shown notification is dropped.
using System;

namespace Notification.Wpf
{
    public enum NotificationType
    {
        Information
    }

    public interface INotificationManager
    {
        void Show(string title, string message, NotificationType type, string areaName, TimeSpan expirationTime, Action onClick);
    }

    public class NotificationManager : INotificationManager
    {
        /// <summary>Shows nothing: the stand-in has no toast window, so onClick is never raised.</summary>
        public void Show(string title, string message, NotificationType type, string areaName, TimeSpan expirationTime, Action onClick)
        {
        }
    }
}
