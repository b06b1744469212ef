/*
 * Disposable push contract with an async validity check and an observable of tapped Firebase Cloud
 * Messaging notifications.
 */
using System;
using System.Threading.Tasks;
using Plugin.Firebase.CloudMessaging;

namespace DorleVan.Shared.Services.PushNotification
{
    public interface IPushNotificationService : IDisposable
    {
        Task CheckIfValidAsync();

        IObservable<FCMNotification> NotificationTapped { get; }
    }
}
