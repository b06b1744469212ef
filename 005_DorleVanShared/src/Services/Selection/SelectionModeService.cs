/*
 * Tracks a selection mode and a count of selected items for selectable view models. Long presses
 * switch a mode on or off, and taps toggle items only while a mode is active. Going back to None
 * resets the count. IsActionEnabled derives from the mode and the count, and ExecuteAction
 * publishes the current mode to ActionWasExecuted subscribers. Subscriptions made in the
 * constructor live until Dispose, while callers dispose those returned by the Set methods.
 */
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DorleVan.Shared.Models;
using DorleVan.Shared.ViewModels;
using ReactiveUI;

namespace DorleVan.Shared.Services.Selection;

public class SelectionModeService : ReactiveObject, ISelectionModeService
{
   private readonly CompositeDisposable _disposables;
   private readonly ISubject<Models.SelectionMode> _executeActionSubject;
   private readonly ObservableAsPropertyHelper<bool> _isActionEnabled;
   private Models.SelectionMode _currentMode;

   private int _selectedItemsCount;

   public SelectionModeService()
   {
      _disposables = [];
      ChooseSelectionModeInteraction = new Interaction<Unit, Models.SelectionMode>();
      _executeActionSubject = new Subject<Models.SelectionMode>();

      _currentMode = Models.SelectionMode.None;

      // WhenAnyValue emits the current None on subscribe, so the count is also zeroed at
      // construction.
      this
         .WhenAnyValue(x => x.CurrentMode)
         .DistinctUntilChanged()
         .Where(x => x == Models.SelectionMode.None)
         .SubscribeSafe(_ => SelectedItemsCount = 0)
         .DisposeWith(_disposables);

      // For example, Deletion with zero items selected gives false, and None gives true at any
      // count.
      this
         .WhenAnyValue(x => x.CurrentMode,
            x => x.SelectedItemsCount,
            (x, y) => x == Models.SelectionMode.None || y > 0)
         .ToProperty(this,
            x => x.IsActionEnabled,
            out _isActionEnabled)
         .DisposeWith(_disposables);
   }

   public IDisposable SetClickedViewModels(IObservable<ISelectableViewModel> clickedViewModels)
   {
      return clickedViewModels
         .Where(x => IsInSelectionMode() && x.IsSelectable)
         .Do(x => x.IsSelected = !x.IsSelected)
         .Do(x => HandleSelectedItemsCount(x.IsSelected))
         .SubscribeSafe();
   }

   private bool IsInSelectionMode()
   {
      return CurrentMode != Models.SelectionMode.None;
   }

   private void HandleSelectedItemsCount(bool isSelected)
   {
      if (isSelected)
      {
         SelectedItemsCount++;
      }
      else
      {
         // Leaving a mode zeroes the count before items are deselected, so this keeps it at zero
         // rather than negative.
         if (SelectedItemsCount > 0)
         {
            SelectedItemsCount--;
         }
      }
   }

   public IDisposable SetLongClickedViewModels(IObservable<ISelectableViewModel> clickedViewModels)
   {
      // IsInSelectionMode is read before CurrentMode is assigned, so a long press while a mode is
      // active always returns to None.
      return clickedViewModels
         .SelectMany(x => GetSelectedMode(x.HasMultipleActions)
            .Do(mode => CurrentMode = IsInSelectionMode() ? Models.SelectionMode.None : mode)
            .Select(_ => x))
         .SelectMany(WaitUntilIsSelectableHasChanged)
         .Do(x => x.IsSelected = x.IsSelectable & IsInSelectionMode())
         .Do(x => HandleSelectedItemsCount(x.IsSelected))
         .SubscribeSafe();
   }

   /// <summary>
   /// Skip(1) drops the value WhenAnyValue emits on subscribe, so only a real change of
   /// IsSelectable ends the wait.
   /// </summary>
   private IObservable<ISelectableViewModel> WaitUntilIsSelectableHasChanged(ISelectableViewModel viewModel)
   {
      // FallBack to viewModel, so that it's even returning a value
      // when IsSelectable hasn't changed in 250ms
      return viewModel.WhenAnyValue(x => x.IsSelectable)
         .Skip(1)
         .FirstAsync()
         .Select(_ => viewModel)
         .Timeout(TimeSpan.FromMilliseconds(250))
         .Catch(Observable.Return(viewModel));
   }

   /// <summary>
   /// An active mode with multiple actions yields None, and a single-action item always yields
   /// Deletion.
   /// </summary>
   private IObservable<Models.SelectionMode> GetSelectedMode(bool hasMultipleActions)
   {
      if (hasMultipleActions)
      {
         if (!IsInSelectionMode())
         {
            return ChooseSelectionModeInteraction.Handle(Unit.Default);
         }

         return Observable.Return(Models.SelectionMode.None);
      }

      return Observable.Return(Models.SelectionMode.Deletion);
   }

   public void ExecuteAction()
   {
      // Nothing is emitted while no item is selected.
      if (_selectedItemsCount > 0)
      {
         _executeActionSubject.OnNext(_currentMode);
      }
   }

   public void Cancel()
   {
      CurrentMode = Models.SelectionMode.None;
   }

   /// <summary>
   /// Subscriptions returned by SetClickedViewModels and SetLongClickedViewModels are not disposed
   /// here.
   /// </summary>
   public void Dispose()
   {
      _disposables.Dispose();
   }

   public Models.SelectionMode CurrentMode
   {
      get => _currentMode;
      private set => this.RaiseAndSetIfChanged(ref _currentMode, value);
   }

   private int SelectedItemsCount
   {
      get => _selectedItemsCount;
      set => this.RaiseAndSetIfChanged(ref _selectedItemsCount, value);
   }

   public Interaction<Unit, Models.SelectionMode> ChooseSelectionModeInteraction { get; }

   public IObservable<Models.SelectionMode> ActionWasExecuted => _executeActionSubject.AsObservable();

   public bool IsActionEnabled => _isActionEnabled.Value;
}
