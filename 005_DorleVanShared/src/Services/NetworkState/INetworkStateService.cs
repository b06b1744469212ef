/*
 * Network status contract: the current ConnectionType is read synchronously, connection-kind
 * checks are observable booleans, and network verification returns an observable of Unit.
 */
using System;
using System.Reactive;
using DorleVan.Shared.Models;

namespace DorleVan.Shared.Services.NetworkState
{
    public interface INetworkStateService
    {
        ConnectionType CurrentConnectionType { get; }

        IObservable<bool> IsConnectedToNetwork();

        IObservable<bool> IsConnectedToCellular();

        IObservable<bool> IsConnectedToWifi();

        IObservable<Unit> VerifyNetwork();
    }
}
