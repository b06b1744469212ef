/*
 * Exposes device connectivity as Rx streams built on MAUI's Connectivity API. Each stream reads
 * the current connection profiles once at subscription and then follows ConnectivityChanged
 * events. The cellular and WiFi streams combine into one overall connected flag. VerifyNetwork
 * turns a single reading of that flag into success or a NoNetworkException error.
 */
using System.Reactive.Linq;
using Microsoft.Maui.Networking;
using DorleVan.Shared.Models;

namespace DorleVan.Shared.Services.NetworkState
{
    public class NetworkStateService : INetworkStateService
    {
        public NetworkStateService()
        {
        }

        /// <summary>
        /// Emits true while either transport is up. CombineLatest waits for both inputs, and their
        /// StartWith values make it emit at once. DistinctUntilChanged drops repeats, such as WiFi
        /// dropping while cellular stays up.
        /// </summary>
        public IObservable<bool> IsConnectedToNetwork()
        {
            return Observable.CombineLatest(IsConnectedToCellular(), IsConnectedToWifi(), (isConnectedToCellular, isConnectedToWifi) => isConnectedToCellular || isConnectedToWifi)
                .DistinctUntilChanged();
        }

        public IObservable<bool> IsConnectedToCellular()
        {
            const ConnectionProfile wifi = ConnectionProfile.Cellular;
            // Every subscription attaches its own ConnectivityChanged handler through
            // GetConnectionProfiles.
            return GetConnectionProfiles()
                .Select(x => x.Contains(wifi))
                .StartWith(IsConnectedToProfile(wifi));
        }

        private static IObservable<IEnumerable<ConnectionProfile>> GetConnectionProfiles()
        {
            // The handler is attached on subscribe and removed on dispose, so no events are seen
            // before subscription.
            return Observable.FromEventPattern<ConnectivityChangedEventArgs>(h => Connectivity.Current.ConnectivityChanged += h, h => Connectivity.Current.ConnectivityChanged -= h)
                .Select(e => e.EventArgs.ConnectionProfiles);
        }

        private static bool IsConnectedToProfile(ConnectionProfile profile)
        {
            var connections = Connectivity.Current;
            // A null profile list counts as not connected rather than throwing.
            return connections.ConnectionProfiles != null && connections.ConnectionProfiles.ToList().Contains(profile);
        }

        public IObservable<bool> IsConnectedToWifi()
        {
            const ConnectionProfile wifi = ConnectionProfile.WiFi;
            return GetConnectionProfiles()
                .Select(x => x.Contains(wifi))
                .StartWith(IsConnectedToProfile(wifi));
        }

        public IObservable<System.Reactive.Unit> VerifyNetwork()
        {
            // FirstAsync takes only the immediate StartWith reading, so the call completes at
            // once: one Unit, or an error with NoNetworkException.
            return IsConnectedToNetwork().FirstAsync().SelectMany(x => x ? System.Reactive.Linq.Observable.Return(System.Reactive.Unit.Default) : Observable.Throw<System.Reactive.Unit>(new NoNetworkException()));
        }

        /// <summary>
        /// Sorting by descending enum value puts WiFi (4) ahead of Cellular (2), so WiFi wins when
        /// both are present. Other profiles are dropped, and with neither present the result is the
        /// default ConnectionType value.
        /// </summary>
        public ConnectionType CurrentConnectionType => Connectivity.Current
                .ConnectionProfiles.OrderByDescending(x => x)
                .Where(x => x is ConnectionProfile.Cellular or ConnectionProfile.WiFi)
                .Select(x => x == ConnectionProfile.Cellular ? ConnectionType.Cellular : ConnectionType.WiFi)
                .FirstOrDefault();
    }
}
