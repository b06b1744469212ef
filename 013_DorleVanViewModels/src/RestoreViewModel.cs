/*
 * Restore view model with no members of its own; its constructor only forwards an optional binding
 * scheduler to ViewModelBase.
 */
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using DorleVan.Contracts.ViewModels;
using DorleVan.Models;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace DorleVan.ViewModels
{
    public class RestoreViewModel : ViewModelBase, IRestoreViewModel
    {
        public RestoreViewModel(IScheduler? bindingScheduler = null) : base(bindingScheduler)
        {
        }
    }
}
