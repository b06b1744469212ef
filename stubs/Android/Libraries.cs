// Stand-in for the Android platform's libraries: Google Material, Glide, MaterialMenu, SmartTabLayout, RecyclerView tools (eyeem), PhotoView.
using System.IO;
using System.Net.Http;
using System.Reactive;
using System.Reactive.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace Google.Android.Material.AppBar
{
	public class AppBarLayout : LinearLayout
	{
		public AppBarLayout(Context context) : base(context) { Orientation = global::Android.Widget.Orientation.Vertical; }
		public AppBarLayout(Context context, IAttributeSet attrs) : base(context, attrs) { Orientation = global::Android.Widget.Orientation.Vertical; }
		public event EventHandler<OffsetChangedEventArgs> OffsetChanged;
		public int VerticalOffset { get; private set; }
		/// <summary>Moves the bar as scrolling content does (0 is fully shown).</summary>
		public void SetVerticalOffset(int offset) { VerticalOffset = offset; OffsetChanged?.Invoke(this, new OffsetChangedEventArgs(this, offset)); }
		public class OffsetChangedEventArgs : EventArgs { public OffsetChangedEventArgs(AppBarLayout appBarLayout, int verticalOffset) { AppBarLayout = appBarLayout; VerticalOffset = verticalOffset; } public AppBarLayout AppBarLayout { get; } public int VerticalOffset { get; } }
		public class ScrollingViewBehavior : AndroidX.CoordinatorLayout.Widget.CoordinatorLayout.Behavior
		{
			public ScrollingViewBehavior() { }
			public ScrollingViewBehavior(Context context, IAttributeSet attrs) : base(context, attrs) { }
			protected ScrollingViewBehavior(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
			public override bool LayoutDependsOn(AndroidX.CoordinatorLayout.Widget.CoordinatorLayout parent, Java.Lang.Object child, View dependency) => dependency is AppBarLayout;
		}
	}
}
namespace Google.Android.Material.BottomSheet { public class BottomSheetDialog : Dialog { public BottomSheetDialog(Context context) : base(context) { } public BottomSheetDialog(Context context, int theme) : base(context, theme) { } } }
namespace Google.Android.Material.Navigation
{
	public class NavigationView : FrameLayout
	{
		public NavigationView(Context context) : base(context) { Menu = new Menu(context); }
		public NavigationView(Context context, IAttributeSet attrs) : base(context, attrs) { Menu = new Menu(context); }
		public IMenu Menu { get; }
		public Drawable ItemBackground { get; set; }
		public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;
		/// <summary>Selects a menu item, as a tap in the drawer does.</summary>
		public bool SelectItem(IMenuItem item) { var e = new NavigationItemSelectedEventArgs(false, item); NavigationItemSelected?.Invoke(this, e); return e.Handled; }
		public class NavigationItemSelectedEventArgs : EventArgs { public NavigationItemSelectedEventArgs(bool handled, IMenuItem menuItem) { Handled = handled; MenuItem = menuItem; } public bool Handled { get; set; } public IMenuItem MenuItem { get; } }
	}
	public static class NavigationViewEvents
	{
		public static IObservable<EventPattern<NavigationView.NavigationItemSelectedEventArgs>> ItemSelected(this NavigationView view) => Observable.FromEventPattern<NavigationView.NavigationItemSelectedEventArgs>(h => view.NavigationItemSelected += h, h => view.NavigationItemSelected -= h);
	}
}
namespace Google.Android.Material.TextField
{
	/// <summary>A text field box: its edit text is its first EditText child.</summary>
	public class TextInputLayout : LinearLayout
	{
		public TextInputLayout(Context context) : base(context) { Orientation = global::Android.Widget.Orientation.Vertical; }
		public TextInputLayout(Context context, IAttributeSet attrs) : base(context, attrs) { Orientation = global::Android.Widget.Orientation.Vertical; }
		public EditText EditText => Children.OfType<EditText>().FirstOrDefault();
		public int MinWidth { get; set; }
		public string Hint { get; set; }
		public string Error { get; set; }
		public ColorStateList HintTextColor { get; set; }
		public ColorStateList DefaultHintTextColor { get; set; }
		public ColorStateList EndIconTintList { get; private set; }
		public void SetEndIconTintList(ColorStateList tintList) => EndIconTintList = tintList;
	}
	public class TextInputEditText : EditText { public TextInputEditText(Context context) : base(context) { } public TextInputEditText(Context context, IAttributeSet attrs) : base(context, attrs) { } }
}

namespace Bumptech.Glide
{
	using Bumptech.Glide.Load;
	using Bumptech.Glide.Load.Engine;
	using Bumptech.Glide.Load.Resource.Bitmap;
	using Bumptech.Glide.Request;
	using Bumptech.Glide.Request.Target;
	using Bumptech.Glide.Request.Transition;
	/// <summary>
	/// Each call makes a new RequestManager, so default options set on one do not reach the next,
	/// whereas Glide returns the manager it keeps for that context.
	/// </summary>
	public sealed class Glide : Java.Lang.Object { public static RequestManager With(Context context) => new(); public static RequestManager With(View view) => new(); }
	public sealed class RequestManager : Java.Lang.Object
	{
		RequestOptions _defaults = new();
		public RequestManager SetDefaultRequestOptions(RequestOptions options) { _defaults = options; return this; }
		public RequestBuilder AsDrawable() => new(_defaults);
		public RequestBuilder Load(string model) => AsDrawable().Load(model);
		/// <summary>Cancels the view's pending load and empties it.</summary>
		public void Clear(View view) { RequestBuilder.Pending.Remove(view); (view as ImageView)?.SetImageDrawable(null); }
	}
	/// <summary>Loads a file path or http(s) URL off the main thread, reads the image's size, applies the transformations and hands the drawable to the target on the loop.</summary>
	public sealed class RequestBuilder : Java.Lang.Object
	{
		static readonly HttpClient Http = new();
		readonly RequestOptions _options; string _model; IRequestListener _listener; readonly List<BitmapTransformation> _transforms = new();
		internal RequestBuilder(RequestOptions options) { _options = options; }
		public RequestBuilder Load(string model) { _model = model; return this; }
		public RequestBuilder Listener(IRequestListener listener) { _listener = listener; return this; }
		public RequestBuilder Override(int size) => Override(size, size);
		public RequestBuilder Override(int width, int height) { _options.Width = width; _options.Height = height; return this; }
		public RequestBuilder Transform(params BitmapTransformation[] transformations) { _transforms.AddRange(transformations); return this; }
		/// <summary>
		/// The transition is ignored: the image is set at once, without a cross-fade.
		/// </summary>
		public RequestBuilder Transition(Load.Resource.Drawable.DrawableTransitionOptions options) => this;
		internal static readonly System.Runtime.CompilerServices.ConditionalWeakTable<View, object> Pending = new();
		public ITarget Into(ImageView view) { var request = new object(); Pending.AddOrUpdate(view, request); return Into(new ImageViewTarget(view, request)); }
		public ITarget Into(ITarget target)
		{
			var model = _model; var listener = _listener; var transforms = _transforms.ToList(); var options = _options;
			System.Threading.Tasks.Task.Run(async () =>
			{
				try
				{
					// There is no memory or disk cache: every request reads the file or downloads
					// the URL again, whatever DiskCacheStrategy is set.
					using var stream = model.StartsWith("http://") || model.StartsWith("https://") ? await Http.GetStreamAsync(model) : File.OpenRead(model.StartsWith("file://") ? model.Substring(7) : model);
					var bitmap = BitmapFactory.DecodeStream(stream) ?? throw new GlideException("Failed to decode " + model);
					// Scales to exactly the override size, so a 400×200 image overridden to
					// 100×100 comes out squashed, whereas Glide keeps the aspect ratio.
					if (options.Width > 0) bitmap = Bitmap.CreateScaledBitmap(bitmap, options.Width, options.Height, true);
					foreach (var t in transforms) bitmap = t.Apply(bitmap);
					var drawable = new BitmapDrawable(bitmap);
					// DataSource is always Remote and isFirstResource always true, even for a
					// local file, and the target gets a null transition.
					Looper.MainLooper.Post(() => { if (listener?.OnResourceReady(drawable, new Java.Lang.String(model), target, DataSource.Remote, true) != true) target.OnResourceReady(drawable, null); }, 0);
				}
				catch (Exception e)
				{
					var error = e as GlideException ?? new GlideException(e.Message);
					// The target always gets null here, because no error drawable can be set on
					// these requests.
					Looper.MainLooper.Post(() => { if (listener?.OnLoadFailed(error, new Java.Lang.String(model), target, true) != true) target.OnLoadFailed(null); }, 0);
				}
			});
			return target;
		}
		sealed class ImageViewTarget : Java.Lang.Object, ITarget
		{
			readonly ImageView _view; readonly object _request; public ImageViewTarget(ImageView view, object request) { _view = view; _request = request; }
			bool Current => Pending.TryGetValue(_view, out var request) && request == _request;
			public void OnResourceReady(Java.Lang.Object resource, ITransition transition) { if (Current) _view.SetImageDrawable(resource as Drawable); }
			public void OnLoadFailed(Drawable errorDrawable) { if (Current) _view.SetImageDrawable(errorDrawable); }
		}
	}
}
namespace Bumptech.Glide.Load
{
	public sealed class DataSource : Java.Lang.Object { DataSource(string name) { Name = name; } public string Name { get; } public static DataSource Local { get; } = new("LOCAL"); public static DataSource Remote { get; } = new("REMOTE"); public static DataSource MemoryCache { get; } = new("MEMORY_CACHE"); }
	public interface IKey : IJavaObject { void UpdateDiskCacheKey(Java.Security.MessageDigest messageDigest); }
	public interface ITransformation : IKey { }
}
namespace Bumptech.Glide.Load.Engine
{
	public sealed class DiskCacheStrategy : Java.Lang.Object { DiskCacheStrategy(string name) { Name = name; } public string Name { get; } public static DiskCacheStrategy Automatic { get; } = new("AUTOMATIC"); public static DiskCacheStrategy None { get; } = new("NONE"); public static DiskCacheStrategy All { get; } = new("ALL"); }
	public class GlideException : Java.Lang.Exception { public GlideException(string message) : base(message) { } }
}
namespace Bumptech.Glide.Load.Engine.BitmapRecycle { public interface IBitmapPool : IJavaObject { } sealed class NoPool : Java.Lang.Object, IBitmapPool { internal static readonly NoPool Instance = new(); } }
namespace Bumptech.Glide.Load.Resource.Bitmap
{
	public abstract class BitmapTransformation : Java.Lang.Object, Load.ITransformation
	{
		protected abstract global::Android.Graphics.Bitmap Transform(Engine.BitmapRecycle.IBitmapPool pool, global::Android.Graphics.Bitmap toTransform, int outWidth, int outHeight);
		public abstract void UpdateDiskCacheKey(Java.Security.MessageDigest messageDigest);
		/// <summary>
		/// Transformations get the bitmap's own size as the output size and an empty pool, whereas
		/// Glide passes the target's size.
		/// </summary>
		internal global::Android.Graphics.Bitmap Apply(global::Android.Graphics.Bitmap bitmap) => Transform(Engine.BitmapRecycle.NoPool.Instance, bitmap, bitmap.Width, bitmap.Height);
	}
}
namespace Bumptech.Glide.Load.Resource.Drawable { public sealed class DrawableTransitionOptions : Java.Lang.Object { public static DrawableTransitionOptions WithCrossFade() => new(); } }
namespace Bumptech.Glide.Request
{
	using Bumptech.Glide.Load.Engine;
	using Bumptech.Glide.Request.Target;
	public interface IRequestListener : IJavaObject { bool OnLoadFailed(GlideException e, Java.Lang.Object model, ITarget target, bool isFirstResource); bool OnResourceReady(Java.Lang.Object resource, Java.Lang.Object model, ITarget target, Load.DataSource dataSource, bool isFirstResource); }
	public class RequestOptions : Java.Lang.Object
	{
		/// <summary>
		/// DiskCacheStrategy is stored but has no effect, because nothing is cached.
		/// </summary>
		public int Width { get; internal set; } public int Height { get; internal set; } public DiskCacheStrategy DiskCacheStrategy { get; private set; } = DiskCacheStrategy.Automatic;
		public static RequestOptions OverrideOf(int size) => OverrideOf(size, size);
		public static RequestOptions OverrideOf(int width, int height) => new() { Width = width, Height = height };
		public static RequestOptions DiskCacheStrategyOf(DiskCacheStrategy strategy) => new() { DiskCacheStrategy = strategy };
	}
}
namespace Bumptech.Glide.Request.Target
{
	using Bumptech.Glide.Request.Transition;
	public interface ITarget : IJavaObject { void OnResourceReady(Java.Lang.Object resource, ITransition transition); void OnLoadFailed(Drawable errorDrawable); }
	public abstract class CustomViewTarget : Java.Lang.Object, ITarget
	{
		protected CustomViewTarget(Java.Lang.Object view) { View = view as View; }
		public View View { get; }
		public abstract void OnResourceReady(Java.Lang.Object resource, ITransition transition);
		public abstract void OnLoadFailed(Drawable errorDrawable);
		protected abstract void OnResourceCleared(Drawable placeholder);
	}
}
namespace Bumptech.Glide.Request.Transition
{
	public interface ITransition : IJavaObject { }
	public class DrawableCrossFadeTransition : Java.Lang.Object, ITransition { public DrawableCrossFadeTransition(int duration, bool isCrossFadeEnabled) { Duration = duration; } public int Duration { get; } }
}

namespace Com.Balysv.Materialmenu
{
	/// <summary>The burger/arrow/X menu icon: keeps its state and colour.</summary>
	public class MaterialMenuDrawable : Drawable
	{
		public MaterialMenuDrawable(Context context, int color, Stroke stroke) { Color = color; StrokeWidth = stroke; }
		public int Color { get; private set; } public Stroke StrokeWidth { get; }
		IconState _state = IconState.Burger;
		public IconState GetIconState() => _state;
		public void SetIconState(IconState state) => _state = state;
		/// <summary>
		/// Switches the state at once, whereas the real drawable animates between the two icons.
		/// </summary>
		public void AnimateIconState(IconState state) => _state = state;
		public void SetColor(int color) => Color = color;
		public sealed class IconState : Java.Lang.Object { IconState(string name) { Name = name; } public string Name { get; } public static IconState Burger { get; } = new("BURGER"); public static IconState Arrow { get; } = new("ARROW"); public static IconState X { get; } = new("X"); public static IconState Check { get; } = new("CHECK"); }
		public sealed class Stroke : Java.Lang.Object { Stroke(string name) { Name = name; } public string Name { get; } public static Stroke Thin { get; } = new("THIN"); public static Stroke Regular { get; } = new("REGULAR"); public static Stroke ExtraThin { get; } = new("EXTRA_THIN"); }
	}
}

namespace Com.Ogaclejapan.Smarttablayout
{
	using AndroidX.ViewPager.Widget;
	/// <summary>One text tab per page of the pager, titled from its adapter; a tap selects the page.</summary>
	public class SmartTabLayout : FrameLayout
	{
		ViewPager _pager; ColorStateList _textColors;
		public SmartTabLayout(Context context, IAttributeSet attrs) : base(context, attrs) { Init(context); }
		public SmartTabLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs) { Init(context); }
		protected SmartTabLayout(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
		void Init(Context context) { TabStrip = new LinearLayout(context); AddView(TabStrip); }
		public LinearLayout TabStrip { get; private set; }
		public int[] SelectedIndicatorColors { get; private set; }
		public View GetTabAt(int position) => TabStrip?.GetChildAt(position);
		/// <summary>
		/// The colours are only kept; no indicator is drawn or moved when the page changes.
		/// </summary>
		public void SetSelectedIndicatorColors(params int[] colors) => SelectedIndicatorColors = colors;
		public virtual void SetDefaultTabTextColor(int color) => _textColors = ColorStateList.ValueOf(new Color(color));
		public virtual void SetDefaultTabTextColor(ColorStateList colors) => _textColors = colors;
		public void SetViewPager(ViewPager viewPager)
		{
			TabStrip.RemoveAllViews(); _pager = viewPager;
			for (var i = 0; viewPager?.Adapter != null && i < viewPager.Adapter.Count; i++)
			{
				var position = i;
				var tab = new TextView(Context) { Text = viewPager.Adapter.GetPageTitleFormatted(i)?.ToString(), Clickable = true, Selected = i == viewPager.CurrentItem };
				if (_textColors != null) tab.SetTextColor(_textColors);
				tab.Click += (_, _) => _pager.CurrentItem = position;
				TabStrip.AddView(tab);
			}
			if (viewPager != null) { viewPager.PageSelected -= Selected; viewPager.PageSelected += Selected; }
		}
		void Selected(object sender, ViewPager.PageSelectedEventArgs e) { for (var i = 0; i < TabStrip.ChildCount; i++) TabStrip.GetChildAt(i).Selected = i == e.Position; }
	}
}

namespace Com.Eyeem.Recyclerviewtools
{
	public interface IOnItemClickListener : IJavaObject { void OnItemClick(RecyclerView parent, View view, int position, long id, RecyclerView.ViewHolder viewHolder); }
}
namespace Com.Eyeem.Recyclerviewtools.Adapter
{
	/// <summary>Sections placed among a wrapped adapter's items, by list position.</summary>
	public abstract class AbstractSectionAdapter : Java.Lang.Object
	{
		protected AbstractSectionAdapter() { }
		protected AbstractSectionAdapter(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
		public abstract int SectionCount { get; }
		public abstract int GetSectionIndex(int position);
		public abstract int GetSectionPosition(int index);
		public virtual int GetSectionViewType(int index) => 0;
		public abstract Java.Lang.Object OnCreateSectionViewHolder(ViewGroup parent, int viewType);
		public abstract void OnBindSectionView(Java.Lang.Object holder, int position);
	}
	/// <summary>Wraps an adapter with header views and sections; item clicks report the wrapped adapter's position.</summary>
	public class WrapAdapter : RecyclerView.Adapter
	{
		const int HeaderType = -1000, SectionType = -2000;
		readonly RecyclerView.Adapter _wrapped; readonly AbstractSectionAdapter _sections; readonly List<View> _headers = new();
		IOnItemClickListener _click; RecyclerView _clickParent;
		public WrapAdapter(RecyclerView.Adapter wrapped) : this(wrapped, null) { }
		public WrapAdapter(RecyclerView.Adapter wrapped, AbstractSectionAdapter sections) { _wrapped = wrapped; _sections = sections; wrapped.Changed += NotifyDataSetChanged; }
		protected WrapAdapter(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
		public RecyclerView.Adapter WrappedAdapter => _wrapped;
		public void AddHeader(View header) { _headers.Add(header); NotifyDataSetChanged(); }
		public void RemoveHeader(View header, bool animate) { if (_headers.Remove(header)) NotifyDataSetChanged(); }
		public void SetOnItemClickListener(RecyclerView parent, IOnItemClickListener listener) { _clickParent = parent; _click = listener; }
		int Sections => _sections?.SectionCount ?? 0;
		public override int ItemCount => _headers.Count + _wrapped.ItemCount + Sections;
		int Section(int position) => _sections == null || position < _headers.Count ? -1 : _sections.GetSectionIndex(position - _headers.Count);
		int Wrapped(int position) { var q = position - _headers.Count; var before = 0; for (var i = 0; i < Sections; i++) if (_sections.GetSectionPosition(i) < q) before++; return q - before; }
		public override int GetItemViewType(int position) => position < _headers.Count ? HeaderType - position : Section(position) is var s and >= 0 ? SectionType - _sections.GetSectionViewType(s) : _wrapped.GetItemViewType(Wrapped(position));
		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			if (viewType <= HeaderType && viewType > SectionType) { var h = _headers[HeaderType - viewType]; if (h.Parent is ViewGroup p) p.RemoveView(h); return new Holder(h); }
			if (viewType <= SectionType) return (RecyclerView.ViewHolder)_sections.OnCreateSectionViewHolder(parent, SectionType - viewType);
			return _wrapped.CreateViewHolder(parent, viewType);
		}
		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
			if (position < _headers.Count) return;
			if (Section(position) is var s and >= 0) { _sections.OnBindSectionView(holder, s); return; }
			var wrapped = Wrapped(position);
			_wrapped.BindViewHolder(holder, wrapped);
			holder.AdapterPosition = position;
			holder.ItemView.Click -= ItemClicked; holder.ItemView.Click += ItemClicked;
		}
		void ItemClicked(object sender, EventArgs e)
		{
			var view = (View)sender; var holder = _clickParent?.GetChildViewHolder(view);
			if (holder != null && _click != null) { var w = Wrapped(holder.AdapterPosition); _click.OnItemClick(_clickParent, view, w, _wrapped.GetItemId(w), holder); }
		}
		sealed class Holder : RecyclerView.ViewHolder { public Holder(View view) : base(view) { } }
	}
}

namespace XamarinAndroidPhotoViewer
{
	using static XamarinAndroidPhotoViewer.PhotoViewAttacher;
	/// <summary>A zoomable image: keeps its scale and display matrix and tells MatrixChanged; taps come from the host.</summary>
	public class PhotoView : AndroidX.AppCompat.Widget.AppCompatImageView
	{
		readonly Matrix _display = new(); float _max = 3;
		public PhotoView(Context context) : base(context) { }
		public PhotoView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		protected PhotoView(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
		public event EventHandler<MatrixChangedEventArgs> MatrixChanged;
		public event EventHandler<TappedEventArgs> SingleTapped;
		public bool HorizontalDragEnabled { get; private set; } = true;
		public int ZoomTransitionDuration { get; private set; } = 200;
		public float MaximumScale => _max;
		public Matrix GetDisplayMatrix() => new(_display);
		public void SetDisplayMatrix(Matrix finalMatrix) { _display.Set(finalMatrix); Changed(); }
		public RectF GetDisplayRect() { var d = Drawable; if (d == null) return null; var v = new float[9]; _display.GetValues(v); return new RectF(v[2], v[5], v[2] + d.IntrinsicWidth * v[0], v[5] + d.IntrinsicHeight * v[4]); }
		public float GetScale() { var v = new float[9]; _display.GetValues(v); return v[0]; }
		public void SetScale(float scale) => SetScale(scale, Width / 2f, Height / 2f, false);
		public void SetScale(float scale, bool animate) => SetScale(scale, Width / 2f, Height / 2f, animate);
		public void SetScale(float scale, float focalX, float focalY, bool animate)
		{
			// A scale outside 1 to MaximumScale is clamped here, whereas PhotoView throws
			// IllegalArgumentException; the minimum is fixed at 1, and neither animate nor
			// ZoomTransitionDuration has any effect, so the change is immediate.
			scale = Math.Clamp(scale, 1, _max); var v = new float[9]; _display.GetValues(v); var k = scale / v[0];
			v[2] = focalX - (focalX - v[2]) * k; v[5] = focalY - (focalY - v[5]) * k; v[0] = v[4] = scale;
			if (scale == 1) v[2] = v[5] = 0;
			_display.SetValues(v); Changed();
		}
		public void SetMaxScale(float maxScale) => _max = maxScale;
		public void SetHorizontalDragEnabled(bool enabled) => HorizontalDragEnabled = enabled;
		public void SetZoomTransitionDuration(int milliseconds) => ZoomTransitionDuration = milliseconds;
		/// <summary>
		/// The matrix goes back to identity, so at scale 1 the image sits at its intrinsic size at
		/// the top left, whereas PhotoView fits it into the view.
		/// </summary>
		public override void SetImageDrawable(Drawable drawable) { base.SetImageDrawable(drawable); _display.Reset(); Changed(); }
		/// <summary>A single tap at a point, as a user's tap does.</summary>
		public void PerformSingleTap(float x, float y) => SingleTapped?.Invoke(this, new TappedEventArgs(x, y));
		void Changed() { if (GetDisplayRect() is RectF r) MatrixChanged?.Invoke(this, new MatrixChangedEventArgs(r, GetScale())); }
	}
}
namespace XamarinAndroidPhotoViewer
{
	public class PhotoViewAttacher : Java.Lang.Object
	{
		public class MatrixChangedEventArgs : EventArgs { public MatrixChangedEventArgs(RectF rect, float scale) { Rect = rect; Scale = scale; } public RectF Rect { get; } public float Scale { get; } }
		public class ScaleStateChangedEventArgs : EventArgs { public ScaleStateChangedEventArgs(float scale, float x, float y) { Scale = scale; X = x; Y = y; } public float Scale { get; } public float X { get; } public float Y { get; } }
		public class TappedEventArgs : EventArgs { public TappedEventArgs(float x, float y) { X = x; Y = y; } public float X { get; } public float Y { get; } }
	}
}
