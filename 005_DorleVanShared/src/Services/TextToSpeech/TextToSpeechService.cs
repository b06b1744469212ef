/*
 * Speaks text through MAUI text-to-speech behind a ReactiveCommand, so IsSpeaking follows the
 * command's executing state. Speak runs the command and sends the outcome into subjects that
 * callers observe. Cancel pushes into a third subject that ends the running execution early. On
 * Android the text is spoken in sequential pieces, and on other platforms in one call.
 */
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Media;
using ReactiveUI;
using Locale = Microsoft.Maui.Media.Locale;
using DorleVan.Utility;

namespace DorleVan.Shared.Services.TextToSpeech;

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
        _speakCommand = CreateSpeakCommand();
        _cancelSubject = new Subject<Unit>();
        _speechCompletedSubject = new Subject<Unit>();
        _thrownExceptionsSubject = new Subject<Exception>();
    }

    /// <summary>
    /// The lambda reads _cancelSubject only when it executes, so building the command before that
    /// field is assigned causes no problem. On Cancel, TakeUntil ends the execution without a
    /// value, which disposes the FromAsync subscription and signals its token.
    /// </summary>
    private ReactiveCommand<(string text, string locale), Unit> CreateSpeakCommand() =>
        ReactiveCommand.CreateFromObservable((((string text, string locale) x) =>
            Observable
                .FromAsync(y => SpeakOnPlatformAsync(x.text, x.locale, y))
                .TakeUntil(_cancelSubject)));

    private static Task SpeakOnPlatformAsync(
        string text, string locale, CancellationToken cancelToken)
    {
        return DeviceInfo.Platform == DevicePlatform.Android
            ? SpeakOnAndroidAsync(text, locale, cancelToken)
            : SpeakAsync(text, locale, cancelToken);
    }

    private static async Task SpeakOnAndroidAsync(
        string text, string locale, CancellationToken cancelToken)
    {
        // Split(3999) from the utility extensions produces the pieces. Each piece is awaited
        // before the next, so a cancelled token also stops the pieces not yet spoken.
        var texts = text.Split(3999);
        foreach (var t in texts)
        {
            await SpeakAsync(t.ToLower(), locale, cancelToken);
        }
    }

    private static async Task SpeakAsync(string text, string locale, CancellationToken cancelToken)
    {
        await Microsoft.Maui.Media.TextToSpeech.SpeakAsync(text, new SpeechOptions
        {
            Locale = await GetLocale(locale)
        }, cancelToken);
    }

    /// <summary>
    /// Locales are fetched on every call, which means once per Android piece. The first locale
    /// whose Language begins with the given string wins, and null is passed on when none matches.
    /// </summary>
    private static async Task<Locale?> GetLocale(string locale) => (await Microsoft.Maui.Media.TextToSpeech.GetLocalesAsync())
        .FirstOrDefault(x => x.Language.StartsWith(locale));

    /// <summary>
    /// Starts speaking and returns at once. A finished text goes to SpeechCompletedSignals, a
    /// failure to ThrownExceptions; a cancelled one to neither.
    /// </summary>
    public void Speak(string text, string locale) =>
        _speakCommand.Execute((text, locale))
            .Subscribe(OnSpeechCompleted, _thrownExceptionsSubject.OnNext)
            .DisposeWith(_disposables);

    public void Cancel() => _cancelSubject.OnNext(Unit.Default);

    public void Dispose()
    {
        _speakCommand.Dispose();
        _disposables.Dispose();
    }

    public IObservable<bool> IsSpeaking => _speakCommand.IsExecuting;

    public IObservable<Unit> SpeechCompletedSignals => _speechCompletedSubject.AsObservable();

    public IObservable<Exception> ThrownExceptions => _thrownExceptionsSubject.AsObservable();

    private void OnSpeechCompleted(Unit _) => _speechCompletedSubject.OnNext(Unit.Default);
}
