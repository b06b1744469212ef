/*
 * Empty view model for sharing that only passes the binding scheduler to its base.
 */
using System.Reactive.Concurrency;

namespace DorleVan.Shared.ViewModels
{
    public class SharingViewModel : ViewModelBase, ISharingViewModel
    {

        public SharingViewModel(IScheduler bindingScheduler = null) : base(bindingScheduler)
        {
        }
    }
}
