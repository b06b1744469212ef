/*
 * Reactive, activatable and disposable contract for paging through text view models. It exposes
 * font-size and speech commands.
 */
using System;
using System.Collections.Generic;
using System.Reactive;

using ReactiveUI;

namespace DorleVan.Contracts.ViewModels
{
    public interface ITextCarouselViewModel : IReactiveObject, IDisposable, IActivatableViewModel
    {
        bool ShowsProgressIndicator { get; }
        int InitialPosition { get; }

        IList<ITextViewModel> TextViewModels { get; }
        /// <summary>
        /// Set-only, so the view pushes its stream of positions into the view model.
        /// </summary>
        IObservable<int> CurrentPosition { set; }

        /// <summary>
        /// Both font-size commands emit an int result.
        /// </summary>
        ReactiveCommandBase<Unit, int> IncreaseFontSizeCommand { get; }
        ReactiveCommandBase<Unit, int> DecreaseFontSizeCommand { get; }
        ReactiveCommandBase<Unit, Unit> SpeakCommand { get; }
        ReactiveCommandBase<Unit, Unit> CancelSpeakCommand { get; }
    }
}
