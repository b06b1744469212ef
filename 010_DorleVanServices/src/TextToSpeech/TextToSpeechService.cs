/*
 * Speaks text through Xamarin.Essentials text-to-speech behind a ReactiveCommand, so callers can
 * watch speaking state, completions and errors, and can cancel. Each execution runs the platform
 * speech as an observable that the next Cancel signal cuts short. Command results feed
 * SpeechCompletedSignals, its thrown exceptions feed ThrownExceptions, and its IsExecuting is
 * exposed as IsSpeaking. On Android the text is split into chunks that are spoken one after
 * another.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using DorleVan.Contracts.Services.TextToSpeech;
using ReactiveUI;
using Xamarin.Essentials;

namespace DorleVan.Services.TextToSpeech;

public sealed class TextToSpeechService : ITextToSpeechService, IDisposable
{
    private readonly CompositeDisposable _disposables;
    private readonly ReactiveCommand<(string text, string locale), Unit> _speakCommand;
    private readonly ISubject<Unit> _cancelSubject;
    private readonly ISubject<Unit> _speechCompletedSubject;
    private readonly ISubject<Exception> _thrownExceptionsSubject;

    public TextToSpeechService()
    {
        _disposables = new CompositeDisposable();
        // The command lambda reads _cancelSubject only when it executes, so creating the command
        // before that field is assigned is fine.
        _speakCommand = CreateSpeakCommand();
        _cancelSubject = new Subject<Unit>();
        _speechCompletedSubject = new Subject<Unit>();
        _thrownExceptionsSubject = new Subject<Exception>();
        _disposables.Add(_speakCommand.ThrownExceptions.Subscribe(_thrownExceptionsSubject));
        _disposables.Add(_speakCommand.Subscribe(MaybeFinishedSpeaking));
    }

    /// <summary>
    /// When Cancel fires, TakeUntil completes the execution without a value and disposes the
    /// FromAsync subscription, which cancels the token passed to speech. No completion signal is
    /// raised then, because MaybeFinishedSpeaking only sees emitted results.
    /// </summary>
    private ReactiveCommand<(string text, string locale), Unit> CreateSpeakCommand()
        => ReactiveCommand.CreateFromObservable(
            ((string text, string locale) x) => Observable
                .FromAsync(ct => SpeakOnPlatformAsync(x.text, x.locale, ct))
                .TakeUntil(_cancelSubject)
        );

    private static Task SpeakOnPlatformAsync(string text, string locale, CancellationToken cancelToken) 
        => DeviceInfo.Platform == DevicePlatform.Android
            ? SpeakOnAndroidAsync(text, locale, cancelToken)
            : SpeakAsync(text, locale, cancelToken);

    private static async Task SpeakOnAndroidAsync(string text, string locale, CancellationToken cancelToken) 
    {
        // For Android: Texts over 4000 characters are cut off. So split the text into chunks

        var chunks = text.Split(3999);

        // Chunks are awaited in order with the same token, so cancelling also stops the chunks not
        // yet spoken.
        foreach (var chunk in chunks)
        {
            await SpeakAsync(chunk.ToLower(), locale, cancelToken);
        }
    }
    
    private static async Task SpeakAsync(string text, string locale, CancellationToken cancelToken) 
        => await Xamarin.Essentials.TextToSpeech.SpeakAsync(
            text: text, 
            options: new SpeechOptions
            {
                Locale = await GetLocale(locale)
            },
            cancelToken
        );

    /// <summary>
    /// Locales are fetched on every call, which means once per Android chunk. For example, "en"
    /// yields the first listed locale whose Language starts with "en", and null when none does.
    /// </summary>
    private static async Task<Locale> GetLocale(string locale) 
        => (await Xamarin.Essentials.TextToSpeech.GetLocalesAsync())
            .FirstOrDefault(x => x.Language.StartsWith(locale));

    /**
     * Cancels active text to speech synthesis on all platforms.
     */
    public void Cancel() 
        => _cancelSubject.OnNext(Unit.Default);

    /// <summary>
    /// The command is disposed first, then the subscriptions that forward its results and
    /// exceptions to the subjects.
    /// </summary>
    public void Dispose()
    {
        _speakCommand.Dispose();
        _disposables.Dispose();
    }

    void MaybeFinishedSpeaking(Unit unit) 
        => _speechCompletedSubject.OnNext(Unit.Default);

    public IObservable<bool> IsSpeaking => _speakCommand.IsExecuting;

    // Signals successfully finished text to speech 
    public IObservable<Unit> SpeechCompletedSignals => _speechCompletedSubject.AsObservable();

    public IObservable<Exception> ThrownExceptions => _thrownExceptionsSubject.AsObservable();

}
