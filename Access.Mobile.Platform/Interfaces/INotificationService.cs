/*
 * Holds the current notification and universal link, handles incoming notifications, and stores
 * the notification token.
 */
using Access.Mobile.Platform.Models;

namespace Access.Mobile.Platform.Interfaces
{
    public interface INotificationService
    {
        Notification Notification { get; set; }
        string UniversalLink { get; set; }
        
        void HandleNotification(Notification notification);
        void SetNotificationToken(string token);
        string GetNotificationToken();
        void Clear();
    }
}
