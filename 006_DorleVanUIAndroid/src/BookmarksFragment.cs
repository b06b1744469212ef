/*
 * Shows bookmarks inside a fragment by pairing a BookmarksViewModel with a BookmarksOverviewView
 * taken from the fragment's layout. CreateViewModel builds the view model, OnLoadView captures the
 * layout as that view and copies the activation flag onto it, and OnViewModelAttached hands the
 * view model over, so the view has to be captured before the view model is attached.
 */
using System;
using System.Reactive.Disposables;
using Android.Content;
using Android.Runtime;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.Bookmarks;
using DorleVan.Shared.Services.Navigation;
using DorleVan.Shared.Services.File;
using DorleVan.Shared.Services.Selection;
using DorleVan.Shared.Services.Storage;
using DorleVan.Shared.Services.UserInteraction;
using DorleVan.Shared.ViewModels;
using DorleVan.Shared.ViewModels.Factories;
using DorleVan.UI.Android.Views;
using Genesis.Logging;
using Java.Lang;
using ReactiveUI;
using AndroidX.Fragment.App;

namespace DorleVan.UI.Android;

public class BookmarksFragment : FragmentBase<IBookmarksViewModel>
{
    #region Constructors

    /// <summary>
    /// Creates the fragment through Fragment.Instantiate using the Java class name of its Android
    /// wrapper type; the as cast yields null if the instance created is not a BookmarksFragment.
    /// </summary>
    public static BookmarksFragment InstantiateDefault(
        Context context)
    {
        return Fragment.Instantiate(
            context,
            Class.FromType(typeof(BookmarksFragment)).Name) as BookmarksFragment;
    }

    public BookmarksFragment()
    {
    }

    /// <summary>
    /// Used by the Android runtime when it wraps an existing Java object in a managed peer.
    /// </summary>
    public BookmarksFragment(
        IntPtr handle,
        JniHandleOwnership ownership)
        : base(
            handle,
            ownership)
    {
    }

    #endregion
    #region FragmentBase<IBookmarksViewModel>

    protected override IBookmarksViewModel CreateViewModel()
    {
        // The Perf scope is disposed when the return leaves the using block, so it spans only the
        // constructor call.
        using (LoggerService.Current.GetLogger(this.GetType()).Perf($"Create {typeof(BookmarksViewModel).FullName}"))
        {
            // Passes zero for the first argument and null for every other one.
            return new BookmarksViewModel(
                0L,
                null,
                null,
                null,
                null,
                null,
                null,
                null,
                null,
                null,
                null,
                null,
                null,
                null);
        }
    }
    
    protected override void OnLoadView(
        CompositeDisposable disposables)
    {
        // The cast throws InvalidCastException if the layout is not a BookmarksOverviewView.
        this.BookmarksOverviewView = (BookmarksOverviewView)this.Layout;

        this.BookmarksOverviewView.IsActivated = this.IsActivated;
    }

    protected override void OnViewModelAttached(
        CompositeDisposable disposables)
    {
        // Relies on OnLoadView having already set BookmarksOverviewView; if it has not, this line
        // throws NullReferenceException.
        this.BookmarksOverviewView.ViewModel = this.ViewModel;
    }
    
    #endregion
    #region Private

    private BookmarksOverviewView BookmarksOverviewView { get; set; }

    #endregion
    #region Properties

    protected override int LayoutResId => 2131492930;

    #endregion
}
