/*
 * Hosts the bookmarks screen as a fragment that builds its own view model and passes it to a
 * bookmarks overview view inflated from its layout. OnLoadView stores the inflated root as that
 * view and copies the activation state. OnViewModelAttached then hands the view model on, so it
 * needs OnLoadView to have run first.
 */
using System;
using System.Reactive.Disposables;
using Android.Content;
using AndroidX.Fragment.App;
using Genesis.Logging;
using DorleVan.Contracts.ViewModels;
using DorleVan.UI.Droid.Views;
using DorleVan.ViewModels;
using Splat;

namespace DorleVan.UI.Droid
{
	public class BookmarksFragment : FragmentBase<IBookmarksViewModel>
	{
		public static BookmarksFragment InstantiateDefault(Context context)
		{
			// Goes through the base Instantiate with this type's Java class name and casts with
			// as, so a mismatched result yields null rather than an exception.
			return Instantiate(context, Java.Lang.Class.FromType(typeof(BookmarksFragment)).Name) as BookmarksFragment;
		}
		
		public BookmarksFragment()
		{
		}

		public BookmarksFragment(IntPtr handle, global::Android.Runtime.JniHandleOwnership ownership)
			: base(handle, ownership)
		{
		}
		
		protected override IBookmarksViewModel CreateViewModel()
		{
			// Construction runs inside the logger's Perf scope, labelled with the view model's
			// full type name.
			using (LoggerService.Current.GetLogger(GetType()).Perf("Create " + typeof(BookmarksViewModel).FullName))
			{
				return new BookmarksViewModel();
			}
		}
		
		protected override int LayoutResId
		{
			get { return Resource.Layout.fragment_bookmarks; }
		}
		
		protected override void OnLoadView(CompositeDisposable disposables)
		{
			// The layout root must be a BookmarksOverviewView, or this cast throws.
			BookmarksOverviewView = (BookmarksOverviewView) Layout;
			BookmarksOverviewView.IsActivated = IsActivated;
		}
		
		protected override void OnViewModelAttached(CompositeDisposable disposables)
		{
			// Uses the view stored by OnLoadView; if that had not run, the property would still be
			// null.
			BookmarksOverviewView.ViewModel = ViewModel;
		}

		BookmarksOverviewView BookmarksOverviewView { get; set; }
	}
}
