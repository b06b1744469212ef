/*
 * Builds the Play Store details link for this app by appending the device's app identifier to a
 * fixed URL and emitting it once as an observable; asking for an App Store track id always throws
 * here.
 */
using System;
using System.Reactive.Linq;
using DorleVan.Shared.Models.Device;
using DorleVan.Shared.Services.Sharing;

namespace DorleVan.UI.Android.Services.Sharing
{
    public sealed class StoreUrlProvider : IStoreUrlProvider
    {
        private readonly DeviceInfo _deviceInfo;

        public StoreUrlProvider(DeviceInfo deviceInfo)
        {
            _deviceInfo = deviceInfo;
        }

        public IObservable<string> GetUrl()
        {
            return Observable.Return("https://play.google.com/store/apps/details?id=" + _deviceInfo.AppIdentifier);
        }

        public IObservable<string> GetAppstoreTrackId()
        {
            throw new NotImplementedException("This method is supposed to be called from iOS only");
        }
    }
}
