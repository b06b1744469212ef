/*
 * Base Android activity that ties a ReactiveUI view model to the activity lifecycle. OnCreate sets
 * the layout, reads intent extras and runs OnLoadView. It then queues work on the binding
 * scheduler that either creates the view model or waits for one to be assigned. Either way
 * OnViewModelAttached then runs with a disposable set that lasts until the activity is disposed.
 * Separately, on each activation OnViewActivated runs, then OnViewModelActivated once a view model
 * exists, both with a set that ends at deactivation. The non-generic ActivityBase fixes the view
 * model type to ViewModelBase and holds the intent key for the flip flag.
 */
using System;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Android.App;
using Android.OS;
using Genesis.Logging;
using DorleVan.Shared.Services.UserInteraction;
using DorleVan.Shared.Utils;
using DorleVan.Shared.ViewModels;
using DorleVan.UI.Android.ViewUtils;
using ReactiveUI;
using Splat;

namespace DorleVan.UI.Android
{
    /// <summary>
    /// The view model must be disposable because Dispose disposes it along with the activity's own
    /// subscriptions.
    /// </summary>
    public abstract class ActivityBase<TViewModel> : ReactiveActivityBase<TViewModel>
        where TViewModel : class, IDisposable, IActivatableViewModel
    {
        /// <summary>
        /// Intent extra that, when false, stops the activity from building its own view model so it
        /// waits for one to be set from outside; a missing extra reads as true.
        /// </summary>
        private const string IntentKeyAutoCreateViewModel = "intent_key_auto_create_view_model";

        /// <summary>
        /// Collects subscriptions made in OnLoadView; disposed only in Dispose.
        /// </summary>
        private readonly CompositeDisposable _uiDisposables;
        /// <summary>
        /// Collects subscriptions made in OnViewModelAttached and the pending wait for an external
        /// view model; disposed in Dispose.
        /// </summary>
        private readonly CompositeDisposable _disposables;
        /// <summary>
        /// Built once per instance in the constructor and exposed read-only through IsActivated.
        /// </summary>
        private readonly IObservable<bool> _isActivated;

        /// <summary>
        /// Starts true in both constructors; only InitIntentExtras can turn it off.
        /// </summary>
        private bool _autoCreateViewModel;

        /// <summary>
        /// Layout resource that OnCreate passes to SetContentView.
        /// </summary>
        protected abstract int LayoutResId { get; }

        /// <summary>
        /// Looked up on every access, keyed by the runtime type, so each subclass logs under its
        /// own type.
        /// </summary>
        protected Genesis.Logging.ILogger Logger => LoggerService.Current.GetLogger(GetType());

        protected ActivityBase()
        {
            _uiDisposables = new CompositeDisposable();
            _disposables = new CompositeDisposable();
            _autoCreateViewModel = true;

            _isActivated = ObservableExtension.IsActivated(this);
            InitActivation();
        }

        /// <summary>
        /// Constructor for wrapping an existing Java object; it performs the same setup so the
        /// activation hooks exist on either path.
        /// </summary>
        protected ActivityBase(IntPtr handle, global::Android.Runtime.JniHandleOwnership ownership) : base(handle, ownership)
        {
            _uiDisposables = new CompositeDisposable();
            _disposables = new CompositeDisposable();
            _autoCreateViewModel = true;
            _isActivated = ObservableExtension.IsActivated(this);
            InitActivation();
        }

        /// <summary>
        /// The disposables passed to the WhenActivated block are disposed on deactivation, so
        /// anything the activation hooks add to them lives only for that activation.
        /// </summary>
        private void InitActivation()
        {
            this.WhenActivated(
                disposables =>
                {
                    // Runs before the view model wait, so view-only hooks run even if no view
                    // model is present yet.
                    OnViewActivated(disposables);
                    // OnViewModelActivated runs once per activation, as soon as a non-null view
                    // model exists, which may be later than the view's activation. The wait starts
                    // on the binding scheduler, which sets the view model, so a set cannot fall
                    // between reading the view model and listening for its change.
                    this.WhenAnyValue(x => x.ViewModel)
                        .SubscribeOn(Schedulers.BindingScheduler)
                        .WhereNotNull()
                        .FirstAsync()
                        .SubscribeSafe(
                            _ =>
                            {
                                OnViewModelActivated(disposables);
                            }).DisposeWith(disposables);
                });
        }

        /// <summary>
        /// Edge-to-edge opt-out runs before base.OnCreate and before the layout is set. OnLoadView
        /// runs synchronously, while view model creation is only queued, so views exist before
        /// OnViewModelAttached can run.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            OptOutEdgeToEdgeEnforcement();

            base.OnCreate(savedInstanceState);
            SetContentView(LayoutResId);

            ApplyScreenOrientation();
            // Must come before InitViewModel because it sets the flag that picks the
            // create-or-wait branch.
            InitIntentExtras();
            OnLoadView(_uiDisposables);
            InitViewModel();
        }

