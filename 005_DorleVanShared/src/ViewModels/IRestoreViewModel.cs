/*
 * Restore view model: reactive, disposable and activatable, with no members of its own.
 */
using ReactiveUI;

namespace DorleVan.Shared.ViewModels;

public interface IRestoreViewModel : IReactiveObject, IDisposable, IActivatableViewModel
{
}
