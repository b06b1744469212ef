// Replacement of the project's own missing DorleVan.Utility library: ExecuteNow, written from its callers.
using System.Reactive;
using System.Reactive.Disposables;
using ReactiveUI;

namespace System
{
    public static class ReactiveCommandExtensions
    {
        /// <summary>
        /// Executes the command now; the execution ends when the disposables are disposed.
        /// </summary>
        public static void ExecuteNow(this ReactiveCommandBase<Unit, Unit> command, CompositeDisposable disposables) =>
            command.Execute().SubscribeSafe().DisposeWith(disposables);
    }
}
