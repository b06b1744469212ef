/*
 * Fragment counterpart of ActivityBase. OnCreateView inflates the layout, reads the auto-create
 * flag from the arguments, runs OnLoadView and queues view model setup on the binding scheduler,
 * which ends in OnViewModelAttached. Each such run clears the previous attach subscriptions and,
 * when auto-creating, disposes the old view model before making a new one. The activation hooks
 * OnViewActivated and OnViewModelActivated are driven by ReactiveUI. The public Activated and
 * Deactivated streams also react to UserVisibleHint, so activation waits until the hint is true.
 */
using System;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Genesis.Logging;
using DorleVan.Shared.Services.UserInteraction;
using DorleVan.Shared.Utils;
using DorleVan.Shared.ViewModels;
using ReactiveUI;
using Splat;

namespace DorleVan.UI.Android
{
    public abstract class FragmentBase<TViewModel> : ReactiveFragmentBase<TViewModel>, ICanActivate
        where TViewModel : class, IDisposable, IActivatableViewModel
    {
        /// <summary>
        /// Public so code building the fragment's Arguments bundle can set it; no Arguments, or no
        /// key, means auto-create.
        /// </summary>
        public const string BundleKeyAutoCreateViewModel = "bundle_key_auto_create_view_model";

        private CompositeDisposable _uiDisposables;
        private CompositeDisposable _disposables;
        /// <summary>
        /// Receives every value assigned to UserVisibleHint; feeds Activated and Deactivated.
        /// </summary>
        private ISubject<bool> _userVisibleHints;

        private bool _autoCreateViewModel;

        protected abstract int LayoutResId { get; }

        protected FragmentBase()
        {
            InitializeFields();
            InitActivation();
        }

        protected FragmentBase(IntPtr handle, JniHandleOwnership ownership) : base(handle, ownership)
        {
            InitializeFields();
            InitActivation();
        }

        /// <summary>
        /// Shared by both constructors so the subscription sets, the hint subject and IsActivated
        /// exist before InitActivation registers its hooks.
        /// </summary>
        private void InitializeFields()
        {
            _uiDisposables = new CompositeDisposable();
            _disposables = new CompositeDisposable();
            _userVisibleHints = new Subject<bool>();

            IsActivated = ObservableExtension.IsActivated(this);
        }

        private void InitActivation()
        {
            this.WhenActivated(
                disposables =>
                {
                    OnViewActivated(disposables);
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
        /// Inflates with attachToRoot false, so the container only supplies layout parameters; the
        /// as cast leaves Layout null when the root view is not a ViewGroup.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            Layout = inflater.Inflate(LayoutResId, container, false) as ViewGroup;

            // Examples: null Arguments gives true; Arguments without the key gives true; the key
            // set to false gives false.
            _autoCreateViewModel = Arguments == null || Arguments.GetBoolean(BundleKeyAutoCreateViewModel , true);

            OnLoadView(_uiDisposables);
            InitViewModel();

            return Layout;
        }

        protected virtual void OnLoadView(CompositeDisposable disposables)
        {
        }

        private void InitViewModel()
        {
            Schedulers.BindingScheduler.Schedule(
                () =>
                {
                    try
                    {
                        // Clear disposes and drops the previous attach subscriptions but keeps the
                        // set usable, so a second OnCreateView does not leave the earlier hooks
                        // running next to the new ones.
                        _disposables.Clear();

                        if (_autoCreateViewModel)
                        {
                            // The previous auto-created view model is disposed before it is
                            // replaced.
                            ViewModel?.Dispose();
                            ViewModel = CreateViewModel();
                            OnViewModelAttached(_disposables);
                        }
                        else
                        {
                            // Waits for the first non-null view model set from outside, then calls
                            // the attach hook once.
                            this.WhenAnyValue(x => x.ViewModel)
                                .WhereNotNull()
                                .FirstAsync()
                                .SubscribeSafe(
                                    _ =>
                                    {
                                        OnViewModelAttached(_disposables);
                                    }).DisposeWith(_disposables);
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggerService.Current.GetLogger(GetType()).Error(ex, "An exception was caught:\n");
                    }
                });
        }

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
        /// The base class is disposed first, then the subscription sets, then the view model.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            _disposables?.Dispose();
            _uiDisposables?.Dispose();
            ViewModel?.Dispose();
        }

        protected ViewGroup Layout { get; private set; }
        protected IObservable<bool> IsActivated { get; private set; }
        /// <summary>
        /// Becomes true only after Dispose; the Clear in InitViewModel leaves it false.
        /// </summary>
        protected bool IsDisposed => _disposables.IsDisposed;

        protected IUserInteractionService UserInteractionService =>
            Locator.Current.GetService<IUserInteractionService>();

        /// <summary>
        /// Every assignment is pushed to the subject, repeats included, after the base value is
        /// updated.
        /// </summary>
        public override bool UserVisibleHint
        {
            get => base.UserVisibleHint;
            set
            {
                base.UserVisibleHint = value;
                _userVisibleHints.OnNext(value);
            }
        }

        /// <summary>
        /// Hint changes are merged with base activations mapped to the current hint, and only true
        /// values pass. Trace: base activation with hint false emits nothing; setting the hint to
        /// true later emits a signal. Publish and RefCount share one upstream subscription among
        /// subscribers of the same returned instance; each property read builds a new one.
        /// </summary>
        public IObservable<Unit> Activated =>
            Observable.Merge(
                    _userVisibleHints,
                    base.Activated.Select(_ => UserVisibleHint))
                .WhereIsTrue()
                .ToSignal()
                .Publish()
                .RefCount();

        /// <summary>
        /// Emits on base deactivation and on hint changes to false, except the first false hint,
        /// which Skip(1) drops. Trace: hints false, true, false give one signal, at the second
        /// false.
        /// </summary>
        public IObservable<Unit> Deactivated =>
            Observable.Merge(
                    _userVisibleHints.WhereIsFalse()
                        .ToSignal()
                        .Skip(1),
                    base.Deactivated)
                .Publish()
                .RefCount();
    }
}
