/*
 * A modal activity base that slides in with its own animation and reads where it was opened from.
 * It sets up a toolbar whose Home button closes it, and keeps the kiosk colors in step with
 * color-change signals. When the view loads, it also queues a layout step. That step caps the
 * content width to the screen's shorter side on non-phone screens and adds a top padding scaled to
 * the screen.
 */
using System;
using AndroidX.AppCompat.App;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.Widget;
using Genesis.Logging;
using DorleVan.UI.Android.ViewUtils;
using DorleVan.UI.Resources;
using ReactiveUI;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DorleVan.Shared.Utils;
using Microsoft.Maui.Controls.Compatibility.Platform.Android;

namespace DorleVan.UI.Android
{
	public abstract class ModalActivityBase<TViewModel> : ActivityBase<TViewModel> where TViewModel : class, IDisposable, IActivatableViewModel
	{
		#region Fields

		private Toolbar _toolbar;

		#endregion

		protected ModalActivityBase() { }
		protected ModalActivityBase(IntPtr handle, global::Android.Runtime.JniHandleOwnership ownership) : base(handle, ownership) { }

		#region Override Methods

		protected override void OnCreate(Bundle savedInstanceState)
		{
			// Runs before base.OnCreate, so OpenedFrom is already set for anything the base
			// creation step calls.
			InitArgumentsIfNeeded();

			// The entering screen uses present_modal; the outgoing screen uses no_animation.
			OverridePendingTransition (Resource.Animation.present_modal, Resource.Animation.no_animation);

			base.OnCreate (savedInstanceState);
		}

		private void InitArgumentsIfNeeded()
		{
			var arguments = Intent.Extras;

			if (arguments != null)
			{
				InitArguments(arguments);
			}
		}

		private void InitArguments(Bundle arguments)
		{
			OpenedFrom = arguments.GetString("intent_key_opened_from");
		}

		protected override void ApplyScreenOrientation()
		{
			this.ApplyKioskScreenOrientation();
		}

		protected override void OnLoadView(CompositeDisposable disposables)
		{
			InitToolbar();

			InitColors(disposables);

			TryInitMaxLayoutWidthAndTopPadding();
		}

		private void InitToolbar()
		{
			_toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
			_toolbar?.SetTitleTextAppearance(this, Resource.Style.ActionBarTitleStyle);

			SetSupportActionBar(_toolbar);

			SupportActionBar.SetDisplayHomeAsUpEnabled(true);
			SupportActionBar.SetHomeButtonEnabled(true);
		}

		private void InitColors(CompositeDisposable disposables)
		{
			// StartWith applies the colors at once. Later color signals reapply them on the main
			// scheduler until the bag is disposed.
			ColorsDictionary.ColorChangedSignals.StartWith(Unit.Default).ObserveOn(Schedulers.MainScheduler).SubscribeSafe(_ =>
			{
				var toolbarIconTintColor = ColorsDictionary.KioskHeaderIcons.ToAndroid();

				FindViewById(Resource.Id.kiosk_root)?.SetBackgroundColor(ColorsDictionary.KioskBackground);
				FindViewById(Resource.Id.toolbar_root)?.SetBackgroundColor(ColorsDictionary.KioskHeaderBackground);

				_toolbar.SetTitleTextColor ((int)toolbarIconTintColor);
				_toolbar.NavigationIcon?.SetTint ((int)toolbarIconTintColor);

				this.SetNavigationBarColor(ColorsDictionary.StatusBar);
				this.SetStatusBarColor(ColorsDictionary.StatusBar);
			}).DisposeWith(disposables);
		}

		private void TryInitMaxLayoutWidthAndTopPadding()
		{
			var view = FindViewById(Resource.Id.kiosk_activity_content);
			// Posting defers the size work to a later pass of the view's message queue instead of
			// running it inside the load step.
			view.Post(() => TryInitMaxLayoutWidthAndTopPadding(view));
		}

		private void TryInitMaxLayoutWidthAndTopPadding(View view)
		{
			try
			{
				InitMaxLayoutWidthAndTopPadding(view);
			}
			catch (Exception ex)
			{
				LoggerService.Current.GetLogger(typeof(ModalActivityBase<TViewModel>)).Warn(ex, "Exception caught in InitMaxLayoutWidthAndTopPadding(): ");
			}
		}

		private void InitMaxLayoutWidthAndTopPadding(View view)
		{
			var maxLayoutWidth = GetMaxLayoutWidth();
			// Example: a 1920x1200 tablet gives a cap of 1200, so 1920-wide content is narrowed to
			// 1200. Phone screens are never narrowed, but every screen gets the top padding below.
			if (view.GetMeasuredWidth() > maxLayoutWidth || view.Width > maxLayoutWidth)
			{
				if (!UiUtils.IsPhoneScreen(this))
				{
					view.LayoutParameters.Width = maxLayoutWidth;
					view.RequestLayout();
				}
			}
			
			view.SetPadding(view.PaddingLeft, GetLayoutTopPadding(), view.PaddingRight, view.PaddingBottom);
		}

		private int GetLayoutTopPadding()
		{
			var displayMetrics = Resources.DisplayMetrics;

			if (UiUtils.IsPhoneScreen(this))
			{
				// Phones get a fixed 32 dp, for example 96 px at density 3. Other screens get 15%
				// of the height in portrait or 10% in landscape, for example 288 px on a 1920 px
				// tall portrait screen.
				return (int)(displayMetrics.Density * 32);
			}
			
			return (int)(displayMetrics.HeightPixels * (UiUtils.IsDeviceInPortrait(this) ? 0.15f : 0.1f));
		}

		private int GetMaxLayoutWidth()
		{
			var displayMetrics = Resources.DisplayMetrics;
			// Taking the shorter side keeps the cap the same in both orientations.
			return Math.Min(displayMetrics.WidthPixels, displayMetrics.HeightPixels);
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			if (item.ItemId == global::Android.Resource.Id.Home)
			{
				// The up button closes the activity. The base handler still runs, and its result
				// is returned.
				Finish ();
			}
				
			return base.OnOptionsItemSelected (item);
		}

		#endregion

		#region Properties

		protected string OpenedFrom { get; private set; }

		#endregion
	}
}
