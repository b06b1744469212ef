/*
 * Keeps a locally stored user in step with the remote account endpoints and exposes the current
 * user as observable streams. Each account call (create, update, register, log in, log out,
 * delete, change email or password) sends a request through the endpoints service, moves to the
 * Realm scheduler and stores the returned user through PersistUser. The private CurrentUser
 * property watches stored users together with the current product, and every public getter derives
 * from it. Log out and delete also cancel downloads, delete edition folders and clear the ETag
 * cache before sign-in/out subscribers are signalled.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.Download;
using DorleVan.Contracts.Services.File;
using DorleVan.Contracts.Services.TORDENIA;
using DorleVan.Models;
using DorleVan.Models.Device;
using DorleVan.Models.Products;
using DorleVan.Models.Users;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Realms;

namespace DorleVan.Repositories
{
    public sealed class UsersRepository : ReactiveObject, IUsersRepository, IDisposable
    {
        private readonly CompositeDisposable _disposables;
        private readonly DeviceInfo _deviceInfo;
        private readonly RealmProvider _realmProvider;
        private readonly IDownloadService _downloadService;
        private readonly IFileService _fileService;
        private readonly IPMXEndpointsService _tordeniaEndpointsService;
        private readonly ICoversRepository _coversRepository;
        private readonly IProductsRepository _productsRepository;
        private readonly IScheduler _ioScheduler;
        private readonly IScheduler _realmScheduler;
        /// <summary>
        /// Emits after a register, log in, log out or delete has finished its own work; subscribers
        /// get it only through GetSignInOutSignals.
        /// </summary>
        private readonly ISubject<Unit> _signInOutSignalsSubject;

        public UsersRepository(DeviceInfo deviceInfo,
                               RealmProvider realmProvider,
                               IDownloadService downloadService,
                               IFileService fileService,
                               IPMXEndpointsService tordeniaEndpointsService,
                               ICoversRepository coversRepository,
                               IProductsRepository productsRepository,
                               IScheduler ioScheduler,
                               IScheduler realmScheduler)
        {
            _disposables = new CompositeDisposable();
            _deviceInfo = deviceInfo;
            _realmProvider = realmProvider;
            _downloadService = downloadService;
            _fileService = fileService;
            _tordeniaEndpointsService = tordeniaEndpointsService;
            _coversRepository = coversRepository;
            _productsRepository = productsRepository;
            _ioScheduler = ioScheduler;
            _realmScheduler = realmScheduler;

            _signInOutSignalsSubject = new Subject<Unit>();

            // The constructor only stores its dependencies, so CurrentUser starts tracking stored
            // users once construction finishes.
            InitCurrentUserProperty();
        }

        private void InitCurrentUserProperty()
        {
            // Defer gets the Realm instance at subscription time, and SubscribeOn puts that
            // subscription on the Realm scheduler. The product stream is moved to the same
            // scheduler so the user lookup in the combiner runs on that thread too.
            // StartWith(null) lets the first user list emit before any product exists. With a null
            // product the first stored user is taken; otherwise the user whose ProfileId matches
            // the product's. If nothing matches, WhereNotNull holds back the value, so CurrentUser
            // keeps its last user.
            Observable.Defer(() =>
                          {
                              return _realmProvider().All<User>()
                                                     .AsObservable()
                                                     .CombineLatest(_productsRepository.GetCurrentProduct()
                                                                                       .StartWith((Product) null)
                                                                                       .ObserveOn(_realmScheduler),
                                                                    (users, product) =>
                                                                    {
                                                                        return users.FirstOrDefault(x => product == null || x.ProfileId == product.ProfileId);
                                                                    })
                                                     .WhereNotNull()
                                                     .Select(x => x.CreateCopy());
                          })
                      .SubscribeOn(_realmScheduler)
                      .ToPropertyEx(this, x => x.CurrentUser)
                      .DisposeWith(_disposables);
        }

        /// <summary>
        /// Picks creation when no stored user has this profile id. For example, with only profile 7
        /// stored, profileId 9 creates an anonymous user, while 7 updates the current one.
        /// </summary>
        public IObservable<Unit> CreateAnonymousOrUpdateCurrentUser(long profileId, string profileUrl = null)
        {
            if (!HasUsers(profileId))
            {
                return CreateAnonymousUser(profileUrl);
            }

            return UpdateCurrentUser(profileUrl);
        }

        public bool HasUsers(long profileId)
        {
            // Runs on the calling thread with a Realm instance taken there, unlike the observable
            // methods, which work on the Realm scheduler.
            return _realmProvider().All<User>().Any(x => x.ProfileId == profileId);
        }

        public IObservable<Unit> UpdateCurrentUser(string profileUrl = null)
        {
            return _tordeniaEndpointsService.UpdateCurrentUser(profileUrl)
                                       .ObserveOn(_realmScheduler)
                                       .Select(PersistUser);
        }

        /// <summary>
        /// Clears every stored purchased subscription and upserts the user in one transaction, so a
        /// write never keeps subscriptions from a user it replaced. The Refresh after the commit
        /// brings this Realm instance to the newest version, which the CurrentUser query watches.
        /// </summary>
        private Unit PersistUser(User user)
        {
            var realm = _realmProvider();
            using (var transaction = realm.BeginWrite())
            {
                // Runs before the add, inside the same transaction, so the removal and the new
                // user are committed together.
                realm.RemoveAll<Models.Subscriptions.PurchasedSubscription>();
                realm.Add(user, update: true);
                transaction.Commit();

                realm.Refresh();

                return Unit.Default;
            }
        }

        private IObservable<Unit> CreateAnonymousUser(string profileUrl = null)
        {
            return _tordeniaEndpointsService.CreateAnonymousUser(new DeviceInfoContainer(_deviceInfo), profileUrl)
                                       .ObserveOn(_realmScheduler)
                                       .Select(PersistUser);
        }

        public IObservable<Unit> RecoverWithAnonymousUser()
        {
            // Removes all users on the Realm scheduler, then switches to the IO scheduler before
            // the anonymous-user request. The CreateAnonymousUser stream is built when this method
            // is called but is subscribed only after the removal.
            return Observables.Unit.ObserveOn(_realmScheduler)
                              .Do(_ =>
                              {
                                  RemoveAllUsers();
                              })
                              .ObserveOn(_ioScheduler)
                              .SelectMany(CreateAnonymousUser());
        }

        private void RemoveAllUsers()
        {
            var realm = _realmProvider();
            using (var transaction = realm.BeginWrite())
            {
                realm.RemoveAll<User>();
                transaction.Commit();

                realm.Refresh();
            }
        }

        public IObservable<Unit> RegisterUser(User user)
        {
            // The sign-in/out signal fires only after the returned user is stored, so subscribers
            // already see the new state.
            return _tordeniaEndpointsService.RegisterUser(new UserContainer(user))
                                       .ObserveOn(_realmScheduler)
                                       .Select(PersistUser)
                                       .Do(_ => _signInOutSignalsSubject.OnNext(Unit.Default));
        }

        public IObservable<Unit> LoginUser(User user)
        {
            return _tordeniaEndpointsService.LoginUser(new UserContainer(user))
                                       .ObserveOn(_realmScheduler)
                                       .Select(PersistUser)
                                       .Do(_ => _signInOutSignalsSubject.OnNext(Unit.Default));
        }

        public IObservable<Unit> LogoutUser()
        {
            // A log out stores the user the server returns, then wipes local edition data. Only
            // after that does the signal fire.
            return _tordeniaEndpointsService.LogoutUser(new DeviceInfoContainer(_deviceInfo))
                                       .ObserveOn(_realmScheduler)
                                       .Select(PersistUser)
                                       .SelectMany(_ => WipeUserData())
                                       .Do(_ => _signInOutSignalsSubject.OnNext(Unit.Default));
        }

        private IObservable<Unit> WipeUserData()
        {
            // The work starts on the IO scheduler. Downloads are cancelled before any edition
            // folder is deleted, so no running download writes into a folder during its deletion.
            // Finally clears the ETag cache whether the wipe completes, fails or is unsubscribed.
            return Observables.Unit
                             .ObserveOn(_ioScheduler)
                             .SelectMany(_ => _downloadService.CancelDownloads())
                             .SelectMany(_ => DeleteEditionFiles())
                             .Finally(() =>
                             {
                                 _tordeniaEndpointsService.ClearETagCache();
                             });
        }

        private IObservable<Unit> DeleteEditionFiles()
        {
            // FirstAsync takes a single snapshot of the downloaded covers, and each cover's
            // edition folder is then deleted. Merge runs those deletions concurrently.
            return _coversRepository.GetDownloadedCovers()
                                    .FirstAsync()
                                    .SelectMany(x => x.Select(y => _fileService.DeleteFolderAsync(FilePaths.GetPathToEdition(y.Id)).ToObservable()).Merge())
                                    .ToSingleSignal();
        }

        public IObservable<Unit> DeleteUser()
        {
            return _tordeniaEndpointsService.DeleteUser()
                                       .ObserveOn(_realmScheduler)
                                       .Select(PersistUser)
                                       .SelectMany(_ => WipeUserData())
                                       .Do(_ => _signInOutSignalsSubject.OnNext(Unit.Default));
        }

        public IObservable<Unit> PersistAuthToken(string authToken)
        {
            // A null or empty token stores nothing and returns Observables.Unit straight away.
            if (!string.IsNullOrEmpty(authToken))
            {
                return Observable.Return(authToken)
                                 .WhereNotEmpty()
                                 .ObserveOn(_realmScheduler)
                                 .Do(x =>
                                 {
                                     // The user built here has the token as its only non-default
                                     // value. PersistUser also clears the stored purchased
                                     // subscriptions.
                                     var persistUser = new User(null, null, null, x, false, 0);
                                     PersistUser(persistUser);
                                 })
                                 .ToSignal();
            }

            return Observables.Unit;
        }

        public IObservable<Unit> ChangeUserEmail(string newEmail, string password)
        {
            return _tordeniaEndpointsService.ChangeUserEmail(AccountChange.ForEmail(newEmail, password))
                                       .ObserveOn(_realmScheduler)
                                       .Select(PersistUser);
        }

        public IObservable<Unit> ChangeUserPassword(string newPassword, string confirmedPassword, string currentPassword)
        {
            return _tordeniaEndpointsService.ChangeUserPassword(AccountChange.ForPassword(newPassword, confirmedPassword, currentPassword))
                                       .ObserveOn(_realmScheduler)
                                       .Select(PersistUser);
        }

        public IObservable<string> GetCurrentAuthToken()
        {
            // DistinctUntilChanged drops user updates that keep the same token.
            return GetCurrentUser()
                  .Select(x => x.AuthToken)
                  .DistinctUntilChanged();
        }

        private IObservable<User> GetCurrentUser()
        {
            // Gives the CurrentUser value, skipping nulls, and also every later change to it.
            // Every public current-user getter below builds on this.
            return this.WhenAnyValue(x => x.CurrentUser)
                       .WhereNotNull();
        }

        public User GetUser(long profileId)
        {
            // Looks the user up by primary key on the calling thread and returns the Realm object
            // as it is, with no copy made.
            return _realmProvider().Find<User>(profileId);
        }

        public IObservable<string> GetCurrentPublicUserId()
        {
            return GetCurrentUser()
                  .Select(x => x.PublicId)
                  .StartWith("undefined");
        }

        public IObservable<string> GetCurrentEmail()
        {
            return GetCurrentUser()
                  .Select(x => x.Email)
                  .StartWith(string.Empty);
        }

        public IObservable<bool> IsCurrentUserAnonymous()
        {
            return GetCurrentUser()
                  .Select(x => x.IsAnonymous)
                  .DistinctUntilChanged();
        }

        public IObservable<Unit> GetSignInOutSignals()
        {
            // AsObservable hides the subject, so callers can subscribe but cannot push signals.
            return _signInOutSignalsSubject.AsObservable();
        }

        public void Dispose()
        {
            // Ends the subscription that feeds CurrentUser.
            _disposables.Dispose();
        }

        /// <summary>
        /// The ReactiveUI Fody attribute gives this property its backing from ToPropertyEx in
        /// InitCurrentUserProperty. It is private and is read through WhenAnyValue.
        /// </summary>
        [ObservableAsProperty]
        private User CurrentUser { get; }
    }
}
