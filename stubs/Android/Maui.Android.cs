// Stand-in for the Android platform's parts of MAUI, ReactiveUI (AndroidX, view events), Plugin.CurrentActivity, Plugin.Firebase and FFImageLoading.
using System.ComponentModel;
using System.IO;
using System.Reactive.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;
using AView = Android.Views.View;
using MColor = Microsoft.Maui.Graphics.Color;

namespace Microsoft.Maui.Controls.Compatibility.Platform.Android
{
	public static class ColorExtensions { public static global::Android.Graphics.Color ToAndroid(this MColor self) => self == null ? global::Android.Graphics.Color.Transparent : new global::Android.Graphics.Color(self.ToInt()); }
}
namespace Microsoft.Maui.Platform
{
	public static class AndroidColorExtensions { public static global::Android.Graphics.Color ToPlatform(this MColor self) => self == null ? global::Android.Graphics.Color.Transparent : new global::Android.Graphics.Color(self.ToInt()); }
	public static class AndroidViewExtensions { public static void RemoveFromParent(this AView view) => (view?.Parent as ViewGroup)?.RemoveView(view); }
	/// <summary>The web view client MAUI's Android web view handler sets; it keeps the handler it serves.</summary>
	public class MauiWebViewClient : global::Android.Webkit.WebViewClient
	{
		public MauiWebViewClient(Microsoft.Maui.Handlers.WebViewHandler handler) { Handler = handler; }
		protected Microsoft.Maui.Handlers.WebViewHandler Handler { get; }
	}
}
namespace Microsoft.Maui.Controls.Platform
{
	public static class ViewExtensions { public static void SetBackground(AView view, Drawable background) => view.SetBackground(background); }
}
namespace Microsoft.Maui.ApplicationModel
{
	public static class AndroidPlatformExtensions { extension(Platform) { public static void Init(global::Android.App.Application application) => AndroidDeviceEssentials.Install(application); } }
}
namespace Microsoft.Maui.Controls.Embedding
{
	/// <summary>A MAUI context for views embedded in an activity.</summary>
	public class EmbeddedMauiContext : MauiContext { public EmbeddedMauiContext(IServiceProvider services, global::Android.App.Activity activity) : base(services) { Activity = activity; } public global::Android.App.Activity Activity { get; } }
	/// <summary>An Android view that stands for an embedded MAUI element (nothing is drawn).</summary>
	public class MauiViewHost : FrameLayout
	{
		/// <summary>The element and its descendants (also those added later) get a handler, as embedding gives them theirs.</summary>
		public MauiViewHost(Context context, VisualElement element, IMauiContext mauiContext) : base(context)
		{
			Element = element;
			EmbeddedHandler.Attach(element, mauiContext, this);
			foreach (var e in element.GetVisualTreeDescendants().OfType<VisualElement>()) EmbeddedHandler.Attach(e, mauiContext);
			element.DescendantAdded += (_, e) => EmbeddedHandler.Attach(e.Element as VisualElement, mauiContext);
			// A layout pass: the element fills the display (in device-independent units).
			Looper.MainLooper.Post(() =>
			{
				var m = Resources.DisplayMetrics; var (w, h) = (m.WidthPixels / m.Density, m.HeightPixels / m.Density);
				((IView)element).Measure(w, h); ((IView)element).Arrange(new Microsoft.Maui.Graphics.Rect(0, 0, w, h));
			}, 0);
		}
		public VisualElement Element { get; }
	}
	/// <summary>A handler whose platform view is a plain Android view: it tells that the element is shown (ReactiveUI activates a MAUI view while it has a handler) and gives platform effects their view.</summary>
	sealed class EmbeddedHandler : IViewHandler
	{
		internal static void Attach(VisualElement element, IMauiContext mauiContext, AView platformView = null)
		{
			if (element == null || element.Handler != null) return;
			var context = (mauiContext as EmbeddedMauiContext)?.Activity ?? global::Android.App.Application.Context;
			// A renderer the app registered for the element's type (an Android view made with the context) is made as MAUI makes it.
			if (platformView == null && mauiContext?.Handlers.GetHandlerType(element.GetType()) is { } type && typeof(AView).IsAssignableFrom(type) && type.GetConstructor([typeof(Context)]) is { } renderer)
			{
				var handler = (IViewHandler)renderer.Invoke([context]);
				handler.SetMauiContext(mauiContext);
				element.Handler = handler;
				return;
			}
			element.Handler = new EmbeddedHandler { MauiContext = mauiContext, PlatformView = platformView ?? new FrameLayout(context) };
			element.Handler.UpdateValue(nameof(WebView.Source));
		}
		public object PlatformView { get; private set; }
		public IElement VirtualView { get; private set; }
		public IMauiContext MauiContext { get; private set; }
		public bool HasContainer { get; set; }
		public object ContainerView => null;
		IView IViewHandler.VirtualView => VirtualView as IView;
		public void SetMauiContext(IMauiContext mauiContext) => MauiContext = mauiContext;
		public void SetVirtualView(IElement view) => VirtualView = view;
		/// <summary>As a web view's platform view does: a new source loads (an http page is fetched with the source's headers and kept in Pages) and the page then tells that it finished, through the control's public OnPageLoadFinished (what the app's web view handler calls); a page that cannot be fetched first tells that it failed, with Android's error description, through the control's public OnPageLoadFailed (what the app's web view client calls when Android reports a main-frame error); scripts run nowhere and answer nothing.</summary>
		public void UpdateValue(string property)
		{
			if (property != nameof(WebView.Source) || VirtualView is not WebView { Source: { } source } web) return;
			void Finished() => web.GetType().GetMethod("OnPageLoadFinished", Type.EmptyTypes)?.Invoke(web, null);
			if (source is not UrlWebViewSource { Url: { } url } || !url.StartsWith("http")) { Looper.MainLooper.Post(Finished, 0); return; }
			var request = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Get, url);
			foreach (var (name, value) in source.GetType().GetProperty("Headers")?.GetValue(source) as IEnumerable<(string, string)> ?? []) request.Headers.TryAddWithoutValidation(name, value);
			_http.SendAsync(request).ContinueWith(t => t.Result.Content.ReadAsStringAsync().Result).ContinueWith(t => Looper.MainLooper.Post(() =>
			{
				Pages.AddOrUpdate(web, t.IsCompletedSuccessfully ? t.Result : "");
				if (!t.IsCompletedSuccessfully) web.GetType().GetMethod("OnPageLoadFailed", [typeof(string)])?.Invoke(web, System.Reflection.BindingFlags.DoNotWrapExceptions, null, [(t.Exception?.GetBaseException() as System.Net.Sockets.SocketException)?.SocketErrorCode switch { System.Net.Sockets.SocketError.ConnectionRefused => "net::ERR_CONNECTION_REFUSED", System.Net.Sockets.SocketError.HostNotFound or System.Net.Sockets.SocketError.TryAgain => "net::ERR_NAME_NOT_RESOLVED", _ => "net::ERR_FAILED" }], null);
				Finished();
			}, 0));
		}
		static readonly System.Net.Http.HttpClient _http = new();
		/// <summary>The HTML each web view has loaded from the network.</summary>
		internal static readonly System.Runtime.CompilerServices.ConditionalWeakTable<WebView, string> Pages = new();
		public void Invoke(string command, object args = null) { if (args is EvaluateJavaScriptAsyncRequest script) script.SetResult(null); }
		public void DisconnectHandler() => VirtualView = null;
		/// <summary>As a platform view does: a layout measures and arranges its children itself (nothing has a size of its own, so views fill what they are given).</summary>
		public Microsoft.Maui.Graphics.Size GetDesiredSize(double widthConstraint, double heightConstraint) { (VirtualView as ICrossPlatformLayout)?.CrossPlatformMeasure(widthConstraint, heightConstraint); return new(double.IsInfinity(widthConstraint) ? 0 : widthConstraint, double.IsInfinity(heightConstraint) ? 0 : heightConstraint); }
		public void PlatformArrange(Microsoft.Maui.Graphics.Rect frame) => (VirtualView as ICrossPlatformLayout)?.CrossPlatformArrange(new Microsoft.Maui.Graphics.Rect(0, 0, frame.Width, frame.Height));
	}
	public static class AndroidEmbeddingExtensions
	{
		/// <summary>As embedding does, the first context makes the app (the registered IApplication) the current MAUI application.</summary>
		public static IMauiContext CreateEmbeddedWindowContext(this MauiApp mauiApp, global::Android.App.Activity activity)
		{
			if (Application.Current == null && mauiApp.Services.GetService(typeof(IApplication)) is Application app) Application.Current = app;
			return new EmbeddedMauiContext(mauiApp.Services, activity);
		}
		public static AView ToPlatformEmbedded(this VisualElement element, IMauiContext context) => new MauiViewHost((context as EmbeddedMauiContext)?.Activity ?? global::Android.App.Application.Context, element, context);
	}
}
namespace Microsoft.Maui.Controls.Handlers.Compatibility
{
	using Microsoft.Maui.Controls.Platform;
	/// <summary>A Xamarin.Forms style renderer: a view group that holds the native control for its element and tells the element's changes.</summary>
	public abstract class ViewRenderer<TElement, TNativeView> : FrameLayout, IViewHandler where TElement : Microsoft.Maui.Controls.View where TNativeView : AView
	{
		protected ViewRenderer(Context context) : base(context) { }
		protected ViewRenderer(Context context, IPropertyMapper mapper, CommandMapper commandMapper = null) : base(context) { }
		public TElement Element { get; private set; }
		public TNativeView Control { get; private set; }
		protected IMauiContext MauiContext { get; private set; }
		protected void SetNativeControl(TNativeView control) { if (Control != null) RemoveView(Control); Control = control; if (control != null) AddView(control); }
		protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }
		protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }
		void Changed(object sender, PropertyChangedEventArgs e) => OnElementPropertyChanged(sender, e);
		public void SetVirtualView(IElement view)
		{
			var old = Element; if (old != null) old.PropertyChanged -= Changed;
			Element = (TElement)view; if (Element != null) Element.PropertyChanged += Changed;
			OnElementChanged(new ElementChangedEventArgs<TElement>(old, Element));
		}
		public void SetMauiContext(IMauiContext mauiContext) => MauiContext = mauiContext;
		public void UpdateValue(string property) => OnElementPropertyChanged(Element, new PropertyChangedEventArgs(property));
		public void Invoke(string command, object args = null) { }
		public void DisconnectHandler() => SetVirtualView(null);
		object IElementHandler.PlatformView => this;
		IElement IElementHandler.VirtualView => Element;
		IMauiContext IElementHandler.MauiContext => MauiContext;
		bool IViewHandler.HasContainer { get; set; }
		object IViewHandler.ContainerView => null;
		IView IViewHandler.VirtualView => Element;
		Microsoft.Maui.Graphics.Size IViewHandler.GetDesiredSize(double widthConstraint, double heightConstraint) => new(double.IsInfinity(widthConstraint) ? 0 : widthConstraint, double.IsInfinity(heightConstraint) ? 0 : heightConstraint);
		void IViewHandler.PlatformArrange(Microsoft.Maui.Graphics.Rect frame) => Layout((int)frame.Left, (int)frame.Top, (int)frame.Right, (int)frame.Bottom);
	}
}