        /// <summary>
        /// Virtual so a subclass can replace or skip the opt-out.
        /// </summary>
        protected virtual void OptOutEdgeToEdgeEnforcement()
        {
            UiUtils.OptOutOfEdgeToEdgeEnforcement(this);
        }

        private void InitIntentExtras()
        {
            // Without extras both flags keep their defaults: auto-create true and AnimatesFlip
            // false.
            if (Intent?.Extras != null)
            {
                _autoCreateViewModel = Intent.Extras.GetBoolean(IntentKeyAutoCreateViewModel, true);
                // Uses the key from the non-generic ActivityBase; a missing extra reads as false.
                AnimatesFlip = Intent.GetBooleanExtra(ActivityBase.IntentKeyAnimatesFlip, false);
            }
        }

        protected virtual void ApplyScreenOrientation()
        {
            UiUtils.ApplyAppScreenOrientation(this);
        }

        protected virtual void OnLoadView(CompositeDisposable disposables)
        {
        }

        /// <summary>
        /// Exceptions inside the queued work are logged, not rethrown. If CreateViewModel throws,
        /// ViewModel stays unset and OnViewModelAttached is not called.
        /// </summary>
        private void InitViewModel()
        {
            Schedulers.BindingScheduler.Schedule(
                () =>
                {
                    try
                    {
                        if (_autoCreateViewModel)
                        {
                            ViewModel = CreateViewModel();
                            // Runs directly after the assignment, so the hook sees the new view
                            // model.
                            OnViewModelAttached(_disposables);
                        }
                        else
                        {
                            // FirstAsync takes only the first non-null view model, so
                            // OnViewModelAttached fires once. Because the subscription sits in
                            // _disposables, disposing the activity before a view model arrives
                            // cancels the wait.
                            this.WhenAnyValue(x => x.ViewModel)
                                .WhereNotNull()
                                .FirstAsync()
                                .SubscribeSafe(
                                    _ =>
                                    {
                                        OnViewModelAttached(_disposables);
                                    })
                                .DisposeWith(_disposables);
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggerService.Current.GetLogger(GetType()).Error(ex, "An exception was caught:\n");
                    }
                });
        }

        /// <summary>
        /// Default resolves the view model from the Splat locator; subclasses override to build it
        /// another way.
        /// </summary>
        protected virtual TViewModel CreateViewModel()
        {
            return Locator.Current.GetService<TViewModel>();
        }

        protected virtual void OnViewModelAttached(CompositeDisposable disposables)
        {
        }

        protected virtual void OnViewModelActivated(CompositeDisposable disposables)
        {
        }

        protected virtual void OnViewActivated(CompositeDisposable disposables)
        {
        }

        /// <summary>
        /// The base class is disposed first, then both subscription sets, then the view model.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            _disposables?.Dispose();
            _uiDisposables?.Dispose();
            ViewModel?.Dispose();
        }

        /// <summary>
        /// AsObservable hides the source type, so callers can only subscribe.
        /// </summary>
        protected IObservable<bool> IsActivated => _isActivated.AsObservable();

        /// <summary>
        /// Resolved from the locator on every access, not cached.
        /// </summary>
        protected IUserInteractionService UserInteractionService =>
            Locator.Current.GetService<IUserInteractionService>();

        /// <summary>
        /// Set only in InitIntentExtras from the intent extra.
        /// </summary>
        protected bool AnimatesFlip { get; private set; }
    }

    public abstract class ActivityBase : ActivityBase<ViewModelBase>
    {
        /// <summary>
        /// Public so code building an Intent can set the flip extra under the same key this class
        /// reads.
        /// </summary>
        public const string IntentKeyAnimatesFlip = "intent_key_animates_flip";
    }
}
