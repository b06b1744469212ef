/*
 * Bridges Firebase cloud messaging to the app. It republishes notification taps to subscribers and
 * posts the device push token to the server once profile settings have loaded. The constructor
 * wires both pipelines at once, and their subscriptions are held in one CompositeDisposable that
 * Dispose releases along with the messaging client. Taps go into a subject that replays the latest
 * one, so a late subscriber to NotificationTapped still gets the most recent tap. Token posting
 * waits for the first ProfileSettings result, then posts each distinct token, whether fetched at
 * start or reported by a later refresh.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using DorleVan.Shared.Models;
using DorleVan.Shared.Models.TORDENIA;
using DorleVan.Shared.Services.TORDENIA;
using Genesis.Logging;
using Plugin.Firebase.CloudMessaging;
using Plugin.Firebase.CloudMessaging.EventArgs;
using ReactiveUI;
using Splat;

namespace DorleVan.Shared.Services.PushNotification
{
    public sealed partial class PushNotificationService : IPushNotificationService, IDisposable
    {
        private readonly CompositeDisposable _disposables;
        private readonly string _firebaseProjectId;
        private readonly string _platform;
        private readonly IPMXDataService _tordeniaDataService;
        private readonly IPMXEndpointsService _tordeniaEndpointsService;
        private readonly IFirebaseCloudMessaging _firebaseCloudMessaging;
        private readonly ISubject<FCMNotification> _notificationTappedSubject;

        public PushNotificationService(string firebaseProjectId, string platform, IPMXDataService tordeniaDataService,
            IPMXEndpointsService tordeniaEndpointsService, IFirebaseCloudMessaging firebaseCloudMessaging)
        {
            _disposables = new CompositeDisposable();
            _firebaseProjectId = firebaseProjectId;
            _platform = platform;
            _tordeniaDataService = tordeniaDataService;
            _tordeniaEndpointsService = tordeniaEndpointsService;
            _firebaseCloudMessaging = firebaseCloudMessaging;
            // A BehaviorSubject needs a start value, so it is seeded with null; NotificationTapped
            // filters that null out so subscribers never see it.
            _notificationTappedSubject = new BehaviorSubject<FCMNotification>(null);
            InitNotificationTappedSignals();
            InitPostingPushTokenToServer();
        }

        private void InitNotificationTappedSignals()
        {
            // Every tap on a notification is passed on; the subject keeps the latest one.
            Observable.FromEventPattern<FCMNotificationTappedEventArgs>(_firebaseCloudMessaging, "NotificationTapped")
                .Select(x => x.EventArgs.Notification)
                .SubscribeSafe(x => _notificationTappedSubject.OnNext(x))
                .DisposeWith(_disposables);
        }

        private void InitPostingPushTokenToServer()
        {
            // CombineLatest emits nothing until both the settings signal and a token have arrived.
            // The settings signal completes after one value, so from then on each new token
            // triggers a post. Each post has its own catch inside SelectMany, apart from the outer
            // one on the whole chain.
            AppSettingsFetchedSignal()
                .CombineLatest(GetPushToken(), (_, x) => x)
                .SelectMany(x => Observable.Return(x)
                    .SelectMany(_tordeniaEndpointsService.PostPushToken)
                    .CatchAndLogException())
                .CatchAndLogException()
                .SubscribeSafe()
                .DisposeWith(_disposables);
        }

        private IObservable<Unit> AppSettingsFetchedSignal()
        {
            // FirstAsync completes after the first ProfileSettings result, so later data results
            // are ignored and the signal fires once.
            return _tordeniaDataService.DataResults
                .Where(x => x.DataType == TORDENIADataType.ProfileSettings)
                .FirstAsync()
                .ToSignal();
        }
        
        private IObservable<PushToken> GetPushToken()
        {
            // Tokens come from two sources: the TokenChanged event and one GetTokenAsync call at
            // subscription. Nulls are dropped, and DistinctUntilChanged stops a repeat post: if
            // the fetch returns token A and the event then also reports A, only one PushToken is
            // built.
            return Observable.FromEventPattern<FCMTokenChangedEventArgs>(_firebaseCloudMessaging, "TokenChanged")
                .Select(x => x.EventArgs.Token)
                .Merge(Observable.FromAsync(_ => _firebaseCloudMessaging.GetTokenAsync())
                    .CatchAndLogException())
                .WhereNotNull()
                .DistinctUntilChanged()
                .Select(x => new PushToken(x, _platform, _firebaseProjectId));
        }

        public Task CheckIfValidAsync()
        {
            return _firebaseCloudMessaging.CheckIfValidAsync();
        }

        public IObservable<FCMNotification> NotificationTapped => _notificationTappedSubject.WhereNotNull();

        public void Dispose()
        {
            // Subscriptions are disposed before the client, so the event handlers are detached
            // before the object raising them is disposed.
            _disposables?.Dispose();
            _firebaseCloudMessaging?.Dispose();
        }
    }
}
