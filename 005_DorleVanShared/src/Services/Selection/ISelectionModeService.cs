/*
 * Selection mode contract. It holds the current mode and asks for a mode through a ReactiveUI
 * interaction from Unit to SelectionMode. It reports executed actions as a stream of modes. Click
 * and long-click streams of selectable view models are attached through methods that return
 * disposables.
 */
using SelectionMode = DorleVan.Shared.Models.SelectionMode;
using System;
using System.Reactive;
using ReactiveUI;
using DorleVan.Shared.Models;
using DorleVan.Shared.ViewModels;

namespace DorleVan.Shared.Services.Selection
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
