/*
 * Posts this device's push token to the server once app settings have loaded, and exposes tapped
 * notifications as a stream. Tokens come from two sources: a one-time fetch of the current token
 * and the messaging client's TokenChanged events. Empty and repeated tokens are dropped, and each
 * token is wrapped with the platform and the Firebase project id. Posting waits for the first
 * AppSettings result from the data service. The subscription is held in a composite disposable,
 * which Dispose releases together with the messaging client.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using DorleVan.Contracts.Services.TORDENIA;
using DorleVan.Contracts.Services.PushNotification;
using DorleVan.Models;
using DorleVan.Models.TORDENIA;
using Plugin.Firebase.CloudMessaging;
using Plugin.Firebase.CloudMessaging.EventArgs;
using ReactiveUI;

namespace DorleVan.Services.PushNotification
{
    public sealed partial class PushNotificationService : IPushNotificationService
    {
        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        private readonly string _firebaseProjectId;
        private readonly string _platform;
        private readonly IPMXDataService _tordeniaDataService;
        private readonly IPMXEndpointsService _tordeniaEndpointsService;
        private readonly IFirebaseCloudMessaging _firebaseCloudMessaging;
        private readonly ISubject<FCMNotification> _notificationTappedSubject;

        public PushNotificationService(
            string firebaseProjectId,
            string platform,
            IPMXDataService tordeniaDataService,
            IPMXEndpointsService tordeniaEndpointsService,
            IFirebaseCloudMessaging firebaseCloudMessaging)
        {
            _firebaseProjectId = firebaseProjectId;
            _platform = platform;
            _tordeniaDataService = tordeniaDataService;
            _tordeniaEndpointsService = tordeniaEndpointsService;
            _firebaseCloudMessaging = firebaseCloudMessaging;
            // The subject starts with null so that it has a value from the outset.
            // NotificationTapped filters that null out, so subscribers only receive real
            // notifications.
            _notificationTappedSubject = new BehaviorSubject<FCMNotification>(null);
            InitNotificationTappedSignals();
            InitPostingPushTokenToServer();
        }

        private void InitPostingPushTokenToServer()
        {
            // CombineLatest emits nothing until settings have arrived and a token exists. After
            // that, each new token is combined with the settings value and posted. The inner catch
            // applies to a single post, so one failed post does not affect how later tokens are
            // handled.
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
            // FirstAsync takes the first AppSettings result and then completes, so this signal
            // fires at most once.
            return _tordeniaDataService.DataResults
                .Where(x => x.DataType == TORDENIADataType.AppSettings)
                .FirstAsync()
                .ToSignal();
        }
        
        private IObservable<PushToken> GetPushToken()
        {
            // The async fetch has its own catch so that a failed fetch does not stop token-changed
            // events. If the fetch and an event deliver the same token back to back,
            // DistinctUntilChanged lets only one through, so it is posted once.
            return Observable
                .Merge(
                    Observable.FromEventPattern<FCMTokenChangedEventArgs>(_firebaseCloudMessaging, "TokenChanged")
                        .Select(x => x.EventArgs.Token),
                    Observable.FromAsync(_ => _firebaseCloudMessaging.GetTokenAsync())
                        .CatchAndLogException()
                )
                .WhereNotNull()
                .DistinctUntilChanged()
                .Select(x => new PushToken(x, _platform, _firebaseProjectId));
        }

        public Task CheckIfValidAsync()
        {
            return _firebaseCloudMessaging.CheckIfValidAsync();
        }
        
        public void Dispose()
        {
            _disposables?.Dispose();
            _firebaseCloudMessaging?.Dispose();
        }

        public IObservable<FCMNotification> NotificationTapped => _notificationTappedSubject.WhereNotNull();
    }
}
