/*
 * Overlays the reader's page with one HotzoneView per hotzone view model, kept in step with the
 * photo viewer's zoom and pan. Each non-empty list from the view model clears the children and
 * rebuilds them on the main thread. ApplyMatrixChange copies the viewer's scale and offset onto
 * this layer. SetSingleTaps applies the inverse mapping so that taps reach the view model in
 * unscaled content coordinates.
 */
using System;
using System.Drawing;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using DorleVan.Contracts.ViewModels;
using DorleVan.UI.Utils;
using ReactiveUI;
using XamarinAndroidPhotoViewer.PhotoViewAttacher;

namespace DorleVan.UI.Droid
{
	public class HotzonesContainerView : FrameLayoutBase<IHotzonesViewModel>
	{
		public HotzonesContainerView(IntPtr handle, Android.Runtime.JniHandleOwnership ownership)
			: base(handle, ownership)
		{
		}

		public HotzonesContainerView(Context context, bool autoCreateViewModel)
			: base(context, autoCreateViewModel)
		{
		}

		public HotzonesContainerView(Context context, IAttributeSet attrs)
			: base(context, attrs)
		{
		}

		public HotzonesContainerView(Context context, IAttributeSet attrs, int defStyle)
			: base(context, attrs, defStyle)
		{
		}

		protected override void OnLoadView(CompositeDisposable disposables)
		{
			LayoutParameters = new FrameLayout.LayoutParams(FrameLayout.LayoutParams.MatchParent, FrameLayout.LayoutParams.MatchParent);
			// Android pivots are in pixels, so scaling is effectively about the top-left corner,
			// which lets ApplyMatrixChange place that corner at the displayed rect's top-left.
			PivotX = 0.5f;
			PivotY = 0.5f;
			ImportantForAccessibility = ImportantForAccessibility.No;
		}
		
		protected override void OnViewModelAttached(CompositeDisposable disposables)
		{
			// The subscription runs on the binding scheduler, and view changes are marshalled back
			// to the main scheduler.
			Schedulers.BindingScheduler.Schedule(() => this.WhenAnyValue(x => x.ViewModel.HotzoneViewModels)
				.WhereHasItems()
				.ObserveOn(Schedulers.MainScheduler)
				.SubscribeSafe(TryAddHotzoneViews)
				.DisposeWith(disposables));
		}
		
		void TryAddHotzoneViews(System.Collections.Generic.IList<IHotzoneViewModel> hotzoneViewModels)
		{
			try
			{
				AddHotzoneViews(hotzoneViewModels);
			}
			catch (Exception)
			{
				// View no longer existing on main thread
			}
		}

		void AddHotzoneViews(System.Collections.Generic.IEnumerable<IHotzoneViewModel> hotzoneViewModels)
		{
			// Each new list replaces every earlier hotzone view instead of adding to it.
			RemoveAllViews();
			hotzoneViewModels.ForEach((_, x) => AddView(HotzoneView.Create(Context, x)));
		}

		public void ApplyMatrixChange(PhotoViewAttacher.MatrixChangedEventArgs args)
		{
			// The same factor is used on both axes, so the overlay scales uniformly with the
			// photo.
			ScaleX = args.Scale;
			ScaleY = args.Scale;
			TranslationX = args.Rect.Left;
			TranslationY = args.Rect.Top;
		}

		/// <summary>
		/// Undoes ApplyMatrixChange: with scale 2 and translation (100,50), a tap at (300,250) maps
		/// to (100,100). Publish().RefCount() lets subscribers share one upstream subscription, and
		/// the returned disposable comes from the view model.
		/// </summary>
		public IDisposable SetSingleTaps(IObservable<System.Reactive.EventPattern<PhotoViewAttacher.TappedEventArgs>> singleTaps) =>
			ViewModel.SetTappedCenter(singleTaps
				.Select(x => x.EventArgs)
				.Select((p) => new PointF((p.X - TranslationX) / ScaleX, (p.Y - TranslationY) / ScaleY))
				.Publish()
				.RefCount());
	}
}
