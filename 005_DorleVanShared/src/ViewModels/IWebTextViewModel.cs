/*
 * Web text page contract. It supplies paired begin and end timed analytics events for opening the
 * view and for text-to-speech playback, plus a separate event for finished speech.
 * GetTTSTextAsyncFunc is a settable async provider for the text to speak. Language, Source and
 * TextZoom describe the content, and Load and Share are commands.
 */
using DorleVan.Shared.Models.Analytics;
using ReactiveUI;
using System;
using System.Reactive;
using System.Threading.Tasks;

namespace DorleVan.Shared.ViewModels
{
    public interface IWebTextViewModel : IReactiveObject, IDisposable, IActivatableViewModel
    {
        AnalyticsEvent GetBeginTimedOpenViewAnalyticsEvent();
        AnalyticsEvent GetEndTimedOpenViewAnalyticsEvent();

        AnalyticsEvent GetBeginTimedTextToSpeechPlayAnalyticsEvent();
        AnalyticsEvent GetEndTimedTextToSpeechPlayAnalyticsEvent();
        AnalyticsEvent GetTTSFinishedAnalyticsEvent();

        Func<Task<string>> GetTTSTextAsyncFunc { get; set; }

        string Language { get; }
        string Source { get; }
        int TextZoom { get; }

        ReactiveCommand<Unit, Unit> LoadCommand { get; }
        ReactiveCommand<Unit, Unit> ShareCommand { get; }
    }
}
