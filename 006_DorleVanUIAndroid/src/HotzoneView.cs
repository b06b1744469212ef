/*
 * Positions a rectangular overlay inside a frame layout at its view model's rect. It either hosts
 * an icon view, in which case the area is enlarged to at least the icon size, or it briefly
 * flashes a highlight colour. OnLoadView fixes the layout, background and resting alpha.
 * OnViewModelAttached then adds the icon and accessibility label on the main scheduler and wires
 * the view-model streams on the binding scheduler. WidgetIcon is the state the two share, so every
 * icon stream skips values while it is still null. Create builds the view without an automatic
 * view model and assigns the given one.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Android.Content;
using Android.Util;
using Android.Widget;
using Java.Lang;
using Microsoft.Maui.Controls.Compatibility.Platform.Android;
using DorleVan.Shared.Services.ReactiveUI;
using DorleVan.Shared.Services.ReactiveUI.Extensions;
using DorleVan.Shared.Utils;
using DorleVan.Shared.ViewModels;
using DorleVan.UI.Android.Controls;
using DorleVan.UI.Resources;
using ReactiveUI;
using Genesis.Logging;
using DorleVan.UI.Android;
using Android.Graphics;
using Android.Views.Accessibility;
using DorleVan.UI.Services;
using Android.Views;

namespace DorleVan.UI.Android
{
	public partial class HotzoneView : FrameLayoutBase<IHotzoneViewModel>
	{
		public HotzoneView(IntPtr handle, global::Android.Runtime.JniHandleOwnership ownership)
			: base(handle, ownership)
		{ }

		HotzoneView(Context context, bool autoCreateViewModel = true)
			: base(context, autoCreateViewModel)
		{ }

		public HotzoneView(Context context, IAttributeSet attrs)
			: base(context, attrs)
		{ }

		public HotzoneView(Context context, IAttributeSet attrs, int defStyle)
			: base(context, attrs, defStyle)
		{ }

		public static HotzoneView Create(Context context, IHotzoneViewModel viewModel)
		{
			// Passing false for autoCreateViewModel makes the supplied view model the only one
			// this view uses.
			return new HotzoneView(context, false)
			{
				ViewModel = viewModel
			};
		}

		protected override void OnLoadView(CompositeDisposable disposables)
		{
			LayoutParameters = CreateLayoutParams();
			SetBackgroundColor(ColorsDictionary.ReaderWidgetHotzoneHighlighting.ToAndroid());
			// At rest the highlight colour is hidden: alpha 0 normally, or a barely visible 0.001
			// while a screen reader runs.
			Alpha = Context.IsVoiceOverRunning() ? 0.001f : 0;
			ImportantForAccessibility = ImportantForAccessibility.Yes;
		}

		private FrameLayout.LayoutParams CreateLayoutParams()
		{
			if (ViewModel.HasIcon)
			{
				// This is the minimum edge length when an icon is shown; either rect dimension
				// smaller than it is raised to it.
				var iconSizeDip = 56.ToDip(Context);
				var width = ViewModel.Rect.Width;
				var height = ViewModel.Rect.Height;
				var layoutParams = new FrameLayout.LayoutParams((int)System.Math.Max(width, iconSizeDip), (int)System.Math.Max(height, iconSizeDip));

				// Centres the enlarged area on the rect; a 20 wide rect with a 56 dip icon gives
				// an offset of 18, so the left margin moves 18 left. A rect wider than the icon is
				// not enlarged and keeps its own margin.
				var widthOffset = System.Math.Max(0, (iconSizeDip - width) / 2);
				// The same centring applies vertically, e.g. a 30 high rect gets a 13 dip upward
				// shift.
				var heightOffset = System.Math.Max(0, (iconSizeDip - height) / 2);

				layoutParams.LeftMargin = (int)(ViewModel.Rect.X - widthOffset);
				layoutParams.TopMargin = (int)(ViewModel.Rect.Y - heightOffset);

				return layoutParams;
			}
			else
			{
				// Without an icon the hotzone matches the rect exactly, e.g. a 100x40 rect at
				// (10,20) gives a 100x40 view with margins 10 and 20.
				var layoutParams = new FrameLayout.LayoutParams((int)ViewModel.Rect.Width, (int)ViewModel.Rect.Height);

				layoutParams.LeftMargin = (int)ViewModel.Rect.X;
				layoutParams.TopMargin = (int)ViewModel.Rect.Y;

				return layoutParams;
			}
		}

		protected override void OnViewModelAttached(CompositeDisposable disposables)
		{
			// Creating the icon and setting the label touch views, so they run on the main
			// scheduler.
			Scheduler.Schedule(Schedulers.MainScheduler, () =>
			{
				TryAddWidgetIconIfNeeded();
				this.SetAccessibilityLabel(GetAccessibilityLabel(ViewModel.Widget));
			});

			Schedulers.BindingScheduler.Schedule(() =>
			{
				// HasIcon is read once here, and the choice between icon streams and the plain
				// highlight stream is fixed for the life of these subscriptions.
				if (ViewModel.HasIcon)
				{
					// The null filter drops icon updates that arrive before the icon is added, or
					// when adding it failed early.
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
						.SubscribeSafe(_ =>
						{
							WidgetIcon.AnimateSonar();
						})
						.DisposeWith(disposables);
				}
				else
				{
					ViewModel.AnimateHighlightSignals
						.ObserveOn(Schedulers.MainScheduler)
						.SubscribeSafe(_ =>
						{
							AnimateHighlight();
						})
						.DisposeWith(disposables);
				}
			});
		}

		private void TryAddWidgetIconIfNeeded()
		{
			// The scheduled call can run after the view was disposed, so disposal is checked
			// before any child view is created.
			if (ViewModel.HasIcon && !IsDisposed)
			{
				TryAddWidgetIcon();
			}
		}

		private void TryAddWidgetIcon()
		{
			try
			{
				AddWidgetIcon();
			}
			catch (Java.Lang.Exception ex)
			{
				// Only Java exceptions are logged and swallowed here, leaving the hotzone without
				// a working icon; other exception types propagate.
				LoggerService.Current
					.GetLogger(nameof(HotzoneView))
					.Warn(ex, "Widget icon couldn't be added: ");
			}
		}

		private void AddWidgetIcon()
		{
			WidgetIcon = new WidgetIconView(Context);
			WidgetIcon.IconType = ViewModel.IconType;
			WidgetIcon.AnimateIn();

			AddView(WidgetIcon);
			// Once the icon exists, the hotzone becomes fully opaque with a transparent
			// background, so only the icon is visible.
			Alpha = 1;
			SetBackgroundColor(Color.Transparent);

			if (ViewModel.ShowsProgressIndicator)
			{
				// The progress animation starts 300 ms after the icon's entry animation begins.
				WidgetIcon.PostDelayed(() => { WidgetIcon.ToggleProgressAnimation(true); }, 300);
			}
		}

		private void AnimateHighlight()
		{
			// A highlight fades to 0.3 alpha over one second, then back to the resting alpha over
			// another second.
			Animate()
				.Alpha(0.3f)
				.SetDuration(1000)
				.WithEndAction(() =>
				{
					// The fade back to the resting alpha runs one second later, when the view may
					// already be disposed.
					if (!IsDisposed)
					{
						Animate()
						    .Alpha(Context.IsVoiceOverRunning() ? 0.001f : 0)
						    .SetDuration(1000);
					}
				});
		}

		/// <summary>
		/// Null until AddWidgetIcon runs on the main scheduler.
		/// </summary>
		private WidgetIconView WidgetIcon { get; set; }
	}
}
