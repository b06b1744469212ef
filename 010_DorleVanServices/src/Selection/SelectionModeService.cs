/*
 * Tracks a selection mode over a list of selectable view models. A long click enters a mode or
 * leaves the current one. Clicks made while a mode is active toggle items and keep a running
 * count. Leaving the mode resets the count, and ExecuteAction publishes the current mode only when
 * something is selected. The subscriptions from the two Set methods belong to the caller; Dispose
 * releases only those made in the constructor.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DorleVan.Contracts.Services.Selection;
using DorleVan.Contracts.ViewModels;
using DorleVan.Models;
using ReactiveUI;

namespace DorleVan.Services.Selection
{
    public class SelectionModeService : ReactiveObject, ISelectionModeService, IDisposable
    {
        private readonly CompositeDisposable _disposables;
        private readonly ISubject<SelectionMode> _executeActionSubject;
        private readonly ObservableAsPropertyHelper<bool> _isActionEnabled;
        private SelectionMode _currentMode;
        private int _selectedItemsCount;

        public SelectionModeService()
        {
            _disposables = new CompositeDisposable();
            ChooseSelectionModeInteraction = new Interaction<Unit, SelectionMode>();
            _executeActionSubject = new Subject<SelectionMode>();
            _currentMode = SelectionMode.NoSelection;
            
            // Resets the counter whenever the mode becomes NoSelection, so a later mode starts
            // counting from zero.
            this.WhenAnyValue(x => x.CurrentMode)
                .DistinctUntilChanged()
                .Where(x => x == SelectionMode.NoSelection)
                .SubscribeSafe(_ => SelectedItemsCount = 0)
                .DisposeWith(_disposables);

            // Example: mode Download with 0 selected gives false; NoSelection gives true whatever
            // the count.
            this.WhenAnyValue(
                    x => x.CurrentMode,
                    x => x.SelectedItemsCount,
                    (x, y) => x == SelectionMode.NoSelection || y > 0
                )
                .ToProperty(this, x => x.IsActionEnabled, out _isActionEnabled)
                .DisposeWith(_disposables);
        }

        /// <summary>
        /// Clicks do nothing outside a mode or on items that are not selectable; otherwise each
        /// click flips the item and adjusts the count to match.
        /// </summary>
        public IDisposable SetClickedViewModels(IObservable<ISelectableViewModel> clickedViewModels) => clickedViewModels
            .Where(x => IsInSelectionMode() && x.IsSelectable)
            .Do(x => x.IsSelected = !x.IsSelected)
            .Do(x => HandleSelectedItemsCount(x.IsSelected))
            .SubscribeSafe();

        private bool IsInSelectionMode() => CurrentMode != SelectionMode.NoSelection;

        private void HandleSelectedItemsCount(bool isSelected)
        {
            if (isSelected)
            {
                SelectedItemsCount++;
                return;
            }

            // Keeps the count from going below zero.
            if (SelectedItemsCount > 0)
            {
                SelectedItemsCount--;
            }
        }

        /// <summary>
        /// A long click toggles the mode: if a mode is active it returns to NoSelection, otherwise
        /// the chosen mode is applied. The item is then selected only if it is selectable and a
        /// mode is now active.
        /// </summary>
        public IDisposable SetLongClickedViewModels(IObservable<ISelectableViewModel> clickedViewModels) => clickedViewModels
            .SelectMany(x => GetSelectedMode(x.HasMultipleActions)
                .Do(mode => CurrentMode = IsInSelectionMode() ? SelectionMode.NoSelection : mode)
                .Select(_ => x))
            .SelectMany(WaitUntilIsSelectableHasChanged)
            .Do(x => x.IsSelected = x.IsSelectable && IsInSelectionMode())
            .Do(x => HandleSelectedItemsCount(x.IsSelected))
            .SubscribeSafe();

        /// <summary>
        /// Skip(1) drops the value WhenAnyValue emits at once, so this waits for a real change;
        /// after 250 ms the timeout error is caught and the view model passes through anyway.
        /// </summary>
        private IObservable<ISelectableViewModel> WaitUntilIsSelectableHasChanged(ISelectableViewModel viewModel) =>
            viewModel.WhenAnyValue(x => x.IsSelectable)
                .Skip(1)
                .FirstAsync()
                .Select(_ => viewModel)
                .Timeout(TimeSpan.FromMilliseconds(250))
                .Catch(Observable.Return(viewModel));

        private IObservable<SelectionMode> GetSelectedMode(bool hasMultipleActions)
        {
            // When a mode is already active, this returns NoSelection without prompting.
            if (hasMultipleActions)
                return IsInSelectionMode() ? Observable.Return(SelectionMode.NoSelection) : ChooseSelectionModeInteraction.Handle(Unit.Default);
            return Observable.Return(SelectionMode.Download);
        }

        public void ExecuteAction()
        {
            // With nothing selected, no action is published.
            if (_selectedItemsCount > 0)
            {
                _executeActionSubject.OnNext(_currentMode);
            }
        }

        public void Cancel()
        {
            CurrentMode = SelectionMode.NoSelection;
        }

        public void Dispose()
        {
            _disposables?.Dispose();
        }

        public SelectionMode CurrentMode
        {
            get => _currentMode;
            private set => this.RaiseAndSetIfChanged(ref _currentMode, value);
        }

        /// <summary>
        /// Raises change notifications so that IsActionEnabled is recomputed.
        /// </summary>
        private int SelectedItemsCount
        {
            get => _selectedItemsCount;
            set => this.RaiseAndSetIfChanged(ref _selectedItemsCount, value);
        }

        public Interaction<Unit, SelectionMode> ChooseSelectionModeInteraction { get; }

        public IObservable<SelectionMode> ActionWasExecuted => _executeActionSubject.AsObservable();

        public bool IsActionEnabled => _isActionEnabled.Value;
    }
}
