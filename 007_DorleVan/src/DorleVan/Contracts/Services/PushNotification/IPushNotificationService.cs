/*
 * Uses Firebase Cloud Messaging types for an async validity check and a stream of tapped
 * FCMNotification values.
 */
using System;
using System.Threading.Tasks;

using Plugin.Firebase.Abstractions.CloudMessaging;

namespace DorleVan.Contracts.Services.PushNotification
{
    public interface IPushNotificationService : IDisposable
    {
        Task CheckIfValidAsync();

        IObservable<FCMNotification> NotificationTapped { get; }
    }
}
