/*
 * Custom FrameLayout that owns a view model and implements IViewFor with its own PropertyChanged,
 * so ReactiveUI can observe ViewModel. The auto-create flag comes from the constructor argument or
 * from a styled XML attribute. Each time the view is attached to a window it runs OnLoadView and
 * queues view model setup on the binding scheduler, clearing earlier attach hooks and replacing an
 * auto-created view model. Activation follows visibility: OnVisibilityChanged feeds a subject that
 * ICanActivate maps to activated on Visible and deactivated otherwise. The WhenActivated hooks
 * registered in the constructors call OnViewActivated, then OnViewModelActivated once a view model
 * exists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Genesis.Logging;
using DorleVan.Shared.Utils;
using ReactiveUI;
using Splat;

namespace DorleVan.UI.Android
{
    public class FrameLayoutBase<TViewModel> : FrameLayout, IViewFor<TViewModel>, INotifyPropertyChanged, ICanActivate
        where TViewModel : class, IDisposable, IActivatableViewModel
    {
        /// <summary>
        /// Collects subscriptions made in OnLoadView; disposed in Dispose.
        /// </summary>
        private CompositeDisposable _uiDisposables;
        /// <summary>
        /// Collects attach subscriptions; cleared on each InitViewModel run and disposed in
        /// Dispose.
        /// </summary>
        private CompositeDisposable _disposables;

        /// <summary>
        /// Set by the context constructor argument or by the styled attribute; otherwise it keeps
        /// the bool default of false.
        /// </summary>
        private bool _autoCreateViewModel;
        /// <summary>
        /// Receives every visibility change; read by Activated and Deactivated.
        /// </summary>
        private ISubject<ViewStates> _visibilityChange;

        #region Constructor...

        /// <summary>
        /// Wrapper constructor for an existing Java object; it sets up fields only, so the
        /// auto-create flag stays false.
        /// </summary>
        protected FrameLayoutBase(IntPtr handle, JniHandleOwnership ownership) : base(handle, ownership)
        {
            InitializeFields();
        }

        /// <summary>
        /// Constructor for views made in code; auto-create defaults to true.
        /// </summary>
        protected FrameLayoutBase(Context context, bool autoCreateViewModel = true) : base(context)
        {
            _autoCreateViewModel = autoCreateViewModel;
            InitializeFields();
            InitActivation();
        }

        /// <summary>
        /// Inflation path: the flag is read from the XML attributes before the fields are created.
        /// </summary>
        protected FrameLayoutBase(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            InitAttributeSet(context, attrs);
            InitializeFields();
            InitActivation();
        }

        protected FrameLayoutBase(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            InitAttributeSet(context, attrs);
            InitializeFields();
            InitActivation();
        }

        /// <summary>
        /// Reads index 0 of the LayoutBase styleable, defaulting to true when the attribute is
        /// absent. Recycle sits in finally so the TypedArray is returned even if the read throws.
        /// </summary>
        private void InitAttributeSet(Context context, IAttributeSet attrs)
        {
            var array = context.Theme.ObtainStyledAttributes(attrs,
                _Microsoft.Android.Resource.Designer.ResourceConstant.Styleable.LayoutBase, 0, 0);

            try
            {
                _autoCreateViewModel = array.GetBoolean(
                    0,
                    true);
            }
            finally
            {
                array.Recycle();
            }
        }

        private void InitializeFields()
        {
            _uiDisposables = new CompositeDisposable();
            _disposables = new CompositeDisposable();
            _visibilityChange = new Subject<ViewStates>();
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
                            })
                        .DisposeWith(disposables);
                });
        }

        #endregion

        /// <summary>
        /// Runs on every attach, so a detached and reattached view runs OnLoadView again into the
        /// same _uiDisposables and rebuilds the view model.
        /// </summary>
        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
            OnLoadView(_uiDisposables);
            InitViewModel();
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
                        // Clear disposes the previous attach subscriptions but keeps the set
                        // usable for the hooks added below.
                        _disposables.Clear();

                        if (_autoCreateViewModel)
                        {
                            // An earlier auto-created view model is disposed before the new one
                            // replaces it.
                            ViewModel?.Dispose();
                            ViewModel = CreateViewModel();
                            OnViewModelAttached(_disposables);
                        }
                        else
                        {
                            // Waits for the first non-null view model assigned from outside, then
                            // calls the attach hook once.
                            this.WhenAnyValue(x => x.ViewModel)
                                .WhereNotNull()
                                .FirstAsync()
                                .SubscribeSafe(_ => { OnViewModelAttached(_disposables); })
                                .DisposeWith(_disposables);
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
        /// The base handler runs first, then the new visibility is pushed. Repeats are filtered
        /// downstream by DistinctUntilChanged.
        /// </summary>
        protected override void OnVisibilityChanged(View changedView, ViewStates visibility)
        {
            base.OnVisibilityChanged(changedView, visibility);
            _visibilityChange.OnNext(visibility);
        }

        /// <summary>
        /// The base class is disposed first, then both subscription sets, then the view model.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            _uiDisposables?.Dispose();
            _disposables?.Dispose();
            ViewModel?.Dispose();
        }

        #region IViewForImplementation...

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns false and raises nothing when the default comparer finds the values equal.
        /// Example: assigning the same view model twice raises PropertyChanged only on the first
        /// assignment.
        /// </summary>
        private bool SetField<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        private TViewModel _viewModel;

        /// <summary>
        /// Changes go through SetField so that WhenAnyValue(x =&gt; x.ViewModel), used by both the
        /// attach wait and the activation hook, sees them.
        /// </summary>
        public TViewModel ViewModel
        {
            get => _viewModel;
            set => SetField(ref _viewModel, value, nameof(ViewModel));
        }

        /// <summary>
        /// Non-generic access for ReactiveUI; the cast throws when the value is not a TViewModel,
        /// and null passes through.
        /// </summary>
        object IViewFor.ViewModel
        {
            get => _viewModel;
            set => ViewModel = (TViewModel)value;
        }

        /// <summary>
        /// Trace for the two streams: visibilities Visible, Visible, Invisible, Gone, Visible give
        /// Activated signals on the first and last, and Deactivated signals on Invisible and Gone.
        /// </summary>
        IObservable<Unit> ICanActivate.Activated
            => _visibilityChange
                .DistinctUntilChanged()
                .Where(x => x == ViewStates.Visible)
                .ToSignal();

        IObservable<Unit> ICanActivate.Deactivated
            => _visibilityChange
                .DistinctUntilChanged()
                .Where(x => x != ViewStates.Visible)
                .ToSignal();

        #endregion

        /// <summary>
        /// True only after Dispose; Clear in InitViewModel does not set it.
        /// </summary>
        protected bool IsDisposed => _disposables.IsDisposed;
    }
}
