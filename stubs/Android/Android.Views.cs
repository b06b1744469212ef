// Stand-in for the Android platform: Android.Views (the view tree, layout inflation hook, menus, windows, touch).
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
	/// <summary>
	/// Imitates Android.Views: views are plain objects in a tree, and nothing is drawn or
	/// hit-tested. A ViewGroup keeps its children in a locked list and passes attach, visibility,
	/// configuration changes, focus clearing, focus search and id lookup down through them
	/// recursively. A Window builds a decor frame holding the content frame, and its Attach marks
	/// that whole tree attached. Layouts and menus are inflated through static Builder delegates
	/// that the host must set before any inflation. Posted work and animator runs go through
	/// Looper.MainLooper.
	/// </summary>
	public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
	[Flags] public enum GravityFlags { NoGravity = 0, Left = 3, Right = 5, Top = 48, Bottom = 80, CenterVertical = 16, CenterHorizontal = 1, Center = 17, Start = 8388611, End = 8388613, FillVertical = 112, FillHorizontal = 7 }
	public enum ImportantForAccessibility { Auto = 0, Yes = 1, No = 2, NoHideDescendants = 4 }
	public enum MeasureSpecMode { Unspecified = 0, Exactly = 1073741824, AtMost = -2147483648 }
	public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3 }
	[Flags] public enum StatusBarVisibility { Visible = 0, Hidden = 1 }
	[Flags] public enum SystemUiFlags { Visible = 0, LayoutStable = 256, LayoutFullscreen = 1024, LightStatusBar = 8192 }
	[Flags] public enum WindowManagerFlags { KeepScreenOn = 128, Fullscreen = 1024, DrawsSystemBarBackgrounds = -2147483648, TranslucentStatus = 67108864 }
	public enum WindowFeatures { NoTitle = 1 }
	public interface IViewParent : IJavaObject { IViewParent Parent { get; } void RequestLayout(); }
	public sealed class Surface : Java.Lang.Object { }
	public class KeyEvent : Java.Lang.Object { }

	public class ContextThemeWrapper : Context
	{
		public ContextThemeWrapper() { }
		protected ContextThemeWrapper(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
		public ContextThemeWrapper(Context baseContext, int themeResId) { BaseContext = baseContext; ThemeResId = themeResId; }
		public Context BaseContext { get; }
		public int ThemeResId { get; }
	}

	/// <summary>A view: keeps its id, text-free state, layout parameters and listeners; nothing is drawn.</summary>
	public partial class View : Java.Lang.Object
	{
		ViewStates _visibility; bool _enabled = true, _focused; IOnClickListener _onClick; IOnLongClickListener _onLongClick;
		public View(Context context) { Context = context; }
		public View(Context context, IAttributeSet attrs) : this(context) { Attributes = attrs; }
		public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs) { }
		public View(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context, attrs) { }
		protected View(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
		public Context Context { get; }
		public Resources Resources => Context?.Resources ?? Resources.System;
		public Matrix Matrix => _matrix ??= new Matrix();
		Matrix _matrix;
		/// <summary>The attributes the view was inflated with.</summary>
		public IAttributeSet Attributes { get; }
		public virtual int Id { get; set; } = -1;
		public Java.Lang.Object Tag { get; set; }
		public IViewParent Parent { get; internal set; }
		public ViewGroup.LayoutParams LayoutParameters { get; set; }
		public ViewStates Visibility { get => _visibility; set { if (_visibility == value) return; _visibility = value; DispatchVisibilityChanged(this, value); } }
		public virtual bool Enabled { get => _enabled; set => _enabled = value; }
		public bool Selected { get; set; }
		public bool Clickable { get; set; }
		public bool LongClickable { get; set; }
		public bool Focusable { get; set; }
		public bool FocusableInTouchMode { get; set; }
		public bool IsFocused => _focused;
		public bool IsShown => Visibility == ViewStates.Visible && (Parent is not View p || p.IsShown);
		public bool IsAttachedToWindow { get; private set; }
		public string ContentDescription { get; set; }
		public ImportantForAccessibility ImportantForAccessibility { get; set; }
		public float Alpha { get; set; } = 1;
		public float ScaleX { get; set; } = 1;
		public float ScaleY { get; set; } = 1;
		public float TranslationX { get; set; }
		public float TranslationY { get; set; }
		public float TranslationZ { get; set; }
		public float Rotation { get; set; }
		public float PivotX { get; set; }
		public float PivotY { get; set; }
		public float Elevation { get; set; }
		public bool ClipToOutline { get; set; }
		public ViewOutlineProvider OutlineProvider { get; set; }
		public StatusBarVisibility SystemUiVisibility { get; set; }
		public Drawable Background { get; set; }
		public ColorStateList BackgroundTintList { get; set; }
		public int PaddingLeft { get; private set; }
		public int PaddingTop { get; private set; }
		public int PaddingRight { get; private set; }
		public int PaddingBottom { get; private set; }
		public int Left { get; private set; }
		public int Top { get; private set; }
		public int Right { get; private set; }
		public int Bottom { get; private set; }
		public int Width => Right - Left;
		public int Height => Bottom - Top;
		public int MeasuredWidth { get; private set; }
		public int MeasuredHeight { get; private set; }
		public int ScrollX { get; set; }
		public int ScrollY { get; set; }
		public int MinimumHeight { get; set; }
		public int MinimumWidth { get; set; }
		/// <summary>
		/// Every attached view gets the same shared token here, whereas on Android views in
		/// different windows carry different window tokens.
		/// </summary>
		public IBinder WindowToken => IsAttachedToWindow ? Binder.Token : null;
		public event EventHandler Click;
		public event EventHandler<LongClickEventArgs> LongClick;
		public event EventHandler<TouchEventArgs> Touch;
		public event EventHandler<FocusChangeEventArgs> FocusChange;
		public event EventHandler<ScrollChangeEventArgs> ScrollChange;
		public void SetOnClickListener(IOnClickListener l) { _onClick = l; Clickable = true; }
		public void SetOnLongClickListener(IOnLongClickListener l) { _onLongClick = l; LongClickable = true; }
		/// <summary>Runs the click listener and the Click handlers, as a tap does.</summary>
		public virtual bool PerformClick() { var handled = _onClick != null || Click != null; _onClick?.OnClick(this); Click?.Invoke(this, EventArgs.Empty); return handled; }
		public virtual bool PerformLongClick() { var handled = _onLongClick?.OnLongClick(this) ?? false; var e = new LongClickEventArgs(handled); LongClick?.Invoke(this, e); return e.Handled || handled; }
		public virtual bool DispatchTouchEvent(MotionEvent e) { var args = new TouchEventArgs(false, e); Touch?.Invoke(this, args); return args.Handled || OnTouchEvent(e); }
		public virtual bool OnTouchEvent(MotionEvent e) { if (e.Action == MotionEventActions.Up && Clickable && Enabled) return PerformClick(); return Clickable; }
		/// <summary>
		/// Focus is always taken and true returned, even for a view that is not focusable or not
		/// shown, unlike Android, which then returns false.
		/// </summary>
		public bool RequestFocus() { if (_focused) return true; (RootView as ViewGroup)?.ClearFocusIn(); _focused = true; FocusChange?.Invoke(this, new FocusChangeEventArgs(true)); return true; }
		public virtual void ClearFocus() { if (!_focused) return; _focused = false; FocusChange?.Invoke(this, new FocusChangeEventArgs(false)); }
		public virtual View FindFocus() => _focused ? this : null;
		public View RootView { get { var v = this; while (v.Parent is View p) v = p; return v; } }
		public View FindViewById(int id) => FindViewTraversal(id);
		public T FindViewById<T>(int id) where T : View => FindViewTraversal(id) as T;
		internal virtual View FindViewTraversal(int id) => id == Id && id != -1 ? this : null;
		public void Post(Action action) => Looper.MainLooper.Post(action, 0);
		public void Post(Java.Lang.IRunnable action) => Looper.MainLooper.Post(action.Run, 0);
		public void PostDelayed(Action action, long delayMillis) => Looper.MainLooper.Post(action, delayMillis);
		public void PostDelayed(Java.Lang.IRunnable action, long delayMillis) => Looper.MainLooper.Post(action.Run, delayMillis);
		public void SetPadding(int left, int top, int right, int bottom) { PaddingLeft = left; PaddingTop = top; PaddingRight = right; PaddingBottom = bottom; }
		public void SetBackground(Drawable background) => Background = background;
		public virtual void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);
		public void SetBackgroundResource(int resId) => Background = new ResourceDrawable(resId);
		public void SetMinimumHeight(int minHeight) => MinimumHeight = minHeight;
		public float GetX() => Left + TranslationX;
		public float GetY() => Top + TranslationY;
		public void SetX(float x) => TranslationX = x - Left;
		public void SetY(float y) => TranslationY = y - Top;
		public void GetLocationOnScreen(int[] location) { float x = 0, y = 0; for (var v = this; v != null; v = v.Parent as View) { x += v.GetX() - v.ScrollX; y += v.GetY() - v.ScrollY; } location[0] = (int)x; location[1] = (int)y; }
		/// <summary>No layout pass: a view measures to its layout parameters' fixed size, or to the spec's size; with no height to go by, one that wraps its content is a line (48dp) high, a group its visible children stacked.</summary>
		public void Measure(int widthMeasureSpec, int heightMeasureSpec)
		{
			MeasuredWidth = Size(LayoutParameters?.Width, widthMeasureSpec);
			MeasuredHeight = Size(LayoutParameters?.Height, heightMeasureSpec);
			if (MeasuredHeight == 0 && LayoutParameters?.Height == ViewGroup.LayoutParams.WrapContent)
				MeasuredHeight = this is ViewGroup g ? g.Children.Where(c => c.Visibility != ViewStates.Gone).Sum(c => { c.Measure(widthMeasureSpec, heightMeasureSpec); return c.MeasuredHeight; }) : (int)(48 * Context.Resources.DisplayMetrics.Density);
		}
		static int Size(int? fixedSize, int spec) => fixedSize > 0 ? fixedSize.Value : MeasureSpec.GetSize(spec);
		/// <summary>
		/// OnLayout runs on every call here; Android calls it only when the frame changed or a
		/// layout was requested.
		/// </summary>
		public void Layout(int l, int t, int r, int b) { var changed = SetFrame(l, t, r, b); OnLayout(changed, l, t, r, b); }
		protected virtual bool SetFrame(int l, int t, int r, int b) { var changed = l != Left || t != Top || r != Right || b != Bottom; Left = l; Top = t; Right = r; Bottom = b; return changed; }
		protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom) { }
		/// <summary>
		/// Empty here, unlike Android, where it schedules a new measure and layout pass.
		/// </summary>
		public virtual void RequestLayout() { }
		/// <summary>
		/// Does nothing here; Android schedules a redraw.
		/// </summary>
		public void Invalidate() { }
		public void ScrollTo(int x, int y) { var e = new ScrollChangeEventArgs(this, x, y, ScrollX, ScrollY); ScrollX = x; ScrollY = y; ScrollChange?.Invoke(this, e); }
		public ViewPropertyAnimator Animate() => _animator ??= new ViewPropertyAnimator(this);
		ViewPropertyAnimator _animator;
		public void ClearAnimation() { }
		public void StartAnimation(Animations.Animation animation) { }
		/// <summary>As on Android, an announcement is made only while an accessibility service (the screen reader) is on.</summary>
		public void AnnounceForAccessibility(string text) { if (((Context ?? App.Application.Context).GetSystemService(Content.Context.AccessibilityService) as Accessibility.AccessibilityManager)?.IsEnabled == true) lock (Announcements) Announcements.Add(text); }
		/// <summary>What was announced for accessibility, newest last.</summary>
		public static readonly List<string> Announcements = new();
		public virtual void SendAccessibilityEvent(Accessibility.EventTypes eventType) { }
		public static View Inflate(Context context, int resource, ViewGroup root) => LayoutInflater.From(context).Inflate(resource, root);
		protected virtual void OnVisibilityChanged(View changedView, [GeneratedEnum] ViewStates visibility) { }
		protected virtual void OnAttachedToWindow() { }
		protected virtual void OnDetachedFromWindow() { }
		protected virtual void OnConfigurationChanged(Configuration newConfig) { }
		/// <summary>As on Android, an attached view hears its own visibility at once.</summary>
		internal virtual void DispatchAttached(bool attached) { if (IsAttachedToWindow == attached) return; IsAttachedToWindow = attached; if (attached) { OnAttachedToWindow(); OnVisibilityChanged(this, Visibility); } else OnDetachedFromWindow(); }
		/// <summary>A visibility change reaches the view and every view under it.</summary>
		internal virtual void DispatchVisibilityChanged(View changedView, ViewStates visibility) => OnVisibilityChanged(changedView, visibility);
		internal virtual void DispatchConfigurationChanged(Configuration c) => OnConfigurationChanged(c);

		public interface IOnClickListener : IJavaObject { void OnClick(View v); }
		public interface IOnLongClickListener : IJavaObject { bool OnLongClick(View v); }
		public class LongClickEventArgs : EventArgs { public LongClickEventArgs(bool handled) { Handled = handled; } public bool Handled { get; set; } }
		public class TouchEventArgs : EventArgs { public TouchEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; } public bool Handled { get; set; } public MotionEvent Event { get; } }
		public class GenericMotionEventArgs : EventArgs { public GenericMotionEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; } public bool Handled { get; set; } public MotionEvent Event { get; } }
		public class FocusChangeEventArgs : EventArgs { public FocusChangeEventArgs(bool hasFocus) { HasFocus = hasFocus; } public bool HasFocus { get; } }
		public class ScrollChangeEventArgs : EventArgs { public ScrollChangeEventArgs(View v, int scrollX, int scrollY, int oldScrollX, int oldScrollY) { V = v; ScrollX = scrollX; ScrollY = scrollY; OldScrollX = oldScrollX; OldScrollY = oldScrollY; } public View V { get; } public int ScrollX { get; } public int ScrollY { get; } public int OldScrollX { get; } public int OldScrollY { get; } }
		public static class MeasureSpec { public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & 0x3FFFFFFF) | (int)mode; public static int GetSize(int spec) => spec & 0x3FFFFFFF; public static MeasureSpecMode GetMode(int spec) => (MeasureSpecMode)(spec & unchecked((int)0xC0000000)); }
	}
	public interface IBinder : IJavaObject { }
	sealed class Binder : Java.Lang.Object, IBinder { internal static readonly Binder Token = new(); }
	public class ViewOutlineProvider : Java.Lang.Object { public static ViewOutlineProvider Background { get; } = new(); public static ViewOutlineProvider Bounds { get; } = new(); }

	public class ViewGroup : View, IViewParent
	{
		readonly List<View> _children = new();
		public ViewGroup(Context context) : base(context) { }
		public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }
		public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs) { }
		protected ViewGroup(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
		IViewParent IViewParent.Parent => Parent;
		public int ChildCount { get { lock (_children) return _children.Count; } }
		public View GetChildAt(int index) { lock (_children) return index >= 0 && index < _children.Count ? _children[index] : null; }
		public int IndexOfChild(View child) { lock (_children) return _children.IndexOf(child); }
		/// <summary>The children, in order.</summary>
		public IReadOnlyList<View> Children { get { lock (_children) return _children.ToList(); } }
		public void AddView(View child) => AddView(child, -1, child.LayoutParameters);
		public void AddView(View child, int index) => AddView(child, index, child.LayoutParameters);
		public void AddView(View child, LayoutParams @params) => AddView(child, -1, @params);
		public void AddView(View child, int width, int height) => AddView(child, -1, new LayoutParams(width, height));
		public virtual void AddView(View child, int index, LayoutParams @params)
		{
			// Android throws Java.Lang.IllegalStateException here; this stub throws a plain
			// Java.Lang.Exception carrying that message, so a catch for IllegalStateException does
			// not catch it.
			if (child.Parent != null) throw new Java.Lang.Exception("IllegalStateException: The specified child already has a parent. You must call removeView() on the child's parent first.");
			child.LayoutParameters = @params ?? child.LayoutParameters ?? new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
			lock (_children) _children.Insert(index < 0 || index > _children.Count ? _children.Count : index, child);
			child.Parent = this;
			if (IsAttachedToWindow) child.DispatchAttached(true);
		}
		public virtual void RemoveView(View view) { bool removed; lock (_children) removed = _children.Remove(view); if (!removed) return; view.Parent = null; view.DispatchAttached(false); }
		public void RemoveViewAt(int index) => RemoveView(GetChildAt(index));
		public virtual void RemoveAllViews() { foreach (var c in Children) RemoveView(c); }
		public virtual void BringChildToFront(View child) { lock (_children) { if (!_children.Remove(child)) return; _children.Add(child); } }
		public virtual bool OnInterceptTouchEvent(MotionEvent ev) => false;
		/// <summary>
		/// Only the group's own Touch handlers and OnTouchEvent see the event; children are never
		/// sent it and OnInterceptTouchEvent is never called, unlike Android's ViewGroup.
		/// </summary>
		public override bool DispatchTouchEvent(MotionEvent e) => base.DispatchTouchEvent(e);
		public override View FindFocus() => base.FindFocus() ?? Children.Select(c => c.FindFocus()).FirstOrDefault(f => f != null);
		internal void ClearFocusIn() { ClearFocus(); foreach (var c in Children) if (c is ViewGroup g) g.ClearFocusIn(); else c.ClearFocus(); }
		internal override View FindViewTraversal(int id) => base.FindViewTraversal(id) ?? Children.Select(c => c.FindViewTraversal(id)).FirstOrDefault(v => v != null);
		internal override void DispatchAttached(bool attached) { base.DispatchAttached(attached); foreach (var c in Children) c.DispatchAttached(attached); }
		internal override void DispatchVisibilityChanged(View changedView, ViewStates visibility) { base.DispatchVisibilityChanged(changedView, visibility); foreach (var c in Children) c.DispatchVisibilityChanged(changedView, visibility); }
		internal override void DispatchConfigurationChanged(Configuration c) { base.DispatchConfigurationChanged(c); foreach (var v in Children) v.DispatchConfigurationChanged(c); }

		public class LayoutParams : Java.Lang.Object
		{
			public const int MatchParent = -1, FillParent = -1, WrapContent = -2;
			public LayoutParams(int width, int height) { Width = width; Height = height; }
			public LayoutParams(LayoutParams source) : this(source.Width, source.Height) { }
			public int Width { get; set; }
			public int Height { get; set; }
		}
		public class MarginLayoutParams : LayoutParams
		{
			public MarginLayoutParams(int width, int height) : base(width, height) { }
			public MarginLayoutParams(LayoutParams source) : base(source) { if (source is MarginLayoutParams m) SetMargins(m.LeftMargin, m.TopMargin, m.RightMargin, m.BottomMargin); }
			public int LeftMargin { get; set; }
			public int TopMargin { get; set; }
			public int RightMargin { get; set; }
			public int BottomMargin { get; set; }
			public void SetMargins(int left, int top, int right, int bottom) { LeftMargin = left; TopMargin = top; RightMargin = right; BottomMargin = bottom; }
		}
	}

	/// <summary>Turns a layout resource into views through the host's builder (it reads the app's layout files).</summary>
	public class LayoutInflater : Java.Lang.Object
	{
		/// <summary>Builds the view tree of a layout: (context, layout id, the parent it will go in) → its root view.</summary>
		public static Func<Context, int, ViewGroup, View> Builder;
		LayoutInflater(Context context) { Context = context; }
		public Context Context { get; }
		public static LayoutInflater From(Context context) => new(context);
		public View Inflate(int resource, ViewGroup rootView) => Inflate(resource, rootView, rootView != null);
		public View Inflate(int resource, ViewGroup root, bool attachToRoot)
		{
			var view = (Builder ?? throw new InvalidOperationException("No layout builder: the host sets LayoutInflater.Builder."))(Context, resource, root);
			if (root == null || !attachToRoot) return view;
			root.AddView(view); return root;
		}
	}
	/// <summary>Fills a menu from a menu resource through the host's builder.</summary>
	public class MenuInflater : Java.Lang.Object
	{
		public static Action<Context, int, IMenu> Builder;
		public MenuInflater(Context context) { Context = context; }
		public Context Context { get; }
		public void Inflate(int menuRes, IMenu menu) => (Builder ?? throw new InvalidOperationException("No menu builder: the host sets MenuInflater.Builder."))(Context, menuRes, menu);
	}
	public interface IMenu : IJavaObject
	{
		IMenuItem Add(int groupId, int itemId, int order, int titleRes); IMenuItem Add(int groupId, int itemId, int order, Java.Lang.ICharSequence title); IMenuItem Add(int groupId, int itemId, int order, string title); IMenuItem Add(string title);
		void Clear(); IMenuItem FindItem(int id); IMenuItem GetItem(int index); int Size(); void RemoveItem(int id);
	}
	public interface IMenuItem : IJavaObject
	{
		int ItemId { get; } int GroupId { get; } int Order { get; } bool IsVisible { get; } bool IsEnabled { get; } View ActionView { get; } Java.Lang.ICharSequence TitleFormatted { get; }
		IMenuItem SetActionView(View view); IMenuItem SetActionView(int resId); IMenuItem SetEnabled(bool enabled); IMenuItem SetTitle(int title); IMenuItem SetTitle(Java.Lang.ICharSequence title); IMenuItem SetTitle(string title); IMenuItem SetVisible(bool visible); IMenuItem SetIcon(int iconRes); IMenuItem SetShowAsAction(ShowAsAction actionEnum);
	}
	[Flags] public enum ShowAsAction { Never = 0, IfRoom = 1, Always = 2, WithText = 4, CollapseActionView = 8 }
	/// <summary>A menu that keeps its items in order.</summary>
	public class Menu : Java.Lang.Object, IMenu
	{
		readonly List<MenuItem> _items = new();
		public Menu(Context context) { Context = context; }
		public Context Context { get; }
		public IReadOnlyList<IMenuItem> Items => _items;
		public IMenuItem Add(int groupId, int itemId, int order, int titleRes) => Add(groupId, itemId, order, Context.GetString(titleRes));
		public IMenuItem Add(int groupId, int itemId, int order, Java.Lang.ICharSequence title) => Add(groupId, itemId, order, title?.ToString());
		public IMenuItem Add(string title) => Add(0, 0, 0, title);
		public IMenuItem Add(int groupId, int itemId, int order, string title) { var item = new MenuItem(Context, groupId, itemId, order) { Title = title }; var at = _items.FindLastIndex(i => i.Order <= order) + 1; _items.Insert(at, item); return item; }
		public void Clear() => _items.Clear();
		public IMenuItem FindItem(int id) => _items.FirstOrDefault(i => i.ItemId == id);
		public IMenuItem GetItem(int index) => _items[index];
		public int Size() => _items.Count;
		public void RemoveItem(int id) => _items.RemoveAll(i => i.ItemId == id);
	}
	public class MenuItem : Java.Lang.Object, IMenuItem
	{
		readonly Context _context;
		public MenuItem(Context context, int groupId, int itemId, int order) { _context = context; GroupId = groupId; ItemId = itemId; Order = order; }
		public int ItemId { get; } public int GroupId { get; } public int Order { get; }
		public string Title { get; set; }
		public int IconRes { get; private set; }
		public bool IsVisible { get; private set; } = true;
		public bool IsEnabled { get; private set; } = true;
		public View ActionView { get; private set; }
		public Java.Lang.ICharSequence TitleFormatted => Title == null ? null : new Java.Lang.String(Title);
		public IMenuItem SetActionView(View view) { ActionView = view; return this; }
		public IMenuItem SetActionView(int resId) { ActionView = LayoutInflater.From(_context).Inflate(resId, null, false); return this; }
		public IMenuItem SetEnabled(bool enabled) { IsEnabled = enabled; return this; }
		public IMenuItem SetTitle(int title) { Title = _context.GetString(title); return this; }
		public IMenuItem SetTitle(Java.Lang.ICharSequence title) { Title = title?.ToString(); return this; }
		public IMenuItem SetTitle(string title) { Title = title; return this; }
		public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }
		public IMenuItem SetIcon(int iconRes) { IconRes = iconRes; return this; }
		/// <summary>
		/// The argument is ignored here; on Android it sets how the item shows in the app bar.
		/// </summary>
		public IMenuItem SetShowAsAction(ShowAsAction actionEnum) => this;
	}

	/// <summary>A window: its decor view (attached as the window shows) holds the content frame (id android:id/content).</summary>
	public class Window : Java.Lang.Object
	{
		public Window(Context context)
		{
			Context = context;
			DecorView = new Widget.FrameLayout(context);
			Content = new Widget.FrameLayout(context) { Id = Android.Resource.Id.Content };
			DecorView.AddView(Content);
		}
		/// <summary>As the window manager adds the window (after the activity's resume, or as a dialog shows): its views attach.</summary>
		internal void Attach() => DecorView.DispatchAttached(true);
		public Context Context { get; }
		public ViewGroup DecorView { get; }
		internal ViewGroup Content { get; }
		public WindowManagerFlags Flags { get; private set; }
		public int StatusBarColor { get; private set; }
		public int NavigationBarColor { get; private set; }
		public void AddFlags(WindowManagerFlags flags) => Flags |= flags;
		public void ClearFlags(WindowManagerFlags flags) => Flags &= ~flags;
		public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) => Flags = (Flags & ~mask) | (flags & mask);
		public void SetStatusBarColor(Color color) => StatusBarColor = color;
		public void SetNavigationBarColor(Color color) => NavigationBarColor = color;
		/// <summary>
		/// Empty here; on Android it sets how the window adjusts when the soft keyboard shows.
		/// </summary>
		public void SetSoftInputMode(SoftInput mode) { }
	}
	[Flags] public enum SoftInput { AdjustResize = 16, AdjustPan = 32, StateHidden = 2 }

	public sealed class MotionEvent : Java.Lang.Object
	{
		MotionEvent(MotionEventActions action, float x, float y) { Action = action; X = x; Y = y; }
		/// <summary>
		/// downTime, eventTime and metaState are dropped, and RawX/RawY equal GetX/GetY, whereas on
		/// Android raw coordinates are on screen and GetX/GetY are relative to the view.
		/// </summary>
		public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState) => new(action, x, y);
		public MotionEventActions Action { get; }
		public MotionEventActions ActionMasked => Action;
		float X { get; } float Y { get; }
		public float RawX => X; public float RawY => Y;
		public float GetX() => X;
		public float GetY() => Y;
	}
	/// <summary>Tells its listener of a down and of a single tap; no flings are detected.</summary>
	public class GestureDetector : Java.Lang.Object
	{
		readonly IOnGestureListener _listener;
		public GestureDetector(Context context, IOnGestureListener listener) { _listener = listener; }
		public GestureDetector(IOnGestureListener listener) { _listener = listener; }
		/// <summary>
		/// Any Up counts as a single tap here, even after a move, while Android's detector reports
		/// OnSingleTapUp only for a tap that stayed within touch slop and was not a long press.
		/// </summary>
		public bool OnTouchEvent(MotionEvent e) => e.Action switch { MotionEventActions.Down => _listener.OnDown(e), MotionEventActions.Up => _listener.OnSingleTapUp(e), _ => false };
		public interface IOnGestureListener : IJavaObject { bool OnDown(MotionEvent e); bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY); bool OnSingleTapUp(MotionEvent e); }
		public class SimpleOnGestureListener : Java.Lang.Object, IOnGestureListener
		{
			public virtual bool OnDown(MotionEvent e) => false;
			public virtual bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY) => false;
			public virtual bool OnSingleTapUp(MotionEvent e) => false;
		}
	}

	/// <summary>Animates nothing: on the next loop turn the targets are set, then the start and end actions and the listener run.</summary>
	public class ViewPropertyAnimator : Java.Lang.Object
	{
		readonly View _view; readonly List<Action<View>> _targets = new();
		Java.Lang.IRunnable _start, _end; Animation.Animator.IAnimatorListener _listener; bool _scheduled; long _delay;
		internal ViewPropertyAnimator(View view) { _view = view; }
		ViewPropertyAnimator Target(Action<View> set) { _targets.Add(set); return Schedule(); }
		ViewPropertyAnimator Schedule() { if (!_scheduled) { _scheduled = true; Looper.MainLooper.Post(Run, _delay); } return this; }
		void Run()
		{
			_scheduled = false; var targets = _targets.ToList(); var start = _start; var end = _end; var listener = _listener;
			_targets.Clear(); _start = _end = null;
			start?.Run(); listener?.OnAnimationStart(null);
			targets.ForEach(t => t(_view));
			listener?.OnAnimationEnd(null); end?.Run();
		}
		public ViewPropertyAnimator Alpha(float value) => Target(v => v.Alpha = value);
		public ViewPropertyAnimator Rotation(float value) => Target(v => v.Rotation = value);
		public ViewPropertyAnimator ScaleX(float value) => Target(v => v.ScaleX = value);
		public ViewPropertyAnimator ScaleY(float value) => Target(v => v.ScaleY = value);
		public ViewPropertyAnimator TranslationX(float value) => Target(v => v.TranslationX = value);
		public ViewPropertyAnimator TranslationY(float value) => Target(v => v.TranslationY = value);
		public ViewPropertyAnimator TranslationXBy(float value) => Target(v => v.TranslationX += value);
		/// <summary>
		/// The duration and the interpolator are ignored here, while Android animates over them.
		/// </summary>
		public ViewPropertyAnimator SetDuration(long duration) => this;
		public ViewPropertyAnimator SetStartDelay(long delay) { _delay = delay; return this; }
		public ViewPropertyAnimator SetInterpolator(Animation.ITimeInterpolator interpolator) => this;
		public ViewPropertyAnimator SetListener(Animation.Animator.IAnimatorListener listener) { _listener = listener; return Schedule(); }
		public ViewPropertyAnimator WithStartAction(Java.Lang.IRunnable runnable) { _start = runnable; return Schedule(); }
		public ViewPropertyAnimator WithEndAction(Java.Lang.IRunnable runnable) { _end = runnable; return Schedule(); }
		public void Start() => Schedule();
		public void Cancel() { _targets.Clear(); _start = _end = null; }
	}
}