namespace ReactiveUI.AndroidX
{
	public class ReactiveRecyclerViewViewHolder<TViewModel> : global::AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder, IViewFor<TViewModel>, INotifyPropertyChanged where TViewModel : class
	{
		TViewModel _viewModel;
		protected ReactiveRecyclerViewViewHolder(AView view) : base(view) { }
		public event PropertyChangedEventHandler PropertyChanged;
		public TViewModel ViewModel { get => _viewModel; set { if (ReferenceEquals(_viewModel, value)) return; _viewModel = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ViewModel))); } }
		object IViewFor.ViewModel { get => ViewModel; set => ViewModel = (TViewModel)value; }
	}
}
namespace Android.Views
{
	/// <summary>A view's events as observables (view.Events().Click).</summary>
	public class RxViewEvents
	{
		readonly View _view;
		public RxViewEvents(View view) { _view = view; }
		public IObservable<EventArgs> Click => Observable.FromEvent<EventHandler, EventArgs>(h => (_, e) => h(e), h => _view.Click += h, h => _view.Click -= h);
		public IObservable<View.LongClickEventArgs> LongClick => Observable.FromEvent<EventHandler<View.LongClickEventArgs>, View.LongClickEventArgs>(h => (_, e) => h(e), h => _view.LongClick += h, h => _view.LongClick -= h);
		public IObservable<View.TouchEventArgs> Touch => Observable.FromEvent<EventHandler<View.TouchEventArgs>, View.TouchEventArgs>(h => (_, e) => h(e), h => _view.Touch += h, h => _view.Touch -= h);
	}
	public static class EventsMixin { public static RxViewEvents Events(this View item) => new(item); }
}
namespace Android.Widget
{
	public class RxTextViewEvents : RxViewEvents
	{
		readonly TextView _view;
		public RxTextViewEvents(TextView view) : base(view) { _view = view; }
		public IObservable<TextView.EditorActionEventArgs> EditorAction => Observable.FromEvent<EventHandler<TextView.EditorActionEventArgs>, TextView.EditorActionEventArgs>(h => (_, e) => h(e), h => _view.EditorAction += h, h => _view.EditorAction -= h);
		public IObservable<Android.Text.TextChangedEventArgs> TextChanged => Observable.FromEvent<EventHandler<Android.Text.TextChangedEventArgs>, Android.Text.TextChangedEventArgs>(h => (_, e) => h(e), h => _view.TextChanged += h, h => _view.TextChanged -= h);
	}
	public static class EventsMixin { public static RxTextViewEvents Events(this TextView item) => new(item); }
}

