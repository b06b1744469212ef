/*
 * Provides a RelativeLayout base that owns a ReactiveUI view model and drives activation from its
 * own visibility. Each time the view is attached to a window, both disposable groups are cleared,
 * OnLoadView runs, and view model setup is scheduled. Setup either creates a new view model and
 * disposes the old one, or waits for the first non-null one assigned from outside; either way it
 * then calls OnViewModelAttached. Visibility changes feed a subject that ICanActivate turns into
 * Activated and Deactivated signals. WhenActivated calls OnViewActivated and, once a view model
 * exists, OnViewModelActivated. Dispose releases both groups and the current view model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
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
using DorleVan.Shared.Utils;
using Genesis.Logging;
using ReactiveUI;
using Splat;

namespace DorleVan.UI.Android;

public class RelativeLayoutBase<TViewModel> : RelativeLayout, IViewFor<TViewModel>, INotifyPropertyChanged, ICanActivate
    where TViewModel : class, IDisposable, IActivatableViewModel
{
    #region Fields

    /// <summary>
    /// Holds subscriptions made in OnLoadView, while _disposables holds those made once a view
    /// model is attached; both are cleared on every attach and disposed in Dispose.
    /// </summary>
    private CompositeDisposable _uiDisposables;
    private CompositeDisposable _disposables;

    /// <summary>
    /// Stays false under the handle constructor; the context constructor takes it from its
    /// argument, and the attribute constructors read it from the styled attributes with a default
    /// of true.
    /// </summary>
    private bool _autoCreateViewModel;

    private TViewModel _viewModel;

    /// <summary>
    /// Fed by OnVisibilityChanged; it is a plain subject, so no activation signal fires until the
    /// first visibility change.
    /// </summary>
    private ISubject<ViewStates> _visibilityChange;

    #endregion
    #region Constructors

    protected RelativeLayoutBase(
        IntPtr handle,
        JniHandleOwnership ownership)
        : base(handle, ownership)
    {
        // This path does not call InitActivation, so no WhenActivated registration is made for
        // instances built here.
        this.InitializeFields();
    }

    protected RelativeLayoutBase(
        Context context,
        bool autoCreateViewModel = true)
        : base(context)
    {
        _autoCreateViewModel = autoCreateViewModel;

        this.InitializeFields();
        this.InitActivation();
    }

    protected RelativeLayoutBase(
        Context context,
        IAttributeSet attrs)
        : base(
            context,
            attrs)
    {
        this.InitAttributeSet(
            context,
            attrs);

        this.InitializeFields();
        this.InitActivation();
    }

    protected RelativeLayoutBase(
        Context context,
        IAttributeSet attrs,
        int defStyle)
        : base(
            context,
            attrs,
            defStyle)
    {
        this.InitAttributeSet(
            context,
            attrs);

        this.InitializeFields();
        this.InitActivation();
    }

    #endregion
    #region Init

    private void InitAttributeSet(
        Context context,
        IAttributeSet attrs)
    {
        // Reads the first entry of the LayoutBase styleable; the finally block recycles the
        // TypedArray even if GetBoolean throws.
        var a = context.Theme.ObtainStyledAttributes(
            attrs,
            _Microsoft.Android.Resource.Designer.ResourceConstant.Styleable.LayoutBase,
            0,
            0);

        try
        {
            _autoCreateViewModel =
                a.GetBoolean(
                    0,
                    true);
        }
        finally
        {
            a.Recycle();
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
        // The disposables passed in are disposed on each deactivation, which ends the view model
        // wait below.
        this.WhenActivated(
            disposables =>
            {
                this.OnViewActivated(disposables);

                // WhenAnyValue emits the current value on subscribe, so an existing view model
                // triggers OnViewModelActivated at once; FirstAsync limits it to one call per
                // activation.
                this
                    .WhenAnyValue(x => x.ViewModel)
                    .WhereNotNull()
                    .FirstAsync()
                    .SubscribeSafe(
                        _ =>
                        {
                            this.OnViewModelActivated(disposables);
                        })
                    .DisposeWith(disposables);
            });
    }

    // When this view is loaded...
    protected override void OnAttachedToWindow()
    {
        base.OnAttachedToWindow();

        // Subscriptions from an earlier attach are released before they are made again.
        _uiDisposables.Clear();
        _disposables.Clear();

        // OnLoadView receives the UI group, so its subscriptions are released on the next attach.
        this.OnLoadView(_uiDisposables);

        this.InitViewModel();
    }

    protected virtual void OnLoadView(CompositeDisposable disposables)
    {
    }

    // Initializes the ViewModel
    private void InitViewModel()
    {
        // Setup runs on the binding scheduler rather than inline, and any exception is logged and
        // then swallowed.
        Scheduler.Schedule(
            Schedulers.BindingScheduler,
            () =>
            {
                try
                {
                    if (_autoCreateViewModel)
                    {
                        var previousViewModel = this.ViewModel;
                        this.ViewModel = this.CreateViewModel();
                        // A previous view model is disposed only if CreateViewModel returned a
                        // different instance: if view model A is held and B is created, A is
                        // disposed; if A is returned again, it is kept.
                        if (!ReferenceEquals(previousViewModel, this.ViewModel))
                        {
                            previousViewModel?.Dispose();
                        }
                        this.OnViewModelAttached(_disposables);
                    }
                    else
                    {
                        // With auto-creation off, the view waits for the first non-null ViewModel
                        // set from outside; one that is already set triggers OnViewModelAttached
                        // immediately.
                        this
                            .WhenAnyValue(x => x.ViewModel)
                            .WhereNotNull()
                            .FirstAsync()
                            .SubscribeSafe(
                                _ =>
                                {
                                    this.OnViewModelAttached(_disposables);
                                })
                            .DisposeWith(_disposables);
                    }
                }
                catch (Exception e)
                {
                    LoggerService.Current.GetLogger(this.GetType()).Error(e, "An exception was caught:\n");
                }
            });
    }

    // Must create and return a fresh new ViewModel
    protected virtual TViewModel CreateViewModel() =>
        Locator.Current.GetService<TViewModel>();
    
    protected virtual void OnViewModelAttached(CompositeDisposable disposables)
    {
    }
    
    protected virtual void OnViewModelActivated(CompositeDisposable disposables)
    {
    }
    
    protected virtual void OnViewActivated(CompositeDisposable disposables)
    {
    }

    #endregion
    #region Control Events

    // When this view visiblity changed...
    protected override void OnVisibilityChanged(
        View changedView,
        [GeneratedEnum] ViewStates visibility)
    {
        base.OnVisibilityChanged(
            changedView,
            visibility);

        // Android reports changes of this view or an ancestor here; each new state is pushed to
        // the subject behind Activated and Deactivated.
        _visibilityChange.OnNext(visibility);
    }

    // When this view unloaded...
    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);

        _uiDisposables?.Dispose();
        // Both groups are disposed rather than cleared, so they cannot be reused afterwards.
        _disposables?.Dispose();

        // Disposes whatever view model is held, including one assigned from outside when
        // auto-creation is off.
        this.ViewModel?.Dispose();
    }

    #endregion
    #region INotifyPropertyChanged

    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged(string propertyName)
    {
        // Raises the PropertyChanged event
        PropertyChanged?.Invoke(
            this,
            new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Returns false without raising PropertyChanged when the default comparer finds the values
    /// equal; that event is what WhenAnyValue observes for ViewModel.
    /// </summary>
    private bool SetField<T>(
        ref T field,
        T value,
        string propertyName)
    {
        if (EqualityComparer<T>.Default.Equals(
                field,
                value))
        {
            return false;
        }

        // Set the variable to the new instance
        field = value;

        // Raised after assignment, so handlers read the new value.
        this.OnPropertyChanged(propertyName);

        return true;
    }

    #endregion
    #region IViewFor

    // Holds the view model, viewmodel
    public TViewModel ViewModel
    {
        get => _viewModel;
        set => this.SetField(
            ref _viewModel,
            value,
            nameof(this.ViewModel));
    }

    // The explicitly implemented view model
    object IViewFor.ViewModel
    {
        get => _viewModel;
        // A null value passes the cast; any value that is not a TViewModel throws
        // InvalidCastException.
        set => this.ViewModel = (TViewModel)value;
    }

    #endregion
    #region ICanActivate + IActivatableView

    /// <summary>
    /// DistinctUntilChanged drops repeated states: Visible, Visible, Gone, Invisible gives one
    /// Activated and two Deactivated signals, one each for Gone and Invisible.
    /// </summary>
    IObservable<Unit> ICanActivate.Activated => _visibilityChange
        .DistinctUntilChanged()
        .Where(x => x == ViewStates.Visible)
        .ToSignal();

    IObservable<Unit> ICanActivate.Deactivated => _visibilityChange
        .DistinctUntilChanged()
        .Where(x => x != ViewStates.Visible)
        .ToSignal();

    #endregion
    #region Properties

    // Determines if the layout is disposed
    protected bool IsDisposed => _disposables.IsDisposed;

    #endregion
}
