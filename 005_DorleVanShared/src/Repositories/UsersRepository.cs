/*
 * Keeps the signed-in user in the Realm database in step with the remote endpoints service and
 * exposes the user's fields as observables. Each account operation calls the service, then
 * PersistUser writes the returned user on the realm scheduler. CurrentUser is derived from the
 * stored users and the current product, and every Get* and Is* stream reads from it. Register,
 * login, logout and delete push a signal onto a shared subject. Logout and delete also cancel
 * downloads, delete downloaded edition folders and clear the ETag cache.
 */
using DeviceInfo = DorleVan.Shared.Models.Device.DeviceInfo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using DorleVan.Shared.Models;
using DorleVan.Shared.Models.Device;
using DorleVan.Shared.Models.Products;
using DorleVan.Shared.Models.Subscriptions;
using DorleVan.Shared.Models.Users;
using DorleVan.Shared.Services.Download;
using DorleVan.Shared.Services.File;
using DorleVan.Shared.Services.TORDENIA;
using DorleVan.Utility;
using Realms;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace DorleVan.Shared.Repositories;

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

	private readonly ISubject<Unit> _signInOutSignalsSubject;

	/// <summary>
	/// Filled by InitCurrentUserProperty through ToPropertyEx and stays null until a stored user is
	/// picked, because null picks are filtered out before they reach it.
	/// </summary>
	[ObservableAsProperty]
	private User? CurrentUser { get; }

	public UsersRepository(DeviceInfo deviceInfo, RealmProvider realmProvider, IDownloadService downloadService, IFileService fileService, IPMXEndpointsService tordeniaEndpointsService, ICoversRepository coversRepository, IProductsRepository productsRepository, IScheduler ioScheduler, IScheduler realmScheduler)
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
		InitCurrentUserProperty();
	}

	private void InitCurrentUserProperty()
	{
		// Defer with SubscribeOn runs the Realm query on the realm scheduler when the subscription
		// starts. StartWith(null) lets a user be picked before any product arrives, and with no
		// product the first stored user wins. Once a product with ProfileId 5 arrives, the user
		// with ProfileId 5 is picked. If no stored user matches, nothing is emitted and
		// CurrentUser keeps its earlier value.
		Observable.Defer(() => from users in _realmProvider().All<User>().AsObservable()
				.CombineLatest(_productsRepository.GetCurrentProduct().StartWith(null as Product)
					.ObserveOn(_realmScheduler), delegate(IList<User> users, Product? product)
				{
					return users.FirstOrDefault((User x) => product == null || x.ProfileId == product.ProfileId);
				})
				.WhereNotNull()
			select users.CreateCopy()).SubscribeOn(_realmScheduler).ToPropertyEx(this, (UsersRepository x) => x.CurrentUser)
			.DisposeWith(_disposables);
	}

	/// <summary>
	/// Creates an anonymous user when no stored user has this profile id; otherwise refreshes the
	/// current user from the service.
	/// </summary>
	public IObservable<Unit> CreateAnonymousOrUpdateCurrentUser(long profileId, string? profileUrl = null)
	{
		if (!HasUsers(profileId))
		{
			return CreateAnonymousUser(profileUrl);
		}
		return UpdateCurrentUser(profileUrl);
	}

	public bool HasUsers(long profileId)
	{
		return _realmProvider().All<User>().Any((User x) => x.ProfileId == profileId);
	}

	public IObservable<Unit> UpdateCurrentUser(string? profileUrl = null)
	{
		return _tordeniaEndpointsService.UpdateCurrentUser(profileUrl).ObserveOn(_realmScheduler)
			.Select(PersistUser);
	}

	/// <summary>
	/// Must run on the realm scheduler, so every caller does ObserveOn first. Add with update set
	/// to true replaces an existing user that has the same primary key. The same transaction also
	/// removes every PurchasedSubscription, so each save of a user discards the stored
	/// subscriptions.
	/// </summary>
	private Unit PersistUser(User user)
	{
		Realm realm = _realmProvider();
		using (Transaction transaction = realm.BeginWrite())
		{
			realm.RemoveAll<PurchasedSubscription>();
			realm.Add<User>(user, true);
			transaction.Commit();
			realm.Refresh();
			return Unit.Default;
		}
	}

	private IObservable<Unit> CreateAnonymousUser(string? profileUrl = null)
	{
		return _tordeniaEndpointsService.CreateAnonymousUser(new DeviceInfoContainer(_deviceInfo), profileUrl).ObserveOn(_realmScheduler)
			.Select(PersistUser);
	}

	/// <summary>
	/// Deletes every stored user on the realm scheduler, then requests and stores a new anonymous
	/// user on the io scheduler.
	/// </summary>
	public IObservable<Unit> RecoverWithAnonymousUser()
	{
		return Observables.Unit.ObserveOn(_realmScheduler).Do(delegate
			{
				RemoveAllUsers();
			})
			.ObserveOn(_ioScheduler)
			.SelectMany(CreateAnonymousUser());
	}

	private void RemoveAllUsers()
	{
		Realm realm = _realmProvider();
		using Transaction transaction = realm.BeginWrite();
		realm.RemoveAll<User>();
		transaction.Commit();
		realm.Refresh();
	}

	public IObservable<Unit> RegisterUser(User user)
	{
		return (from _ in _tordeniaEndpointsService.RegisterUser(new UserContainer(user)).ObserveOn(_realmScheduler)
				.Select(PersistUser)
			select _).Do(delegate
		{
			_signInOutSignalsSubject.OnNext(Unit.Default);
		});
	}

	public IObservable<Unit> LoginUser(User user)
	{
		return (from _ in _tordeniaEndpointsService.LoginUser(new UserContainer(user)).ObserveOn(_realmScheduler)
				.Select(PersistUser)
			select _).Do(delegate
		{
			_signInOutSignalsSubject.OnNext(Unit.Default);
		});
	}

	public IObservable<Unit> LogoutUser()
	{
		// The user the service returns on logout is stored first, then local data is wiped. The
		// sign-in/out signal fires only after the wipe emits.
		return (from _ in _tordeniaEndpointsService.LogoutUser(new DeviceInfoContainer(_deviceInfo)).ObserveOn(_realmScheduler)
				.Select(PersistUser)
			from _1 in WipeUserData()
			select _1).Do(delegate
		{
			_signInOutSignalsSubject.OnNext(Unit.Default);
		});
	}

	private IObservable<Unit> WipeUserData()
	{
		// Downloads are cancelled before the edition folders are deleted. The ETag cache is
		// cleared in Finally, so it also happens on error or when the subscriber unsubscribes.
		return Observables.Unit.ObserveOn(_ioScheduler).SelectMany((Unit _) => _downloadService.CancelDownloads())
			.SelectMany((Unit _) => DeleteEditionFiles())
			.Finally(delegate
			{
				_tordeniaEndpointsService.ClearETagCache();
			});
	}

	private IObservable<Unit> DeleteEditionFiles()
	{
		// Only the first list of downloaded covers is used. The edition folders are deleted
		// concurrently through Merge, and ToSingleSignal turns the result into one completion
		// signal.
		return _coversRepository.GetDownloadedCovers().FirstAsync()
			.SelectMany(x => x.Select(y => _fileService.DeleteFolderAsync(FilePaths.GetPathToEdition(y.Id), 10).ToObservable()).Merge())
			.ToSingleSignal();
	}

	public IObservable<Unit> DeleteUser()
	{
		return (from _ in _tordeniaEndpointsService.DeleteUser().ObserveOn(_realmScheduler)
				.Select(PersistUser)
			from _1 in WipeUserData()
			select _1).Do(delegate
		{
			_signInOutSignalsSubject.OnNext(Unit.Default);
		});
	}

	public IObservable<Unit> PersistAuthToken(string? authToken)
	{
		// A null or empty token returns Observables.Unit and leaves storage untouched.
		if (!string.IsNullOrEmpty(authToken))
		{
			return (from x in Observable.Return(authToken).WhereNotEmpty().ObserveOn(_realmScheduler)
				select x).Do(delegate(string x)
			{
				// Stores a new User built around the token through PersistUser, which also clears
				// the stored subscriptions.
				PersistUser(new User(null, null, null, x, false, 0L));
			}).ToSignal();
		}
		return Observables.Unit;
	}

	public IObservable<Unit> ChangeUserEmail(string newEmail, string password)
	{
		return _tordeniaEndpointsService.ChangeUserEmail(AccountChange.ForEmail(newEmail, password)).ObserveOn(_realmScheduler)
			.Select(PersistUser);
	}

	public IObservable<Unit> ChangeUserPassword(string newPassword, string confirmedPassword, string currentPassword)
	{
		return _tordeniaEndpointsService.ChangeUserPassword(AccountChange.ForPassword(newPassword, confirmedPassword, currentPassword)).ObserveOn(_realmScheduler)
			.Select(PersistUser);
	}

	public IObservable<string> GetCurrentAuthToken()
	{
		// DistinctUntilChanged means subscribers see a token only when it differs from the
		// previous one.
		return (from x in GetCurrentUser()
			select x.AuthToken).DistinctUntilChanged();
	}

	private IObservable<User> GetCurrentUser()
	{
		return this.WhenAnyValue((UsersRepository x) => x.CurrentUser).WhereNotNull();
	}

	public User? GetUser(long profileId)
	{
		return _realmProvider().Find<User>(profileId);
	}

	public IObservable<string> GetCurrentPublicUserId()
	{
		// The placeholder gives subscribers a value before any user is loaded. Unlike the token
		// and anonymous streams, this stream passes repeated values through.
		return (from x in GetCurrentUser()
			select x.PublicId).StartWith("undefined");
	}

	public IObservable<string> GetCurrentEmail()
	{
		return (from x in GetCurrentUser()
			select x.Email).StartWith(string.Empty);
	}

	public IObservable<bool> IsCurrentUserAnonymous()
	{
		return (from x in GetCurrentUser()
			select x.IsAnonymous).DistinctUntilChanged();
	}

	/// <summary>
	/// Emits after each successful register, login, logout or delete.
	/// </summary>
	public IObservable<Unit> GetSignInOutSignals()
	{
		return _signInOutSignalsSubject.AsObservable();
	}

	public void Dispose()
	{
		_disposables.Dispose();
	}
}
