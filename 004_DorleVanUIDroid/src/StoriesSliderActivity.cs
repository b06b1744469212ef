/*
 * Shows stories full screen in a swipeable pager and closes when the close icon is tapped.
 * OnCreate reads the start position and an optional single story id from the launching intent.
 * CreateViewModel passes that id to the view model. Once the view model is attached, the pager's
 * page changes flow into the view model as an observable of positions. The view model's story list
 * and progress flag flow back to the adapter and the progress indicator on the main scheduler.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.ViewPager.Widget;
using Genesis.Logging;
using Java.Interop;
using DorleVan.Contracts.ViewModels;
using DorleVan.Models.Stories;
using DorleVan.UI.Droid.ViewUtils;
using DorleVan.UI.Resources;
using DorleVan.UI.Utils;
using DorleVan.ViewModels;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Interfaces;
using System.Reactive.Linq;
using static DorleVan.UI.Utils.Schedulers;

namespace DorleVan.UI.Droid
{
    [Activity(Label = "StoriesSliderActivity")]
    public class StoriesSliderActivity : ActivityBase<IStoriesViewModel>
    {
        public const string IntentKeyStoryPosition = "intent_key_story_position";
        public const string IntentKeySingleStoryId = "intent_key_single_story_id";

        StoriesViewPagerAdapter _adapter;

        int _storyPosition;
        string _singleStoryId;

        protected override IStoriesViewModel CreateViewModel()
        {
            // The using block times view model construction through the logger for this activity
            // type, ending the measurement when the block exits.
            using (LoggerService.Current.GetLogger(GetType()).Perf("Create " + typeof(StoriesViewModel).FullName))
            {
                // The view model only sees the single story id if it is built after OnCreate has
                // read the intent extras below.
                return new StoriesViewModel(true, _singleStoryId);
            }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);
            this.SetStatusAndNavigationBarColor(ColorsDictionary.StatusBar);

            // Falls back to page 0 when the launching intent carries no position.
            _storyPosition = Intent.GetIntExtra(IntentKeyStoryPosition, 0);
            // Stays null when the intent has no single story id.
            _singleStoryId = Intent.GetStringExtra(IntentKeySingleStoryId);
        }

        protected override void OnLoadView(System.Reactive.Disposables.CompositeDisposable disposables)
        {
            InitProgressIndicator();
            InitViewPager();

            SetupAccessibility();
        }

        private void InitProgressIndicator()
        {
            ProgressIndicator = FindViewById<View>(Resource.Id.progress_indicator);
        }

        private void InitViewPager()
        {
            ViewPager = FindViewById<ViewPager>(Resource.Id.view_pager_stories);
            _adapter = new StoriesViewPagerAdapter(this, SupportFragmentManager);
            ViewPager.Adapter = _adapter;
        }

        private void SetupAccessibility()
        {
            FindViewById(Resource.Id.close_icon).SetAccessibilityLabel(Localization.Translations.close);
        }

        protected override void OnViewModelAttached(System.Reactive.Disposables.CompositeDisposable disposables)
        {
            MainScheduler.Schedule(() =>
            {
                // Emits the initial position first, then every page the user selects, skipping
                // repeats. For example, opened at 2 and swiping to 2 then 3 yields 2, 3. Replay(1)
                // lets late subscribers get the current page at once.
                ViewModel.SelectedPagePosition = Observable.FromEventPattern<ViewPager.PageSelectedEventArgs>(ViewPager, "PageSelected").Select(e => e.EventArgs.Position).StartWith(_storyPosition).DistinctUntilChanged().Replay(1).PermaRef();
            });

            BindingScheduler.Schedule(() =>
            {
                // WhereNotNull keeps a null list away from the adapter, whose Count would fail on
                // null.
                this.WhenAnyValue(x => x.ViewModel.Stories)
                    .WhereNotNull()
                    .ObserveOn(MainScheduler)
                    .SubscribeSafe(SetStories)
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.ViewModel.ShowsProgressIndicator)
                    .ToVisibility()
                    .ObserveOn(MainScheduler)
                    .SubscribeSafe(x =>
                    {
                        ProgressIndicator.Visibility = x;
                    })
                    .DisposeWith(disposables);
            });

        }

        /// <summary>
        /// Each new list replaces the adapter's pages and then jumps, without animation, to the
        /// position from the intent. _storyPosition is never updated on swipes, so every reload
        /// goes back to that starting page.
        /// </summary>
        private void SetStories (IList<Story> stories)
        {
            _adapter.Stories = stories;
            ViewPager.SetCurrentItem(_storyPosition, false);
        }

        /// <summary>
        /// Export lets the layout's onClick attribute call this method by name.
        /// </summary>
        [Export("OnClickCloseIcon")]
        public void OnClickCloseIcon(View view)
        {
            Finish();
        }

        View ProgressIndicator { get; set; }
        ViewPager ViewPager { get; set; }

        protected override int LayoutResId => Resource.Layout.activity_stories_slider;
    }
}
