namespace DorleVan.ViewModels
{
    using System.IO;
    using System.Reactive;
    using System.Reactive.Concurrency;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using DorleVan.Contracts.ViewModels;
    using Genesis.Logging;
    using ReactiveUI;
    using Splat;
    using Xamarin.Essentials;
    using File = System.IO.File;

    /// <summary>
    /// Implementation of the view model for the sharing view.
    /// </summary>
    public class SharingViewModel : ViewModelBase, ISharingViewModel
    {
        #region Constructors, Destructor, and Finalizers

        /// <summary>
        /// Base constructor that takes a DI scheduler.
        /// </summary>
        /// <param name="bindingScheduler">The injected scheduler.</param>
        public SharingViewModel(IScheduler bindingScheduler = null)
            : base(bindingScheduler, null)
        {
        }
        #endregion
    }
}
