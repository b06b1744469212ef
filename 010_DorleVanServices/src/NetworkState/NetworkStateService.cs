/*
 * Exposes network connectivity as Rx observables built on the Plugin.Connectivity
 * ConnectivityTypeChanged event. The cellular and WiFi streams each start with the current
 * connection state and then follow change events. The network stream combines the two.
 * VerifyNetwork checks that combined state once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using DorleVan.Contracts.Services.NetworkState;

using Plugin.Connectivity.Abstractions;
using Plugin.Connectivity;

namespace DorleVan.Services.NetworkState
{
    public class NetworkStateService : INetworkStateService
    {
        public IObservable<bool> IsConnectedToNetwork()
        {
            // CombineLatest emits only after both inputs have produced a value, so the StartWith
            // on each input gives an immediate first result. DistinctUntilChanged drops repeats:
            // moving from WiFi to cellular keeps true and emits nothing.
            return IsConnectedToCellular().CombineLatest(IsConnectedToWifi(), (isConnectedToCellular, isConnectedToWifi) => isConnectedToCellular || isConnectedToWifi).DistinctUntilChanged();
        }

        public IObservable<bool> IsConnectedToCellular()
        {
            // The snapshot taken at subscription comes first, and each later event maps its
            // connection types to a flag.
            return GetConnectionTypes().Select(types => types.Contains(ConnectionType.Cellular)).StartWith(IsConnectedToType(ConnectionType.Cellular));
        }

        private static IObservable<IEnumerable<ConnectionType>> GetConnectionTypes()
        {
            return Observable.FromEventPattern<ConnectivityTypeChangedEventArgs>(CrossConnectivity.Current, "ConnectivityTypeChanged").Select(e => e.EventArgs.ConnectionTypes);
        }

        private static bool IsConnectedToType(ConnectionType type)
        {
            var connectivity = CrossConnectivity.Current;
            // A null ConnectionTypes counts as not connected.
            return connectivity.ConnectionTypes != null && connectivity.ConnectionTypes.Contains(type);
        }

        public IObservable<bool> IsConnectedToWifi()
        {
            return GetConnectionTypes().Select(types => types.Contains(ConnectionType.WiFi)).StartWith(IsConnectedToType(ConnectionType.WiFi));
        }

        public IObservable<Unit> VerifyNetwork()
        {
            // FirstAsync takes only the current combined state instead of waiting for a change;
            // false becomes a NoNetworkException error.
            return IsConnectedToNetwork().FirstAsync().SelectMany(x => x ? Observables.Unit : Observable.Throw<Unit>(new NoNetworkException()));
        }

        /// <summary>
        /// Only Cellular and WiFi are considered, and the first match in the plugin's order wins.
        /// With neither present, or a null list, FirstOrDefault gives the enum's default value.
        /// </summary>
        public Models.ConnectionType CurrentConnectionType => (CrossConnectivity.Current.ConnectionTypes ?? Enumerable.Empty<ConnectionType>()).Where(x => x == ConnectionType.Cellular || x == ConnectionType.WiFi).Select(x => x == ConnectionType.Cellular ? Models.ConnectionType.Cellular : Models.ConnectionType.WiFi).FirstOrDefault();
    }
}