namespace Android.Views.Accessibility
{
	public enum EventTypes { ViewClicked = 1, ViewFocused = 8, Announcement = 16384 }
	/// <summary>Accessibility state. The screen reader (TalkBack) is a device setting that outlives the app: on while the file "talkback" is in the device's data folder (the screen's "talkback on|off" switches it).</summary>
	public class AccessibilityManager : Java.Lang.Object
	{
		internal static string ScreenReaderSetting => System.IO.Path.Combine(Content.Context.DataDirectory, "talkback");
		/// <summary>
		/// Both flags can be set here and are read from the setting file only once, when the
		/// manager is made; on Android they are read-only and follow the live service state.
		/// </summary>
		public bool IsEnabled { get; set; } = System.IO.File.Exists(ScreenReaderSetting);
		public bool IsTouchExplorationEnabled { get; set; } = System.IO.File.Exists(ScreenReaderSetting);
	}
}

namespace Android.Views.InputMethods
{
	[Flags] public enum HideSoftInputFlags { None = 0, ImplicitOnly = 1 }
	[Flags] public enum ShowFlags { Implicit = 1, Forced = 2 }
	public enum ImeAction { Unspecified = 0, None = 1, Go = 2, Search = 3, Send = 4, Next = 5, Done = 6 }
	/// <summary>Keeps whether the soft keyboard is up.</summary>
	public class InputMethodManager : Java.Lang.Object
	{
		public bool IsShowing { get; private set; }
		public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) { var was = IsShowing; IsShowing = false; return was; }
		public bool HideSoftInputFromWindow(IBinder windowToken, int flags) => HideSoftInputFromWindow(windowToken, (HideSoftInputFlags)flags);
		/// <summary>
		/// The keyboard is always marked shown and true returned; on Android the call can return
		/// false when the request is not handled.
		/// </summary>
		public bool ShowSoftInput(View view, ShowFlags flags) { IsShowing = true; return true; }
	}
}

namespace Android.Views.Animations
{
	public class Animation : Java.Lang.Object { public long Duration { get; set; } }
	public class BaseInterpolator : Java.Lang.Object, Android.Animation.ITimeInterpolator { public virtual float GetInterpolation(float input) => input; }
	public class AccelerateDecelerateInterpolator : BaseInterpolator { public override float GetInterpolation(float t) => (float)(Math.Cos((t + 1) * Math.PI) / 2 + 0.5); }
	public class AccelerateInterpolator : BaseInterpolator { public override float GetInterpolation(float t) => t * t; }
	public class DecelerateInterpolator : BaseInterpolator { public override float GetInterpolation(float t) => 1 - (1 - t) * (1 - t); }
	public class OvershootInterpolator : BaseInterpolator { public override float GetInterpolation(float t) { t -= 1; return t * t * (3 * t + 2) + 1; } }
	/// <summary>
	/// The id is ignored and each call gives a new animation with Duration 300, while Android loads
	/// the animation resource; StartAnimation runs nothing here.
	/// </summary>
	public static class AnimationUtils { public static Animation LoadAnimation(Content.Context context, int id) => new() { Duration = 300 }; }
}
