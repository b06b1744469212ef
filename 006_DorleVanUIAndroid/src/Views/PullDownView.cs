/*
 * A reader navigation bar that inflates its layout and shows kiosk, jump-back and content-feed
 * buttons plus an actions drop-down with bookmark and share items. CreateViewModel builds the view
 * model from Cover and OpenedFrom. OnLoadView finds the child views, sets their texts, colors,
 * status-bar padding and accessibility hints. OnViewModelAttached binds view-model flags to icons,
 * labels and visibilities. OnViewModelActivated hooks clicks and commands. The child view
 * properties filled by InitViews are shared state that every later step dereferences.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;

using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

using Genesis.Logging;

using DorleVan.Shared.Models.Covers;
using DorleVan.Shared.Services.Analytics;
using DorleVan.Shared.Services.Bookmarks;
using DorleVan.Shared.Services.Navigation;
using DorleVan.Shared.Services.NetworkState;
using DorleVan.Shared.Services.Sharing;
using DorleVan.Shared.Services.UserInteraction;
using DorleVan.Shared.Utils;
using DorleVan.Shared.ViewModels;
using DorleVan.UI.Android.Controls;
using DorleVan.UI.Android.ViewUtils;
using DorleVan.UI.Resources;
using DorleVan.Shared.Repositories;
using DorleVan.Utility;

using ReactiveUI;
using System.Reactive.Disposables;

using Translation = DorleVan.Shared.Translations;

namespace DorleVan.UI.Android.Views
{
	public class PullDownView : RelativeLayoutBase<IPullDownViewModel>
	{
		/// <summary>
		/// The JNI handle constructor does not call Initialize, so no layout is inflated on this
		/// path.
		/// </summary>
		public PullDownView(IntPtr handle, JniHandleOwnership ownership) : base(handle, ownership)
		{
		}

		public PullDownView(Context context) : base(context, true)
		{
			Initialize(context);
		}

		public PullDownView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Initialize(context);
		}

		public PullDownView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
			Initialize(context);
		}

		private void Initialize(Context context)
		{
			// Passing this as the root attaches the layout's children to this view, which the
			// FindViewById lookups in InitViews and InitColors depend on.
			Inflate(context, Resource.Layout.component_pull_down_view, this);
		}

		protected override IPullDownViewModel CreateViewModel()
		{
			// The Perf scope is disposed when the using block exits, so it covers only the view
			// model construction.
			using (LoggerService.Current.GetLogger(GetType()).Perf($"Create {typeof(PullDownViewModel).FullName}"))
			{
				// Cover and OpenedFrom are read here, so values assigned after the view model is
				// created do not reach it; every service argument is passed as null, with the
				// casts selecting the parameter types.
				return new PullDownViewModel(Cover, OpenedFrom, null as IAnalyticsService, null as IBookmarksService, null as INavigationService, null as INetworkStateService, null as ISharingService, null as IUserInteractionService, null as IAppSettingsRepository, null as ICoversRepository, null as IEditionsRepository, null as IWidgetsRepository, null as IScheduler);
			}
		}

		protected override void OnLoadView(CompositeDisposable disposables)
		{
			// InitViews must run first because the following steps dereference the properties it
			// fills.
			InitViews();
			InitTexts();
			InitColors(disposables);
			InitStatusBarPadding();
			SetupAccessibilityIfNeeded();
		}

		private void InitViews()
		{
			KioskButton = FindViewById<IconTextButton>(Resource.Id.ComponentPullDownView_KioskButton);
			JumpBackButton = FindViewById<IconTextButton>(Resource.Id.ComponentPullDownView_JumpBackButton);
			ContentFeedButton = FindViewById<IconTextButton>(Resource.Id.ComponentPullDownView_ContentFeedButton);

			ActionsButton = FindViewById<IconTextButton>(Resource.Id.ComponentPullDownView_ActionsButton);
			ActionsDropDownContainer = FindViewById(Resource.Id.ComponentPullDownView_ActionsDropDownContainer);
			ActionsDropDownStack = FindViewById(Resource.Id.ComponentPullDownView_ActionsDropDownStack);
			ActionsItemBookmark = FindViewById(Resource.Id.ComponentPullDownView_ActionsDropDownStackItem_Bookmark);
			ActionsItemBookmarkIcon = FindViewById<IconView>(Resource.Id.ComponentPullDownView_ActionsDropDownStackItem_BookmarkIcon);
			ActionsItemBookmarkLabel = FindViewById<TextView>(Resource.Id.ComponentPullDownView_ActionsDropDownStackItem_BookmarkLabel);
			ActionsItemBookmarkDivider = FindViewById(Resource.Id.ComponentPullDownView_ActionsDropDownStackItem_BookmarkDivider);
			ActionsItemSharePage = FindViewById(Resource.Id.ComponentPullDownView_ActionsDropDownStackItem_Share);
			ActionsItemSharePageLabel = FindViewById<TextView>(Resource.Id.ComponentPullDownView_ActionsDropDownStackItem_ShareLabel);
		}

		private void InitTexts()
		{
			KioskButton.Text = Translation.button_text_reader_navigation_back;
			JumpBackButton.Text = Translation.button_text_reader_navigation_jump_back;
			ContentFeedButton.Text = Translation.button_text_reader_navigation_go_to_contents;
			ActionsButton.Text = Translation.button_text_content_actions;
			ActionsItemSharePageLabel.Text = Translation.button_text_reader_navigation_share_page;
		}

		private void InitColors(CompositeDisposable disposables)
		{
			// StartWith makes the block run once immediately with the current colors and again on
			// each change signal; ObserveOn moves the view updates onto the main scheduler, and
			// the subscription ends with the load disposables.
			ColorsDictionary.ColorChangedSignals.StartWith(System.Reactive.Unit.Default).ObserveOn(Schedulers.MainScheduler).SubscribeSafe(_ =>
			{
				var toolbarButtonSelector = ViewUtils.ColorSelectors.ReaderToolbarButton;
				var toolbarColor = ColorsDictionary.ReaderNavigationToolbarIcon;
				var toolbarBgColor = ColorsDictionary.ReaderNavigationBackground;

				KioskButton.IconTextColor = toolbarButtonSelector;
				JumpBackButton.IconTextColor = toolbarButtonSelector;
				ContentFeedButton.IconTextColor = toolbarButtonSelector;
				ActionsButton.IconTextColor = toolbarButtonSelector;

				ActionsDropDownStack.SetBackgroundColor(toolbarBgColor);
				ActionsItemBookmarkDivider.SetBackgroundColor(toolbarColor);
				ActionsItemBookmarkIcon.SetTintColor(toolbarColor);
				ActionsItemBookmarkLabel.SetTextColor(toolbarColor);
				// The share divider, icon and label are looked up by id on every color change
				// instead of being kept in properties.
				FindViewById(Resource.Id.ComponentPullDownView_ActionsDropDownStackItem_ShareDivider).SetBackgroundColor(toolbarBgColor);
				FindViewById<IconView>(Resource.Id.ComponentPullDownView_ActionsDropDownStackItem_ShareIcon).SetTintColor(toolbarColor);
				FindViewById<TextView>(Resource.Id.ComponentPullDownView_ActionsDropDownStackItem_ShareLabel).SetTextColor(toolbarColor);
			}).DisposeWith(disposables);
		}

		private void InitStatusBarPadding()
		{
			// The status bar height is added as top padding to each of the four buttons so their
			// content starts below the status bar.
			var statusBarHeight = UiUtils.GetStatusBarHeight(Context, 63);

			KioskButton.SetPaddingTop(statusBarHeight);
			JumpBackButton.SetPaddingTop(statusBarHeight);
			ContentFeedButton.SetPaddingTop(statusBarHeight);
			ActionsButton.SetPaddingTop(statusBarHeight);
		}

		private void SetupAccessibilityIfNeeded()
		{
			// The check runs once at load, so the hints are set only if a screen reader is already
			// active then.
			if (Context.IsVoiceOverRunning())
			{
				KioskButton.SetAccessibilityHint(Translation.acc_hint_back_to_kiosk);
				JumpBackButton.SetAccessibilityHint(Translation.acc_hint_jump_back);
				ContentFeedButton.SetAccessibilityHint(Translation.acc_hint_go_to_contents);
				ActionsButton.SetAccessibilityHint(Translation.acc_hint_actions);
			}
		}

		/// <summary>
		/// Shared by the actions button and the container, so tapping the container area outside
		/// the stack also closes an open drop-down.
		/// </summary>
		private void OnClickToggleActionsDropDown(object sender, EventArgs e)
		{
			if (ActionsDropDownContainer.Visibility == ViewStates.Visible)
			{
				AnimateActionsDropDownOut();
			}
			else
			{
				AnimateActionsDropDownIn();
			}
		}

		/// <summary>
		/// The stack fades and shrinks to 70% over 150 ms; only in the end action is the elevation
		/// lowered to 3dp and the container hidden, so it stays visible while the animation plays.
		/// </summary>
		private void AnimateActionsDropDownOut()
		{
			ActionsDropDownStack.Animate()
								.SetDuration(150)
								.Alpha(0)
								.ScaleX(0.7f)
								.ScaleY(0.7f)
								.WithEndAction(() =>
								{
									TranslationZ = 3.ToDip(Context);
									ActionsDropDownContainer.Visibility = ViewStates.Gone;
								});
		}

		private void AnimateActionsDropDownIn()
		{
			// Elevation is raised to 4dp before the container is shown, so the drop-down draws
			// above views with lower elevation.
			TranslationZ = 4.ToDip(Context);
			ActionsDropDownContainer.Visibility = ViewStates.Visible;

			// Resetting alpha and scale first makes every opening start from the same collapsed
			// state, even after an interrupted close.
			ActionsDropDownStack.Alpha = 0;
			ActionsDropDownStack.ScaleX = 0.7f;
			ActionsDropDownStack.ScaleY = 0.7f;
			ActionsDropDownStack.Animate()
								.SetDuration(150)
								.Alpha(1)
								.ScaleX(1)
								.ScaleY(1);
		}

		protected override void OnViewModelAttached(CompositeDisposable disposables)
		{
			// The UI test label is added on the main scheduler, while the bindings are built on
			// the binding scheduler and marshal their view updates back to the main scheduler.
			Schedulers.MainScheduler.Schedule(() => AddUITestViewIfNeeded(disposables));
			Schedulers.BindingScheduler.Schedule(() =>
			{
				// Every value updates the bookmark icon, label and hint; Skip(1) keeps the initial
				// value from being announced, so only later changes are spoken. The icon step is
				// skipped when Context is null.
				this.WhenAnyValue(x => x.ViewModel.IsBookmarkActive)
					.ObserveOn(Schedulers.MainScheduler)
					.DoWhere(_ => Context != null, x => ActionsItemBookmarkIcon.Icon = Context.GetString(x ? Resource.String.icon_bookmark_current : Resource.String.icon_bookmark))
					.Do(x => ActionsItemBookmarkLabel.Text = x ? Translation.button_text_reader_navigation_delete_bookmark : Translation.button_text_reader_navigation_add_bookmark)
					.Do(x => ActionsItemBookmark.SetAccessibilityHint($"{Translation.acc_hint_toggle_bookmark}, {(x ? Translation.acc_tip_bookmark_is_set : Translation.acc_tip_bookmark_is_not_set)}"))
					.Skip(1)
					.Do(x => ActionsItemBookmark.AnnounceForAccessibility(x ? Translation.acc_tip_bookmark_is_set : Translation.acc_tip_bookmark_is_not_set))
					.SubscribeSafe()
					.DisposeWith(disposables);
				// Each flag is turned into a visibility by ToVisibility and applied to its button
				// on the main scheduler.
				this.WhenAnyValue(x => x.ViewModel.ShowsJumpBackButton)
					.ToVisibility(ViewStates.Gone)
					.ObserveOn(Schedulers.MainScheduler)
					.SubscribeSafe(x => JumpBackButton.Visibility = x)
					.DisposeWith(disposables);
				this.WhenAnyValue(x => x.ViewModel.ShowsContentFeedButton)
					.ToVisibility(ViewStates.Gone)
					.ObserveOn(Schedulers.MainScheduler)
					.SubscribeSafe(x => ContentFeedButton.Visibility = x)
					.DisposeWith(disposables);
				// Both flags are combined so HandleActionsVisibilities always receives a matching
				// pair whenever either one changes.
				this.WhenAnyValue(x => x.ViewModel.ShowsBookmarkButton, x => x.ViewModel.ShowsSharePageButton, Tuple.Create)
					.ObserveOn(Schedulers.MainScheduler)
					.SubscribeSafe(x => HandleActionsVisibilities(x.Item1, x.Item2))
					.DisposeWith(disposables);
				// Running either the share or the bookmark command closes the drop-down if it is
				// open; ToSignal lets the bookmark command's results merge with the share stream.
				this.WhenAnyObservable(x => x.ViewModel.ShareCurrentPageCommand)
					.Merge(this.WhenAnyObservable(x => x.ViewModel.ToggleBookmarkOfCurrentPageCommand).ToSignal())
					.ObserveOn(Schedulers.MainScheduler)
					.DoWhere(x => ActionsDropDownContainer.Visibility == ViewStates.Visible, x => AnimateActionsDropDownOut())
					.SubscribeSafe()
					.DisposeWith(disposables);
			});
		}

		private void AddUITestViewIfNeeded(CompositeDisposable disposable)
		{
			// Only during UI tests, a label is added that shows the current page position as text.
			if (TestHelper.IsUITestRunning)
			{
				var label = new TextView(Context);
				label.SetPadding(100);
				AddView(label);
				this.WhenAnyValue(x => x.ViewModel.CurrentPage.Position)
					.Select(position => position.ToString())
					.SubscribeOn(Schedulers.BindingScheduler)
					.ObserveOn(Schedulers.MainScheduler)
					.Subscribe(x => label.Text = x)
					.DisposeWith(disposable);
			}
		}

		/// <summary>
		/// For example, bookmark shown and share hidden gives a visible bookmark item, hidden share
		/// item and divider, and a visible actions button; with both hidden the actions button
		/// disappears too.
		/// </summary>
		private void HandleActionsVisibilities(bool showsBookmarkButton, bool showsSharePageButton)
		{
			// The divider is shown only when both items are shown, and the actions button whenever
			// at least one is shown.
			ActionsItemBookmark.Visibility = showsBookmarkButton ? ViewStates.Visible : ViewStates.Gone;
			ActionsItemSharePage.Visibility = showsSharePageButton ? ViewStates.Visible : ViewStates.Gone;

			ActionsItemBookmarkDivider.Visibility = showsBookmarkButton && showsSharePageButton ? ViewStates.Visible : ViewStates.Gone;

			ActionsButton.Visibility = showsBookmarkButton || showsSharePageButton ? ViewStates.Visible : ViewStates.Gone;
		}

		protected override void OnViewModelActivated(CompositeDisposable disposables)
		{
			// Click handlers and command bindings are attached on the main scheduler and removed
			// when the activation disposables are disposed.
			Schedulers.MainScheduler.Schedule(() =>
			{
				// Both registrations use the same toggle handler, so the button opens and closes
				// the drop-down and the container closes it.
				ActionsButton.DisposableEvents("Click", new EventHandler<EventArgs>(OnClickToggleActionsDropDown)).DisposeWith(disposables);
				ActionsDropDownContainer.DisposableEvents("Click", new EventHandler<EventArgs>(OnClickToggleActionsDropDown)).DisposeWith(disposables);

				this.BindCommand(ViewModel, x => x.NavigateBackToKioskCommand, x => x.KioskButton).DisposeWith(disposables);
				this.BindCommand(ViewModel, x => x.HandleJumpBackCommand, x => x.JumpBackButton).DisposeWith(disposables);
				this.BindCommand(ViewModel, x => x.NavigateToContentFeedViewCommand, x => x.ContentFeedButton).DisposeWith(disposables);
				// The bookmark and share items trigger the same commands whose execution closes
				// the drop-down through the merge in OnViewModelAttached.
				this.BindCommand(ViewModel, x => x.ToggleBookmarkOfCurrentPageCommand, x => x.ActionsItemBookmark).DisposeWith(disposables);
				this.BindCommand(ViewModel, x => x.ShareCurrentPageCommand, x => x.ActionsItemSharePage).DisposeWith(disposables);
			});
		}

		/// <summary>
		/// Read by CreateViewModel, so it must be assigned before the view model is created.
		/// </summary>
		public Cover Cover { get; set; }

		public string OpenedFrom { get; set; }

		IconTextButton KioskButton { get; set; }

		IconTextButton JumpBackButton { get; set; }

		IconTextButton ContentFeedButton { get; set; }

		IconTextButton ActionsButton { get; set; }

		View ActionsDropDownContainer { get; set; }

		View ActionsDropDownStack { get; set; }

		View ActionsItemBookmark { get; set; }

		View ActionsItemSharePage { get; set; }

		IconView ActionsItemBookmarkIcon { get; set; }

		TextView ActionsItemBookmarkLabel { get; set; }

		TextView ActionsItemSharePageLabel { get; set; }

		View ActionsItemBookmarkDivider { get; set; }
	}
}