namespace Plugin.CurrentActivity
{
	public interface ICurrentActivity { global::Android.App.Activity Activity { get; set; } Context AppContext { get; } }
	/// <summary>The activity in front, as the app's lifecycle callbacks set it.</summary>
	public static class CrossCurrentActivity
	{
		public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();
		sealed class CurrentActivityImplementation : ICurrentActivity { public global::Android.App.Activity Activity { get; set; } public Context AppContext => global::Android.App.Application.Context; }
	}
}

namespace Plugin.Firebase.Android
{
	public static class AndroidCrossFirebaseExtensions { extension(CrossFirebase) { /// <summary>There is no Firebase project here: nothing to set up.</summary>
		public static void Initialize(Context context) { } } }
}
namespace Plugin.Firebase.Analytics
{
	public static class AndroidFirebaseAnalyticsExtensions { extension(FirebaseAnalyticsImplementation) { public static void Initialize(Context context) { } } }
}
namespace Plugin.Firebase.CloudMessaging
{
	public static class AndroidFirebaseCloudMessagingExtensions
	{
		/// <summary>An intent opened from a notification (it carries "google.message_id") counts as a tap on that notification.</summary>
		public static void OnNewIntent(this FirebaseCloudMessagingImplementation messaging, Intent intent)
		{
			var extras = intent?.Extras;
			if (extras == null || !extras.ContainsKey("google.message_id")) return;
			messaging.OnNotificationTapped(new FCMNotification(data: extras.KeySet().Where(k => extras.Get(k) is string).ToDictionary(k => k, k => extras.GetString(k))));
		}
	}
}
namespace Plugin.Firebase.DynamicLinks
{
	public static class AndroidFirebaseDynamicLinksExtensions
	{
		extension(FirebaseDynamicLinksImplementation)
		{
			/// <summary>An intent that opens a link hands the link on.</summary>
			public static Task HandleDynamicLinkAsync(Intent intent) { if (intent?.Data != null) FirebaseDynamicLinksImplementation.HandleDynamicLink(intent.Data.ToString()); return Task.CompletedTask; }
		}
	}
}

