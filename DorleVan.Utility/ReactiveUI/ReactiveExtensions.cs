// Replacement of the project's own missing DorleVan.Utility library: the ReactiveUI helpers, written from its callers.
using System.Reactive;
using ReactiveUI;

namespace DorleVan.Utility.ReactiveUI
{
    public static class ReactiveExtensions
    {
        /// <summary>
        /// Executes the command; the returned observable signals its result.
        /// </summary>
        public static IObservable<Unit> Invoke<TParam, TResult>(this ReactiveCommandBase<TParam, TResult> command) =>
            command.Execute().ToSignal();

        /// <summary>
        /// Handles the interaction with the task; the interaction completes when the task does.
        /// </summary>
        public static IDisposable RegisterUnitHandler(this Interaction<Unit, Unit> interaction, Func<Unit, Task> handler) =>
            interaction.RegisterHandler(async context =>
            {
                await handler(context.Input);
                context.SetOutput(Unit.Default);
            });
    }
}
