/*
 * Shows the reader's search field and turns each search action from the keyboard into a query
 * string for a SearchViewModel built for EditionId. It hides the keyboard whenever the view model
 * reports that a search is running, and it recolours the field when theme colours change.
 * EditionId must be set before the view model is created, which ReaderBottomNavigationView does in
 * InitNavigationViews.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Microsoft.Maui.Controls.Compatibility.Platform.Android;
using DorleVan.Shared.ViewModels;
using DorleVan.UI.Android.Controls;
using DorleVan.UI.Android.ViewUtils;
using DorleVan.UI.Resources;
using ReactiveUI;
using Genesis.Logging;
using DorleVan.Shared.Utils;

using EditText         = Android.Widget.EditText;

namespace DorleVan.UI.Android.Views
{
    public class ReaderSearchView : LinearLayoutBase<ISearchViewModel>
    {
        /// <summary>
        /// A public field, not a property; it is read only in CreateViewModel, so changing it later
        /// does not affect an existing view model.
        /// </summary>
        public long EditionId;

        public ReaderSearchView(IntPtr handle, JniHandleOwnership ownership) :
            base(handle, ownership)
        {
        }

        public ReaderSearchView(Context context) :
            base(context, true)
        {
            Initialize(context);
        }

        public ReaderSearchView(Context context, IAttributeSet attrs) :
            base(context, attrs)
        {
            Initialize(context);
        }

        public ReaderSearchView(Context context, IAttributeSet attrs, int defStyle) :
            base(context, attrs, defStyle)
        {
            Initialize(context);
        }

        private EditText SearchBar { get; set; }
        
        private void Initialize(Context context)
        {
            Inflate(context, Resource.Layout.reader_search_view, this);
            Orientation = Orientation.Vertical;
        }

        protected override ISearchViewModel CreateViewModel()
        {
            using (var p = LoggerService.Current.GetLogger(GetType()).Perf("Create " + typeof(SearchViewModel).FullName))
                return new SearchViewModel(EditionId, null, null);
        }

        protected override void OnLoadView(CompositeDisposable disposables)
        {
            InitSearchBar();
            InitColors(disposables);
        }

        private void InitSearchBar()
        {
            SearchBar = FindViewById<EditText>(Resource.Id.SearchTextView);
            SearchBar.Hint = Shared.Translations.search_hint_single;
        }

        private void InitColors(CompositeDisposable disposables)
        {
            ColorsDictionary.ColorChangedSignals
                .StartWith(Unit.Default)
                .ObserveOn(Schedulers.MainScheduler)
                .SubscribeSafe(_ =>
                {
                    SearchBar.SetTextColor(ColorsDictionary.ReaderSearchInputText);

                    // The hint colour is converted and wrapped in a ColorStateList, while the text
                    // colour is set directly.
                    SearchBar.SetHintTextColor(global::Android.Content.Res.ColorStateList.ValueOf(ColorsDictionary.ReaderSearchInputHint.ToAndroid()));

                    SearchBar.SetBackgroundColor(ColorsDictionary.ReaderSearchInputBackground);
                })
                .DisposeWith(disposables);
        }

        protected override void OnViewModelActivated(CompositeDisposable disposables)
        {
            Schedulers.MainScheduler.Schedule(() =>
            {
                // Replaces the view model's query source with a new stream on each activation.
                ViewModel.SearchQueries = SearchBar.Events()
                    .EditorAction
                    .Where(e => e.ActionId == global::Android.Views.InputMethods.ImeAction.Search)
                    .Select(_ => SearchBar.Text);
            });

            Schedulers.BindingScheduler.Schedule(() =>
            {
                this.WhenAnyObservable(x => x.ViewModel.IsSearching)
                    .ObserveOn(Schedulers.MainScheduler)
                    .WhereIsTrue()
                    .SubscribeSafe(_ =>
                    {
                        UiUtils.DismissKeyboard(Context, SearchBar);
                    })
                    .DisposeWith(disposables);
            });
        }
        
        public void CancelSearch()
        {
            // Does nothing when no view model exists yet.
            ViewModel?.CancelSearch();
        }
    }
}
