/*
 * Wraps one bookmark together with its index and a selectable child view model, and runs its setup
 * and teardown on a binding scheduler. The constructor queues Initialize on that scheduler instead
 * of running it inline. Disposal likewise queues both the child's disposal and the base disposal
 * there.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using DorleVan.Contracts.Services.Scheduler;
using DorleVan.Contracts.ViewModels;
using DorleVan.Models.Editions;
using ReactiveUI.Fody.Helpers;
using Splat;

namespace DorleVan.ViewModels
{
    public class BookmarkViewModel : ViewModelBaseWithoutActivation, IBookmarkViewModel
    {
        /// <summary>
        /// Holds the constructor argument, or the located scheduler service's BindingScheduler when
        /// none is passed.
        /// </summary>
        private readonly IScheduler _bindingScheduler;

        [Reactive]
        public Bookmark Bookmark { get; private set; }
        [Reactive]
        public ISelectableViewModel SelectableViewModel { get; private set; }

        public int Index { get; }

        public BookmarkViewModel(Bookmark bookmark,
                                 int index,
                                 ISelectableViewModel selectableViewModel,
                                 IScheduler bindingScheduler = default)
        {
            Bookmark = bookmark;
            Index = index;
            SelectableViewModel = selectableViewModel;
            _bindingScheduler = bindingScheduler ?? Locator.Current.GetService<ISchedulerService>().BindingScheduler;

            _bindingScheduler.Schedule(Initialize);
        }

        protected override void Dispose(bool disposing)
        {
            // The child view model is disposed before the base class, both inside one scheduled
            // action.
            _bindingScheduler.Schedule(() =>
            {
                SelectableViewModel.Dispose();

                base.Dispose(disposing);
            });
        }
    }
}
