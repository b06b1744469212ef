/*
 * A fragment that shows one image widget in a zoomable PhotoView. InstantiateWithWidget stores the
 * widget as JSON in the fragment arguments, and CreateViewModel reads it back. The image comes
 * either from a decrypted stream, loaded through FFImageLoading, or from a remote URL, loaded
 * through Glide without disk caching. Both sources feed one stream that fades the result in. A
 * single tap applies the current edition page index and then finishes the host activity with the
 * ImageTapped result. A view-model interaction can also show a help overlay over the whole
 * activity.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using Bumptech.Glide;
using FFImageLoading;
using FFImageLoading.Maui;
using Genesis.Logging;
using Java.Lang;
using Microsoft.Maui.Controls.Compatibility.Platform.Android;
using Newtonsoft.Json;
using DorleVan.Shared.Models;
using DorleVan.Shared.Models.Editions.Widgets;
using DorleVan.Shared.Services.ReactiveUI;
using DorleVan.Shared.Services.ReactiveUI.Extensions;
using DorleVan.Shared.Utils;
using DorleVan.Shared.Utils.Extensions;
using DorleVan.Shared.ViewModels;
using DorleVan.UI.Android.Controls;
using DorleVan.UI.Android.ViewUtils;
using DorleVan.Utility.ReactiveUI;
using XamarinAndroidPhotoViewer;
using ReactiveUI;
using DorleVan.UI.Services;
using Translations = DorleVan.Shared.Translations;
using ResourcesDictionary = DorleVan.UI.Resources.ColorsDictionary;
using Android.Content.Res;
using Bumptech.Glide.Load.Engine;
using Bumptech.Glide.Request;
using AndroidX.Fragment.App;

namespace DorleVan.UI.Android
{
	public class ImageFragment : FragmentBase<IImageViewModel>
	{
		const string BundleKeyWidget = "bundle_key_widget";

		private PhotoView ImageView { get; set; }
		private ProgressBar ProgressIndicator { get; set; }

		public static ImageFragment InstantiateWithWidget(Context context, Widget widget)
		{
			// Instantiating by Java class name uses the parameterless constructor, so the argument
			// bundle is the only way the widget reaches the new fragment.
			var f = (ImageFragment)Fragment.Instantiate(context, Class.FromType(typeof(ImageFragment)).Name);

			var args = new Bundle();
			args.PutString(BundleKeyWidget, JsonConvert.SerializeObject(widget));

			f.Arguments = args;
			return f;
		}

		public ImageFragment()
		{ }

		public ImageFragment(IntPtr handle, global::Android.Runtime.JniHandleOwnership ownership)
			: base(handle, ownership)
		{ }

		protected override IImageViewModel CreateViewModel()
		{
			var widget = JsonConvert.DeserializeObject<Widget>(Arguments.GetString(BundleKeyWidget));
			return new ImageViewModel(widget);
		}

		protected override void OnLoadView(CompositeDisposable disposables)
		{
			InitProgressIndicator();
			InitImageView(disposables);
		}

		void InitProgressIndicator()
		{
			ProgressIndicator = Layout.FindViewById<ProgressBar>(Resource.Id.progressIndicator);
			ProgressIndicator.IndeterminateTintList = global::Android.Content.Res.ColorStateList
				.ValueOf(ResourcesDictionary.ReaderWidgetButtonBackground.ToAndroid());
		}

		void InitImageView(CompositeDisposable disposables)
		{
			ImageView = Layout.FindViewById<PhotoView>(Resource.Id.image_view);
			ImageView.SetIsAccessible(false);

			// The event is looked up by the name "SingleTapped". The page index is applied before
			// the activity finishes, and the order of the two Do steps keeps it that way.
			Observable.FromEventPattern(ImageView, "SingleTapped")
			          .Do(_ => ViewModel.ApplyCurrentEditionPageIndex())
			          .Do(_ => FinishWithResultCode(NavigationResultCode.ImageTapped)) // close overlay.
			          .SubscribeSafe()
			          .DisposeWith(disposables);
		}

		void FinishWithResultCode(int resultCode)
		{
			// The integer code is cast to Android's Result type, so the activity receives a custom
			// result value.
			Activity.SetResult((global::Android.App.Result)resultCode);
			Activity.Finish();
		}

		protected override void OnViewModelAttached(CompositeDisposable disposables)
		{
			// Each help request adds an overlay, waits for it and removes it again.
			ViewModel.HelpForImageTapInteraction.RegisterUnitHandler(_ => ShowHelpOverlayAsync(Translations.help_overlay_text_reader_tap_image, Resource.Drawable.ic_reader_tap))
				.DisposeWith(disposables);

			Schedulers.BindingScheduler.Schedule(() =>
			{
				// Gone removes the progress bar from layout while hidden.
				this.WhenAnyValue(x => x.ViewModel.ShowProgressIndicator)
				    .ToVisibility(ViewStates.Gone)
				    .ObserveOn(Schedulers.MainScheduler)
				    .SubscribeSafe(x => ProgressIndicator.Visibility = x)
			        .DisposeWith(disposables);

				// Stream and URL results are merged, so whichever source yields a drawable gets
				// displayed. SelectMany does not preserve order, so a slower load can arrive after
				// a newer one. An error shows a snackbar and is then handed to
				// CatchAndLogException.
				this.WhenAnyValue(x => x.ViewModel.DecryptedWidgetStream)
					.WhereNotNull()
					.SelectMany(GetImageBitmapWithStream)
					.Merge(this.WhenAnyValue(x => x.ViewModel.RemoteImageUrl)
					           .WhereNotEmpty()
					           .SelectMany(GetImageBitmapWithUrl))
					.DoOnError(e => UserInteractionService.ShowErrorSnackbarAsync(Translations.error_default, e))
				    .CatchAndLogException()
					.ObserveOn(Schedulers.MainScheduler)
					.SubscribeSafe(SetImageDrawable)
					.DisposeWith(disposables);
			});
		}

		async Task ShowHelpOverlayAsync(string text, int iconResId)
		{
			// The overlay is attached to the activity's content root, so it covers the whole
			// window rather than just this fragment.
			var rootView = (ViewGroup) Activity.Window.DecorView.FindViewById(global::Android.Resource.Id.Content);

			var helpOverlay = HelpOverlay.Create(Context, text, iconResId);
			rootView.AddView(helpOverlay);

			await helpOverlay.ShowAsync();

			rootView.RemoveView(helpOverlay);
		}

		static async Task<Drawable> GetImageBitmapWithStream(System.IO.Stream stream)
		{
			// The already-open stream is wrapped in a completed task, because LoadStream expects a
			// stream factory.
			return await ImageService.Instance
						 .LoadStream(_ => System.Threading.Tasks.Task.FromResult(stream))
						 .AsBitmapDrawableAsync(ImageService.Instance);
		}

		Task<Drawable> GetImageBitmapWithUrl(string url)
		{
			// The TaskCompletionSource turns Glide's target callbacks into a Task. A successful
			// load sets the drawable as the result, while the failure callback only shows a
			// snackbar.
			var tcs = new System.Threading.Tasks.TaskCompletionSource<Drawable>();

			Glide.With(global::Android.App.Application.Context)
			     .SetDefaultRequestOptions(RequestOptions.DiskCacheStrategyOf(DiskCacheStrategy.None))
				 .AsDrawable()
			     .Load((string)url)
			     .Into(new GlideViewTarget<BitmapDrawable>(ImageView, 
			           (x, _ ) => tcs.SetResult(x), 
			           null, 
			           _ => UserInteractionService.ShowErrorSnackbarAsync(Translations.error_default + ": Image loading failed")));

			return tcs.Task;
		}


		void SetImageDrawable(Drawable drawable)
		{
			// The alpha is reset to 0 before the swap, so each new drawable fades in from fully
			// transparent.
			ImageView.Alpha = 0;
			ImageView.SetImageDrawableClean(drawable);
			ImageView.Animate().Alpha(1);
		}


		public override void OnDestroy()
		{
			base.OnDestroy();
			// The null check covers a fragment destroyed before its view was loaded. Otherwise the
			// bitmap reference is released.
			ImageView?.SetImageBitmap(null);
		}

		protected override int LayoutResId => Resource.Layout.fragment_image;
	}
}
