/*
 * Contract for one web text page: source and language, text zoom, back and forward state with
 * their commands, and a load command. Paired Begin and End getters supply timed analytics events
 * for viewing and for text-to-speech playback.
 */
using System;
using System.Reactive;
using System.Threading.Tasks;
using DorleVan.Models.Analytics;
using ReactiveUI;

namespace DorleVan.Contracts.ViewModels
{
    public interface IWebTextViewModel : IReactiveObject, IDisposable, IActivatableViewModel
    {
        AnalyticsEvent GetBeginTimedOpenViewAnalyticsEvent();
        AnalyticsEvent GetEndTimedOpenViewAnalyticsEvent();
        AnalyticsEvent GetBeginTimedTextToSpeechPlayAnalyticsEvent();
        AnalyticsEvent GetEndTimedTextToSpeechPlayAnalyticsEvent();
        AnalyticsEvent GetTTSFinishedAnalyticsEvent();

        /// <summary>
        /// Settable delegate: whoever assigns it supplies the text-to-speech text asynchronously.
        /// </summary>
        Func<Task<string>> GetTTSTextAsyncFunc { get; set; }

        string Language { get; }
        string Source { get; }

        int TextZoom { get; }

        ReactiveCommand<Unit, Unit> LoadCommand { get; }

        /// <summary>
        /// Both are settable from outside, unlike the other state in this contract.
        /// </summary>
        bool CanGoBack { get; set; }
        bool CanGoForward { get; set; }
        ReactiveCommand<Unit, Unit> GoBackCommand { get; }
        ReactiveCommand<Unit, Unit> GoForwardCommand { get; }
    }
}
