/*
 * Reports connectivity as a current ConnectionType plus observable checks for any network,
 * cellular and Wi-Fi. VerifyNetwork yields Unit.
 */
using System;
using System.Reactive;

using DorleVan.Models;

namespace DorleVan.Contracts.Services.NetworkState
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
