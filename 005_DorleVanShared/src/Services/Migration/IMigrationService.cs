/*
 * Disposable contract whose single migration step is an observable of Unit.
 */
using System;
using System.Reactive;

namespace DorleVan.Shared.Services.Migration
{
    public interface IMigrationService : IDisposable
    {
        IObservable<Unit> HandleMigration();
    }
}
