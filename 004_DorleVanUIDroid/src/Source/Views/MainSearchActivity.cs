/*
 * Hosts the main search screen: a toolbar with a white back icon and a search action view whose
 * input feeds the search view model. When the options menu is created, the search field is styled
 * and focused, and once the first non-null view model appears, its SearchQueries is set to the
 * text submitted with the keyboard search action. While the view model reports that it is
 * searching, the keyboard is dismissed. Finishing the activity disposes the query subscription and
 * asks the view model to cancel its search.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using DorleVan.UI.Droid.ViewUtils;
using DorleVan.Contracts.ViewModels;
using DorleVan.ViewModels;
using Android.Support.V7.Widget;
using Android.Widget;
using Android.Views;
using Android.Graphics.Drawables;
using Android.Support.V4.Content;
using Android.Graphics;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Diagnostics.Contracts;
using DorleVan.Localization;
using DorleVan.UI.Utils;
using Android.Support.V4.View;
using ReactiveUI;
using Genesis.Logging;

namespace DorleVan.UI.Droid.Source.Views {

  /// <summary>
  /// The main search for everything in kiosk (Library / Search results)
  /// </summary>
  [Activity (ConfigurationChanges=ConfigChanges.Orientation | ConfigChanges.ScreenSize, Theme="@style/Theme.MainTheme.Search")]
  public class MainSearchActivity : ActivityBase<ISearchViewModel>
  {
    
    #region Fields

    /// <summary>
    /// Holds the one-shot view model subscription from InitSearchView; it is not in the view's
    /// CompositeDisposable and is disposed in Finish instead.
    /// </summary>
    IDisposable _searchQueriesDisposable;

    #endregion
    

    #region Overrides

    protected override ISearchViewModel CreateViewModel ()
    {
      using (LoggerService.Current.GetLogger(GetType()).Perf(string.Format("Create {0}", typeof(SearchViewModel).FullName))) {
        return new SearchViewModel (-1);
      }
    }

    protected override void OnLoadView (CompositeDisposable disposables)
    {
      InitToolbar ();
    }

    void InitToolbar ()
    {
      var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar> (Resource.Id.toolbar);
      var closeDrawable = ContextCompat.GetDrawable (this, Resource.Drawable.navigation_back);

      // SrcAtop tints the back icon white while keeping its shape.
      closeDrawable.SetColorFilter (UiUtils.GetColorCompat (this, Resource.Color.white), PorterDuff.Mode.SrcAtop);

      SetSupportActionBar (toolbar);

      SupportActionBar.SetHomeAsUpIndicator (closeDrawable);
      SupportActionBar.SetDisplayHomeAsUpEnabled (true);
      SupportActionBar.SetHomeButtonEnabled (true);
      SupportActionBar.SetDisplayShowTitleEnabled (false);
    }

    public override bool OnCreateOptionsMenu (IMenu menu)
    {
      MenuInflater.Inflate (Resource.Menu.search, menu);
      InitSearchView (menu);

      return true;
    }

    void InitSearchView (IMenu menu)
    {
      // If the action view is not a support SearchView, the cast yields null and none of the
      // search wiring below runs.
      SearchView = MenuItemCompat.GetActionView (menu.FindItem (Resource.Id.search)) as Android.Support.V7.Widget.SearchView;

      if (SearchView != null) {

        var searchCloseButton = SearchView.FindViewById<ImageView> (Resource.Id.search_close_btn);
        var tintColor = UiUtils.GetColorCompat (this, Resource.Color.white);

        SearchInput = SearchView.FindViewById<EditText> (Resource.Id.search_src_text);

        // int.MaxValue lets the expanded search view take the full toolbar width.
        SearchView.MaxWidth = int.MaxValue;
        SearchInput.SetTextColor (tintColor);
        SearchInput.SetHintTextColor (UiUtils.GetColorCompat (this, Resource.Color.white40));
        SearchInput.Hint = Strings.kiosk_search_input_hint;

        searchCloseButton.SetTintColor (tintColor);
        SearchInput.RequestFocus ();

        // FirstAsync takes only the first non-null view model, so the query stream is assigned
        // once even if the menu is created before the view model exists.
        _searchQueriesDisposable = this.WhenAnyValue (x => x.ViewModel)
          .WhereNotNull ()
          .FirstAsync ()
          .SubscribeSafe (delegate(ISearchViewModel vm) {
          // Each editor action with the Search IME action emits the input's current text; all
          // other editor actions are ignored.
          vm.SearchQueries = SearchInput.Events ().EditorAction
            .Where (x => x.ActionId == Android.Views.InputMethods.ImeAction.Search)
            .Select (_ => SearchInput.Text);
        });
      }
    }

    protected override void OnViewModelAttached (CompositeDisposable disposables)
    {
      Scheduler.Schedule (Schedulers.EventLoopScheduler, delegate {
        this.WhenAnyObservable (x => x.ViewModel.IsSearching)
          .ObserveOn (Schedulers.MainScheduler)
          .WhereIsTrue()
          .SubscribeSafe (_ => UiUtils.DismissKeyboard (this, SearchInput))
          .DisposeWith (disposables);
      });
    }

    public override bool OnOptionsItemSelected (IMenuItem item)
    {
      // The home/up button closes the screen, and the base handler still runs afterwards.
      if (item.ItemId == Android.Resource.Id.Home)
        Finish ();

      return base.OnOptionsItemSelected (item);
    }

    public override void Finish ()
    {
      base.Finish ();

      // The null-conditional calls cover the cases where the menu or the view model was never
      // created.
      _searchQueriesDisposable?.Dispose();
      ViewModel?.CancelSearch ();
    }

    #endregion


    #region Properties

    protected override int LayoutResId {
      get {
        return Resource.Layout.main_search_view;
      }
    }

    Android.Support.V7.Widget.SearchView SearchView {
      get;
      set;
    }

    EditText SearchInput {
      get;
      set;
    }

    #endregion
  }

}
