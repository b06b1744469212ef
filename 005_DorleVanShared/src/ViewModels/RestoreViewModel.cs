/*
 * A view model that adds nothing of its own and only passes an optional binding scheduler to its
 * base.
 */
using System.Reactive.Concurrency;
using ReactiveUI.Fody.Helpers;

namespace DorleVan.Shared.ViewModels;

public class RestoreViewModel : ViewModelBase, IRestoreViewModel
{
    public RestoreViewModel(IScheduler? bindingScheduler = null)
        : base(bindingScheduler: bindingScheduler)
    {
    }
}
