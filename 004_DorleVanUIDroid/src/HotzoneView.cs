/*
 * Draws one tappable reader hotzone, positioned from its view model's rectangle, either as an icon
 * or as an invisible area that briefly flashes. OnLoadView sets its size, position and resting
 * transparency. OnViewModelAttached adds the icon and accessibility label on the main scheduler,
 * and it wires view model changes on the binding scheduler. Because these two scheduled actions
 * are independent, every icon binding skips values that arrive while no icon exists.
 */
using System;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using DorleVan.Contracts.ViewModels;
using DorleVan.UI.Droid.Controls;
using DorleVan.UI.Resources;
using DorleVan.UI.Utils;
using ReactiveUI;
using Xamarin.Forms.Platform.Android;
using Math = System.Math;
using WidgetIconView = DorleVan.UI.Droid.Controls.WidgetIconView;

namespace DorleVan.UI.Droid
{
	public partial class HotzoneView : FrameLayoutBase<IHotzoneViewModel>
	{
		public HotzoneView(IntPtr handle, Android.Runtime.JniHandleOwnership ownership)
			: base(handle, ownership)
		{
		}

		/// <summary>
		/// Private so that outside code uses Create, which turns off automatic view model creation
		/// and supplies the view model itself.
		/// </summary>
		HotzoneView(Context context, bool autoCreateViewModel = true)
			: base(context, autoCreateViewModel)
		{
		}

		public HotzoneView(Context context, IAttributeSet attrs)
			: base(context, attrs)
		{
		}

		public HotzoneView(Context context, IAttributeSet attrs, int defStyle)
			: base(context, attrs, defStyle)
		{
		}
		
		public static HotzoneView Create(Context context, IHotzoneViewModel viewModel)
		{
			return new HotzoneView(context, false)
			{
				ViewModel = viewModel,
			};
		}
		
		protected override void OnLoadView(System.Reactive.Disposables.CompositeDisposable disposables)
		{
			// Layout depends on ViewModel, so a view model must already be set when the view
			// loads.
			LayoutParameters = CreateLayoutParams();
			// This highlight colour only shows while AnimateHighlight raises alpha; at rest the
			// view is transparent.
			SetBackgroundColor(ColorsDictionary.ReaderWidgetHotzoneHighlighting.ToAndroid());
			Alpha = Context.IsVoiceOverRunning() ? 0.001f : 0;
			ImportantForAccessibility = ImportantForAccessibility.Yes;
		}
		
		FrameLayout.LayoutParams CreateLayoutParams()
		{
			// Icon hotzones grow to at least 56 dip on each side and stay centred on the original
			// rectangle. Example with 56 dip as 56 px: a 40x80 rect at (100,200) becomes 56x80,
			// widthDifference (56-40)/2 = 8, heightDifference 0, margins (92,200).
			if (ViewModel.HasIcon)
			{
				// Enlarge touch rect
				var minSize = 56.ToDip(Context);
				var width = ViewModel.Rect.Width;
				var height = ViewModel.Rect.Height;
				var layoutParams = new FrameLayout.LayoutParams((int) Math.Max(width, minSize), (int) Math.Max(height, minSize));
				
				var widthDifference = Math.Max(minSize - width, 0) / 2;
				var heightDifference = Math.Max(minSize - height, 0) / 2;
				layoutParams.LeftMargin = (int)(ViewModel.Rect.X - widthDifference);
				layoutParams.TopMargin = (int)(ViewModel.Rect.Y - heightDifference);
				return layoutParams;
			}
			
			// Without an icon the view covers exactly the view model's rectangle, truncated to
			// whole pixels.
			var layoutParamsWithoutIcon = new FrameLayout.LayoutParams((int) ViewModel.Rect.Width, (int) ViewModel.Rect.Height);
			layoutParamsWithoutIcon.LeftMargin = (int) ViewModel.Rect.X;
			layoutParamsWithoutIcon.TopMargin = (int) ViewModel.Rect.Y;
			return layoutParamsWithoutIcon;
		}
		
		protected override void OnViewModelAttached(System.Reactive.Disposables.CompositeDisposable disposables)
		{
			// The icon must be added on the main thread; failures are swallowed in
			// TryAddWidgetIcon.
			Schedulers.MainScheduler.Schedule(() =>
			{
				TryAddWidgetIconIfNeeded();
				this.SetAccessibilityLabel(GetAccessibilityLabel(ViewModel.Widget));
			});
			
			Schedulers.BindingScheduler.Schedule(() =>
			{
				if (ViewModel.HasIcon)
				{
					// The icon may not exist yet when these fire, so values are dropped until it
					// does. AddWidgetIcon reads the current IconType and ShowsProgressIndicator
					// itself, so earlier values are not lost.
					this.WhenAnyValue(x => x.ViewModel.IconType)
						.Where(_ => WidgetIcon != null)
						.ObserveOn(Schedulers.MainScheduler)
						.SubscribeSafe(x => WidgetIcon.IconType = x)
						.DisposeWith(disposables);
					
					this.WhenAnyValue(x => x.ViewModel.ShowsProgressIndicator)
						.Where(_ => WidgetIcon != null)
						.ObserveOn(Schedulers.MainScheduler)
						.SubscribeSafe(x => WidgetIcon.ToggleProgressAnimation(x))
						.DisposeWith(disposables);
					
					ViewModel.AnimateHighlightSignals
						.Where(_ => WidgetIcon != null)
						.ObserveOn(Schedulers.MainScheduler)
						.SubscribeSafe(_ => WidgetIcon.AnimateSonar())
						.DisposeWith(disposables);
					
					return;
				}
				
				// Non-icon hotzones answer each highlight signal with a fade in and out.
				ViewModel.AnimateHighlightSignals
					.ObserveOn(Schedulers.MainScheduler)
					.SubscribeSafe(_ => AnimateHighlight())
					.DisposeWith(disposables);
			});
		}

		/// <summary>
		/// The IsDisposed check avoids adding children to a view that has already been torn down.
		/// </summary>
		void TryAddWidgetIconIfNeeded()
		{
			if (ViewModel.HasIcon && !IsDisposed)
			{
				TryAddWidgetIcon();
			}
		}

		void TryAddWidgetIcon()
		{
			try
			{
				AddWidgetIcon();
			}
			catch (Java.Lang.Exception)
			{
				// View no longer existing on main thread
			}
		}

		void AddWidgetIcon()
		{
			WidgetIcon = new WidgetIconView(Context);
			WidgetIcon.IconType = ViewModel.IconType;
			WidgetIcon.AnimateIn();
			AddView(WidgetIcon);
			// Once an icon is shown, the whole view becomes visible and drops its highlight
			// background, so only the icon appears.
			Alpha = 1;
			SetBackgroundColor(Android.Graphics.Color.Transparent);
			if (ViewModel.ShowsProgressIndicator)
			{
				// Wait for WidgetIcon to animate in
				WidgetIcon.PostDelayed(() => WidgetIcon.ToggleProgressAnimation(true), 300);
			}
		}

		void AnimateHighlight()
		{
			// Fades to 0.3 over one second and then back to the resting alpha over one second; the
			// second step is skipped if the view was disposed in between.
			Animate()
				.Alpha(0.3f)
				.SetDuration(1000)
				.WithEndAction(() =>
				{
					if (!IsDisposed)
					{
						Animate().Alpha(Context.IsVoiceOverRunning() ? 0.001f : 0).SetDuration(1000);
					}
				});
		}

		/// <summary>
		/// Stays null when the view model has no icon or when adding the icon failed.
		/// </summary>
		WidgetIconView WidgetIcon { get; set; }
	}
}
