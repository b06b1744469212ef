/*
 * Speaks text in a given locale through synchronous Speak and Cancel calls. Speaking state,
 * completion and errors arrive through three observables.
 */
using System;
using System.Reactive;

namespace DorleVan.Contracts.Services.TextToSpeech
{
    public interface ITextToSpeechService : IDisposable
    {
        void Speak(string text, string locale);

        void Cancel();


        IObservable<bool> IsSpeaking { get; }

        IObservable<Unit> SpeechCompletedSignals { get; }

        IObservable<Exception> ThrownExceptions { get; }
    }
}