namespace FFImageLoading
{
	using FFImageLoading.Work;
	public static class AndroidTaskParameterExtensions
	{
		/// <summary>Loads the image (its size is read from PNG/JPEG data; other data, e.g. SVG, gets the resolver's size) and shows it in the view on the loop.</summary>
		public static void Into(this TaskParameter parameters, ImageView imageView, IImageService imageService) =>
			_ = Task.Run(async () => { try { var d = await parameters.AsBitmapDrawableAsync(imageService); Looper.MainLooper.Post(() => imageView.SetImageDrawable(d), 0); } catch (Exception) { } });
		public static async Task<BitmapDrawable> AsBitmapDrawableAsync(this TaskParameter parameters, IImageService imageService)
		{
			using var stream = await parameters.LoadStreamAsync();
			var bitmap = BitmapFactory.DecodeStream(stream);
			if (bitmap == null && parameters.CustomDataResolver is Svg.Platform.SvgDataResolver<ImageView> svg && (svg.VectorWidth > 0 || svg.VectorHeight > 0))
				bitmap = Bitmap.CreateBitmap(Math.Max(svg.VectorWidth, 1), Math.Max(svg.VectorHeight, 1), Bitmap.Config.Argb8888);
			return new BitmapDrawable(bitmap ?? throw new IOException("Image data could not be decoded: " + parameters.Path));
		}
	}
}
namespace FFImageLoading.Transformations
{
	public static class AndroidBlurredTransformationExtensions
	{
		/// <summary>Pixels are not kept: the blurred bitmap is a new bitmap of the same size.</summary>
		extension(BlurredTransformation) { public static Bitmap ToBlurred(Bitmap source, Context context, float radius) => Bitmap.CreateBitmap(source.Width, source.Height, source.BitmapConfig); }
	}
}
