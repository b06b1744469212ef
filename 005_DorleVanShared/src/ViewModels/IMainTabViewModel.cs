using ReactiveUI;

namespace DorleVan.Shared.ViewModels;

/// <summary>
/// Common base of the view models of the main view's tabs.
/// </summary>
public interface IMainTabViewModel : IReactiveObject, IDisposable, IActivatableViewModel
{
}
