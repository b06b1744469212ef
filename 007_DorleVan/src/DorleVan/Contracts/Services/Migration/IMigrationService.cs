/*
 * Runs migration as one observable that yields Unit; disposable.
 */
using System;
using System.Reactive;

namespace DorleVan.Contracts.Services.Migration
{
    public interface IMigrationService : IDisposable
    {
        IObservable<Unit> HandleMigration();
    }
}
