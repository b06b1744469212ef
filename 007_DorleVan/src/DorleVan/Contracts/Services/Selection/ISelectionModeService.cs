/*
 * Coordinates selection mode for selectable view models. Click and long-click streams are attached
 * through methods that return IDisposable subscriptions. The mode is chosen through a ReactiveUI
 * Interaction. ExecuteAction and Cancel are plain calls, and ActionWasExecuted emits a
 * SelectionMode.
 */
using System;
using System.Reactive;

using DorleVan.Contracts.ViewModels;
using DorleVan.Models;

using ReactiveUI;

namespace DorleVan.Contracts.Services.Selection
{
    public interface ISelectionModeService : IDisposable
    {
        SelectionMode CurrentMode { get; }

        bool IsActionEnabled { get; }


        Interaction<Unit, SelectionMode> ChooseSelectionModeInteraction { get; }


        IObservable<SelectionMode> ActionWasExecuted { get; }


        void ExecuteAction();

        void Cancel();


        IDisposable SetClickedViewModels(IObservable<ISelectableViewModel> clickedViewModels);

        IDisposable SetLongClickedViewModels(IObservable<ISelectableViewModel> clickedViewModels);
    }
}
