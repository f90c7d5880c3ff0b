/*
 * Abstract base whose subclasses decide how a count and a notification type are sent.
 */
using MvvmCross.ViewModels;

namespace TelraDex.Core.Services
{
    public abstract class NotificationService : MvxNotifyPropertyChanged
    {
        public abstract void SendNotification(int number, string typeNotif);
    }
}
