/*
 * Speaks text in a given locale and can be cancelled; speaking state, completion and thrown
 * exceptions are reported as observables.
 */
using System;
using System.Reactive;

namespace DorleVan.Shared.Services.TextToSpeech
{
    public interface ITextToSpeechService : IDisposable
    {
        IObservable<bool> IsSpeaking { get; }

        IObservable<Unit> SpeechCompletedSignals { get; }

        IObservable<Exception> ThrownExceptions { get; }

        void Speak(string text, string locale);

        void Cancel();
    }
}
