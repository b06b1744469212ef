/*
 * Hosts one hotzone view per view model as a full-size overlay on a zoomable photo. Each non-empty
 * list of hotzone view models replaces all child views. ApplyMatrixChange mirrors the photo's
 * scale and pan onto this layer. SetSingleTaps runs the reverse mapping, turning screen taps back
 * into unscaled coordinates before passing them to the view model.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using DorleVan.Shared.Services.ReactiveUI;
using DorleVan.Shared.Services.ReactiveUI.Extensions;
using XamarinAndroidPhotoViewer;
using DorleVan.Shared.ViewModels;
using DorleVan.Shared.Utils;
using ReactiveUI;
using System.Collections.Generic;
using Genesis.Logging;

namespace DorleVan.UI.Android
{
	public class HotzonesContainerView : FrameLayoutBase<IHotzonesViewModel>
	{
		public HotzonesContainerView(IntPtr handle, global::Android.Runtime.JniHandleOwnership ownership)
			: base(handle, ownership)
		{ }

		public HotzonesContainerView(Context context, bool autoCreateViewModel)
			: base(context, autoCreateViewModel)
		{ }

		public HotzonesContainerView(Context context, IAttributeSet attrs)
			: base(context, attrs)
		{ }

		public HotzonesContainerView(Context context, IAttributeSet attrs, int defStyle)
			: base(context, attrs, defStyle)
		{ }

		protected override void OnLoadView(CompositeDisposable disposables)
		{
			LayoutParameters = new FrameLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
			// Android pivots are in pixels, so scaling happens around a point at the top-left
			// corner. That lets ApplyMatrixChange place content by translating to the rect's
			// top-left alone.
			PivotX = 0.5f;
			PivotY = 0.5f;
			// The container itself is hidden from accessibility, while each hotzone child marks
			// itself important.
			ImportantForAccessibility = ImportantForAccessibility.No;
		}

		protected override void OnViewModelAttached(CompositeDisposable disposables)
		{
			Schedulers.BindingScheduler.Schedule(() =>
			{
				this.WhenAnyValue(x => x.ViewModel.HotzoneViewModels)
					.WhereHasItems()
					.ObserveOn(Schedulers.MainScheduler)
					.SubscribeSafe(TryAddHotzoneViews)
					.DisposeWith(disposables);
			});
		}

		private void TryAddHotzoneViews(IList<IHotzoneViewModel> hotzoneViewModels)
		{
			try
			{
				AddHotzoneViews(hotzoneViewModels);
			}
			catch (Exception ex)
			{
				LoggerService.GetLogger(nameof(HotzonesContainerView))
					.Warn(ex, "Exception caught when adding hotzones: ");
			}
		}

		private void AddHotzoneViews(IEnumerable<IHotzoneViewModel> hotzoneViewModels)
		{
			// Clearing first keeps a repeated or changed list from stacking duplicate hotzones.
			RemoveAllViews();
			hotzoneViewModels
				.ForEach((_, x) => AddView(HotzoneView.Create(Context, x)));
		}

		public void ApplyMatrixChange(PhotoViewAttacher.MatrixChangedEventArgs args)
		{
			ScaleX = args.Scale;
			ScaleY = args.Scale;
			TranslationX = args.Rect.Left;
			TranslationY = args.Rect.Top;
		}

		public IDisposable SetSingleTaps(IObservable<EventPattern<PhotoViewAttacher.TappedEventArgs>> singleTaps)
		{
			// Taps are mapped back through the current transform, e.g. a tap at (250,140) with
			// translation (50,40) and scale 2 becomes (100,50). Publish().RefCount() shares one
			// underlying tap subscription among all subscribers.
			return ViewModel.SetTappedCenter(
				singleTaps.Select(x => x.EventArgs)
					.Select(p => new System.Drawing.PointF((p.X - TranslationX) / ScaleX, (p.Y - TranslationY) / ScaleY))
					.Publish().RefCount());
		}
	}
}
