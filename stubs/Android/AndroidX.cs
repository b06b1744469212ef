// Stand-in for the Android platform: AndroidX (AppCompat, Fragment, ViewPager, RecyclerView, DrawerLayout, CoordinatorLayout, SwipeRefreshLayout, Core, Browser).
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace AndroidX.Activity
{
	/// <summary>Without callbacks of its own, back does what the activity's base does: it finishes.</summary>
	public sealed class OnBackPressedDispatcher : Java.Lang.Object { readonly Android.App.Activity _activity; internal OnBackPressedDispatcher(Android.App.Activity activity) { _activity = activity; } public void OnBackPressed() => _activity.Finish(); }
}

namespace AndroidX.Fragment.App
{
	public class FragmentActivity : Android.App.Activity
	{
		FragmentManager _fragments;
		public FragmentActivity() { }
		protected FragmentActivity(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
		public FragmentManager SupportFragmentManager => _fragments ??= new FragmentManager(this);
		protected override void OnStart() { base.OnStart(); SupportFragmentManager.Each(f => f.OnStart()); }
		protected override void OnResume() { base.OnResume(); SupportFragmentManager.Each(f => f.OnResume()); }
		protected override void OnPause() { SupportFragmentManager.Each(f => f.OnPause()); base.OnPause(); }
		protected override void OnStop() { SupportFragmentManager.Each(f => f.OnStop()); base.OnStop(); }
		protected override void OnDestroy() { SupportFragmentManager.Each(f => f.OnDestroy()); base.OnDestroy(); }
	}
	/// <summary>The fragments of an activity; adding one runs its lifecycle up to where the activity is.</summary>
	public class FragmentManager : Java.Lang.Object
	{
		readonly List<Fragment> _fragments = new();
		internal FragmentManager(FragmentActivity activity) { Activity = activity; }
		internal FragmentActivity Activity { get; }
		public IList<Fragment> Fragments { get { lock (_fragments) return _fragments.ToList(); } }
		internal void Each(Action<Fragment> call) { foreach (var f in Fragments) if (!f.Disposed) call(f); }
		internal View Add(Fragment fragment, ViewGroup container)
		{
			lock (_fragments) if (_fragments.Contains(fragment)) return fragment.View; else _fragments.Add(fragment);
			fragment.Activity = Activity; fragment.IsAdded = true;
			fragment.OnAttach(Activity); fragment.OnCreate(fragment.Arguments);
			fragment.View = fragment.OnCreateView(Activity.LayoutInflater, container, null);
			if (fragment.View != null) fragment.OnViewCreated(fragment.View, null);
			// The fragment runs through to OnResume at once, whatever state the activity is in,
			// and it never gets a saved state; Android commits the transaction later and brings
			// the fragment only up to its host's state.
			fragment.OnStart(); fragment.OnResume();
			return fragment.View;
		}
		internal void Remove(Fragment fragment)
		{
			lock (_fragments) if (!_fragments.Remove(fragment)) return;
			if (!fragment.Disposed) { fragment.OnPause(); fragment.OnStop(); fragment.OnDestroyView(); fragment.OnDestroy(); }
			fragment.IsAdded = false;
			if (fragment.View?.Parent is ViewGroup p) p.RemoveView(fragment.View);
		}
	}
	public class Fragment : Java.Lang.Object
	{
		public Fragment() { }
		protected Fragment(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
		public FragmentActivity Activity { get; internal set; }
		public Context Context => Activity;
		/// <summary>
		/// Falls back to the system resources when the fragment is not attached, while AndroidX's
		/// Fragment throws IllegalStateException instead.
		/// </summary>
		public Resources Resources => Activity?.Resources ?? Resources.System;
		public Bundle Arguments { get; set; }
		public View View { get; internal set; }
		public bool IsAdded { get; internal set; }
		public virtual bool UserVisibleHint { get; set; } = true;
		public static Fragment Instantiate(Context context, string fname) => (Fragment)Activator.CreateInstance(Type.GetType(fname, true));
		public void StartActivity(Intent intent) => Activity.StartActivity(intent);
		public void StartActivityForResult(Intent intent, int requestCode) => Activity.StartActivityForResult(intent, requestCode);
		public string GetString(int resId) => Resources.GetString(resId);
		public void RequestPermissions(string[] permissions, int requestCode) => Activity.RequestPermissions(permissions, requestCode);
		public virtual void OnAttach(Context context) { }
		public virtual void OnCreate(Bundle savedInstanceState) { }
		public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
		public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }
		public virtual void OnStart() { }
		public virtual void OnResume() { }
		public virtual void OnPause() { }
		public virtual void OnStop() { }
		public virtual void OnDestroyView() { }
		public virtual void OnDestroy() { }
	}
	public abstract class FragmentPagerAdapter : ViewPager.Widget.PagerAdapter
	{
		public const int BehaviorSetUserVisibleHint = 0, BehaviorResumeOnlyCurrentFragment = 1;
		readonly FragmentManager _fm; readonly Dictionary<long, Fragment> _made = new(); readonly int _behavior; Fragment _primary;
		protected FragmentPagerAdapter(FragmentManager fm) { _fm = fm; }
		protected FragmentPagerAdapter(FragmentManager fm, int behavior) : this(fm) { _behavior = behavior; }
		/// <summary>As Android's does unless only the current fragment is resumed: the shown page's fragment alone is told it is visible to the user.</summary>
		public override void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object @object)
		{
			// With BehaviorResumeOnlyCurrentFragment nothing is done here, so every fragment that
			// was made stays resumed; Android limits the other pages to started and resumes only
			// the shown one.
			if (@object is not Fragment f || f == _primary || _behavior == BehaviorResumeOnlyCurrentFragment) return;
			if (_primary != null) _primary.UserVisibleHint = false;
			(_primary = f).UserVisibleHint = true;
		}
		protected FragmentPagerAdapter(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
		public abstract Fragment GetItem(int position);
		public virtual long GetItemId(int position) => position;
		/// <summary>A fragment is made once per item id and kept.</summary>
		public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
		{
			var id = GetItemId(position);
			if (!_made.TryGetValue(id, out var f)) _made[id] = f = GetItem(position);
			if (f != _primary && _behavior != BehaviorResumeOnlyCurrentFragment) f.UserVisibleHint = false;
			var view = _fm.Add(f, container);
			if (view != null && view.Parent == null) container.AddView(view);
			return f;
		}
		/// <summary>The page's fragment leaves the pager (Android detaches it; here it is removed and not made again).</summary>
		public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object) { if (@object is not Fragment f) return; foreach (var k in _made.Where(p => p.Value == f).Select(p => p.Key).ToList()) _made.Remove(k); _fm.Remove(f); }
	}
	public abstract class FragmentStatePagerAdapter : ViewPager.Widget.PagerAdapter
	{
		readonly FragmentManager _fm;
		/// <summary>
		/// The behavior argument is ignored here, so neither visibility hints nor lifecycle limits
		/// are applied.
		/// </summary>
		protected FragmentStatePagerAdapter(FragmentManager fm, int behavior) { _fm = fm; }
		protected FragmentStatePagerAdapter(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
		public abstract Fragment GetItem(int position);
		/// <summary>
		/// GetItem is called each time a page is made and no state is saved; Android reuses a
		/// fragment it still holds for the position and restores the saved state into one that it
		/// makes again.
		/// </summary>
		public override Java.Lang.Object InstantiateItem(ViewGroup container, int position) { var f = GetItem(position); var view = _fm.Add(f, container); if (view != null && view.Parent == null) container.AddView(view); return f; }
		public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object) { if (@object is Fragment f) _fm.Remove(f); }
	}
}

namespace AndroidX.ViewPager.Widget
{
	public abstract class PagerAdapter : Java.Lang.Object
	{
		public const int PositionUnchanged = -1, PositionNone = -2;
		internal event Action Changed;
		protected PagerAdapter() { }
		protected PagerAdapter(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
		public abstract int Count { get; }
		public virtual int GetItemPosition(Java.Lang.Object @object) => PositionUnchanged;
		public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position) => null;
		public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position) => null;
		public virtual void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object) { }
		public virtual void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object @object) { }
		public virtual void NotifyDataSetChanged() => Changed?.Invoke();
	}
	/// <summary>Makes the pages within OffscreenPageLimit of the current one; selecting a page raises PageSelected.</summary>
	public class ViewPager : ViewGroup
	{
		PagerAdapter _adapter; int _current, _limit = 1; readonly Dictionary<int, Java.Lang.Object> _pages = new();
		public ViewPager(Context context) : base(context) { }
		public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs) { }
		protected ViewPager(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
		public event EventHandler<PageSelectedEventArgs> PageSelected;
		public PagerAdapter Adapter
		{
			get => _adapter;
			set { if (_adapter != null) { _adapter.Changed -= DataSetChanged; foreach (var p in _pages) _adapter.DestroyItem(this, p.Key, p.Value); _pages.Clear(); } _adapter = value; _current = 0; if (value != null) { value.Changed += DataSetChanged; Populate(); } }
		}
		public int CurrentItem { get => _current; set => SetCurrentItem(value, true); }
		public int OffscreenPageLimit { get => _limit; set { _limit = Math.Max(1, value); Populate(); } }
		/// <summary>The page object (a fragment, for the fragment adapters) at a position, once made.</summary>
		public Java.Lang.Object GetPage(int position) => _pages.TryGetValue(position, out var p) ? p : null;
		public void SetCurrentItem(int item, bool smoothScroll)
		{
			if (_adapter == null) return;
			item = Math.Clamp(item, 0, Math.Max(0, _adapter.Count - 1));
			var changed = item != _current; _current = item; Populate();
			if (changed) PageSelected?.Invoke(this, new PageSelectedEventArgs(item));
		}
		void DataSetChanged()
		{
			foreach (var p in _pages.ToList()) if (p.Key >= _adapter.Count || _adapter.GetItemPosition(p.Value) == PagerAdapter.PositionNone) { _adapter.DestroyItem(this, p.Key, p.Value); _pages.Remove(p.Key); }
			if (_current >= _adapter.Count) _current = Math.Max(0, _adapter.Count - 1);
			Populate();
		}
		void Populate()
		{
			if (_adapter == null) return;
			foreach (var p in _pages.Where(p => Math.Abs(p.Key - _current) > _limit).ToList()) { _adapter.DestroyItem(this, p.Key, p.Value); _pages.Remove(p.Key); }
			for (var i = Math.Max(0, _current - _limit); i < Math.Min(_adapter.Count, _current + _limit + 1); i++) if (!_pages.ContainsKey(i)) _pages[i] = _adapter.InstantiateItem(this, i);
			if (_pages.TryGetValue(_current, out var primary)) _adapter.SetPrimaryItem(this, _current, primary);
		}
		public class PageSelectedEventArgs : EventArgs { public PageSelectedEventArgs(int position) { Position = position; } public int Position { get; } }
	}
}

namespace AndroidX.RecyclerView.Widget
{
	/// <summary>Lays nothing out: every item gets a bound holder, as children in order; changes rebuild them on the next loop turn.</summary>
	public class RecyclerView : ViewGroup
	{
		Adapter _adapter; bool _pending; int _laidOut; readonly List<ItemDecoration> _decorations = new(); readonly List<OnScrollListener> _scroll = new(); readonly List<IOnItemTouchListener> _touch = new();
		readonly Dictionary<View, ViewHolder> _holders = new();
		public RecyclerView(Context context) : base(context) { }
		public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public RecyclerView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }
		protected RecyclerView(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
		public LayoutManager GetLayoutManager() => _layout;
		LayoutManager _layout;
		public void SetLayoutManager(LayoutManager layout) { _layout = layout; if (layout != null) layout.Owner = this; }
		public Adapter GetAdapter() => _adapter;
		public void SetAdapter(Adapter adapter)
		{
			if (_adapter != null) { _adapter.Changed -= Schedule; _adapter.OnDetachedFromRecyclerView(this); }
			_adapter = adapter;
			if (adapter != null) { adapter.Changed += Schedule; adapter.OnAttachedToRecyclerView(this); }
			Rebuild();
		}
		/// <summary>
		/// Decorations are only stored: nothing here asks them for offsets or calls OnDraw, unlike
		/// Android's layout and draw passes.
		/// </summary>
		public void AddItemDecoration(ItemDecoration decor) => _decorations.Add(decor);
		public void RemoveItemDecoration(ItemDecoration decor) => _decorations.Remove(decor);
		public void AddOnScrollListener(OnScrollListener listener) => _scroll.Add(listener);
		public void RemoveOnScrollListener(OnScrollListener listener) => _scroll.Remove(listener);
		/// <summary>
		/// Touch listeners are only stored here and never receive events.
		/// </summary>
		public void AddOnItemTouchListener(IOnItemTouchListener listener) => _touch.Add(listener);
		/// <summary>
		/// Does nothing here because every item is already a child; Android scrolls through the
		/// layout manager.
		/// </summary>
		public void ScrollToPosition(int position) { }
		public void SmoothScrollToPosition(int position) { }
		public bool HasFixedSize { get; private set; }
		public void SetHasFixedSize(bool hasFixedSize) => HasFixedSize = hasFixedSize;
		public View FindChildViewUnder(float x, float y) => Children.FirstOrDefault(c => x >= c.GetX() && x < c.GetX() + c.Width && y >= c.GetY() && y < c.GetY() + c.Height);
		public int GetChildAdapterPosition(View child) => _holders.TryGetValue(child, out var h) ? h.AdapterPosition : -1;
		public ViewHolder GetChildViewHolder(View child) => _holders.TryGetValue(child, out var h) ? h : null;
		public ViewHolder FindViewHolderForAdapterPosition(int position) => _holders.Values.FirstOrDefault(h => h.AdapterPosition == position);
		void Schedule() { if (_pending) return; _pending = true; Looper.MainLooper.Post(Rebuild, 0); }
		void Rebuild()
		{
			_pending = false; RemoveAllViews(); _holders.Clear();
			for (var i = 0; _adapter != null && i < _adapter.ItemCount; i++)
			{
				var h = _adapter.CreateViewHolder(this, _adapter.GetItemViewType(i));
				_adapter.BindViewHolder(h, i);
				if (h.ItemView.Parent is ViewGroup p) p.RemoveView(h.ItemView);
				AddView(h.ItemView); _holders[h.ItemView] = h;
			}
			// As after a layout pass: the listeners hear of it when the visible items changed (here: every item is visible).
			if (_laidOut == (_laidOut = _adapter?.ItemCount ?? 0)) return;
			foreach (var l in _scroll.ToList()) l.OnScrolled(this, 0, 0);
		}

		public abstract class Adapter : Java.Lang.Object
		{
			internal event Action Changed;
			protected Adapter() { }
			protected Adapter(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
			public abstract int ItemCount { get; }
			public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
			public abstract void OnBindViewHolder(ViewHolder holder, int position);
			public virtual int GetItemViewType(int position) => 0;
			public virtual long GetItemId(int position) => -1;
			public bool HasStableIds { get; set; }
			public virtual void OnAttachedToRecyclerView(RecyclerView recyclerView) { }
			public virtual void OnDetachedFromRecyclerView(RecyclerView recyclerView) { }
			public ViewHolder CreateViewHolder(ViewGroup parent, int viewType) { var h = OnCreateViewHolder(parent, viewType); h.ItemViewType = viewType; return h; }
			public void BindViewHolder(ViewHolder holder, int position) { holder.AdapterPosition = position; OnBindViewHolder(holder, position); }
			public virtual void NotifyDataSetChanged() => Changed?.Invoke();
			/// <summary>
			/// Each of these notifications, whatever its range or payload, schedules a full rebuild
			/// of every holder here; Android passes the exact range to its observers and updates
			/// only those items.
			/// </summary>
			public void NotifyItemChanged(int position) => Changed?.Invoke();
			public void NotifyItemChanged(int position, Java.Lang.Object payload) => Changed?.Invoke();
			public void NotifyItemInserted(int position) => Changed?.Invoke();
			public void NotifyItemRemoved(int position) => Changed?.Invoke();
			public void NotifyItemMoved(int fromPosition, int toPosition) => Changed?.Invoke();
			public void NotifyItemRangeChanged(int positionStart, int itemCount) => Changed?.Invoke();
			public void NotifyItemRangeInserted(int positionStart, int itemCount) => Changed?.Invoke();
			public void NotifyItemRangeRemoved(int positionStart, int itemCount) => Changed?.Invoke();
		}
		public abstract class ViewHolder : Java.Lang.Object
		{
			protected ViewHolder(View itemView) { ItemView = itemView ?? throw new ArgumentNullException(nameof(itemView)); }
			protected ViewHolder(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
			public View ItemView { get; }
			public int AdapterPosition { get; internal set; } = -1;
			/// <summary>
			/// Always equals AdapterPosition here; in Android the two can differ while adapter
			/// updates wait for the next layout.
			/// </summary>
			public int LayoutPosition => AdapterPosition;
			public int BindingAdapterPosition => AdapterPosition;
			public int ItemViewType { get; internal set; }
		}
		public abstract class LayoutManager : Java.Lang.Object
		{
			internal RecyclerView Owner;
			protected LayoutManager() { }
			protected LayoutManager(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
			public int ItemCount => Owner?.GetAdapter()?.ItemCount ?? 0;
			public virtual bool SupportsPredictiveItemAnimations() => false;
		}
		public abstract class ItemDecoration : Java.Lang.Object
		{
			public virtual void GetItemOffsets(Rect outRect, View view, RecyclerView parent, State state) => outRect.Set(0, 0, 0, 0);
			public virtual void OnDraw(Canvas c, RecyclerView parent, State state) { }
		}
		public abstract class OnScrollListener : Java.Lang.Object { public virtual void OnScrolled(RecyclerView recyclerView, int dx, int dy) { } public virtual void OnScrollStateChanged(RecyclerView recyclerView, int newState) { } }
		public interface IOnItemTouchListener : IJavaObject { bool OnInterceptTouchEvent(RecyclerView rv, MotionEvent e); void OnTouchEvent(RecyclerView rv, MotionEvent e); void OnRequestDisallowInterceptTouchEvent(bool disallowIntercept); }
		public class SimpleOnItemTouchListener : Java.Lang.Object, IOnItemTouchListener
		{
			public virtual bool OnInterceptTouchEvent(RecyclerView rv, MotionEvent e) => false;
			public virtual void OnTouchEvent(RecyclerView rv, MotionEvent e) { }
			public virtual void OnRequestDisallowInterceptTouchEvent(bool disallowIntercept) { }
		}
		public class State : Java.Lang.Object { public int ItemCount { get; internal set; } }
	}
	/// <summary>Every item counts as visible: nothing scrolls out.</summary>
	public class LinearLayoutManager : RecyclerView.LayoutManager
	{
		public const int Horizontal = 0, Vertical = 1;
		protected LinearLayoutManager(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
		public LinearLayoutManager(Context context) { }
		public LinearLayoutManager(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) { }
		public LinearLayoutManager(Context context, int orientation, bool reverseLayout) { Orientation = orientation; }
		public int Orientation { get; set; } = Vertical;
		public int FindFirstVisibleItemPosition() => ItemCount > 0 ? 0 : -1;
		public int FindLastVisibleItemPosition() => ItemCount - 1;
		public int FindFirstCompletelyVisibleItemPosition() => FindFirstVisibleItemPosition();
	}
	public class GridLayoutManager : LinearLayoutManager
	{
		SpanSizeLookup _lookup = new DefaultSpanSizeLookup();
		public GridLayoutManager(Context context, int spanCount) : base(context) { SpanCount = spanCount; }
		public GridLayoutManager(Context context, int spanCount, int orientation, bool reverseLayout) : base(context, orientation, reverseLayout) { SpanCount = spanCount; }
		/// <summary>
		/// Any span count is accepted here, while Android throws IllegalArgumentException for a
		/// count below 1.
		/// </summary>
		public int SpanCount { get; set; }
		public SpanSizeLookup GetSpanSizeLookup() => _lookup;
		public void SetSpanSizeLookup(SpanSizeLookup lookup) => _lookup = lookup ?? new DefaultSpanSizeLookup();
		public abstract class SpanSizeLookup : Java.Lang.Object { protected SpanSizeLookup() { } protected SpanSizeLookup(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { } public abstract int GetSpanSize(int position); }
		sealed class DefaultSpanSizeLookup : SpanSizeLookup { public override int GetSpanSize(int position) => 1; }
	}
}

namespace AndroidX.AppCompat.App
{
	using AndroidX.AppCompat.Widget;
	public class ActionBar : Java.Lang.Object
	{
		internal ActionBar(Toolbar toolbar) { Toolbar = toolbar; }
		internal Toolbar Toolbar { get; }
		public string Title { get => Toolbar.Title; set => Toolbar.Title = value; }
		public bool DisplayHomeAsUpEnabled { get; private set; }
		public bool DisplayShowTitleEnabled { get; private set; } = true;
		public bool HomeButtonEnabled { get; private set; }
		public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => DisplayHomeAsUpEnabled = showHomeAsUp;
		public void SetDisplayShowTitleEnabled(bool showTitle) => DisplayShowTitleEnabled = showTitle;
		public void SetHomeButtonEnabled(bool enabled) => HomeButtonEnabled = enabled;
	}
	public class AppCompatActivity : Fragment.App.FragmentActivity
	{
		AndroidX.Activity.OnBackPressedDispatcher _back;
		public AppCompatActivity() { }
		protected AppCompatActivity(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
		public ActionBar SupportActionBar { get; private set; }
		public AndroidX.Activity.OnBackPressedDispatcher OnBackPressedDispatcher => _back ??= new(this);
		/// <summary>The toolbar becomes the action bar: the options menu is built into its menu.</summary>
		public void SetSupportActionBar(Toolbar toolbar) { SupportActionBar = toolbar == null ? null : new ActionBar(toolbar); if (toolbar != null) Looper.MainLooper.Post(() => toolbar.Menu = PerformCreateOptionsMenu(), 0); }
	}
}

namespace AndroidX.AppCompat.Widget
{
	public class Toolbar : ViewGroup
	{
		public Toolbar(Context context) : base(context) { }
		public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs) { }
		protected Toolbar(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
		public string Title { get; set; }
		public Drawable NavigationIcon { get; set; }
		public Drawable OverflowIcon { get; set; }
		public string NavigationContentDescription { get; set; }
		public int TitleTextAppearance { get; private set; }
		public int? TitleTextColor { get; private set; }
		/// <summary>The options menu shown in the toolbar.</summary>
		public IMenu Menu { get; internal set; }
		public void SetTitleTextAppearance(Context context, int resId) => TitleTextAppearance = resId;
		public void SetTitleTextColor(int color) => TitleTextColor = color;
	}
	public class AppCompatImageView : ImageView
	{
		public AppCompatImageView(Context context) : base(context) { }
		public AppCompatImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public AppCompatImageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }
		protected AppCompatImageView(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
	}
	public class SearchView : LinearLayout
	{
		/// <summary>As AndroidX's does, builds its views from the layout abc_search_view (the app ships it); its text field's action is search.</summary>
		public SearchView(Context context) : base(context) { Build(context); }
		public SearchView(Context context, IAttributeSet attrs) : base(context, attrs) { Build(context); }
		protected SearchView(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
		void Build(Context context)
		{
			if (!Resources.Names.TryGetValue("layout/abc_search_view", out var layout)) return;
			LayoutInflater.From(context).Inflate(layout, this, true);
			if (Resources.Names.TryGetValue("id/search_src_text", out var text) && FindViewById(text) is EditText edit) edit.ImeOptions = Android.Views.InputMethods.ImeAction.Search;
		}
		public int MaxWidth { get; set; } = int.MaxValue;
	}
	public class SwitchCompat : CompoundButton { public SwitchCompat(Context context) : base(context) { } public SwitchCompat(Context context, IAttributeSet attrs) : base(context, attrs) { } }
}

namespace AndroidX.Browser.CustomTabs
{
	public sealed class CustomTabColorSchemeParams : Java.Lang.Object
	{
		public int? ToolbarColor { get; private set; } public int? SecondaryToolbarColor { get; private set; } public int? NavigationBarColor { get; private set; }
		public sealed class Builder : Java.Lang.Object
		{
			readonly CustomTabColorSchemeParams _p = new();
			public Builder SetToolbarColor(int color) { _p.ToolbarColor = color; return this; }
			public Builder SetSecondaryToolbarColor(int color) { _p.SecondaryToolbarColor = color; return this; }
			public Builder SetNavigationBarColor(int color) { _p.NavigationBarColor = color; return this; }
			/// <summary>
			/// Returns the same instance on every call, so setters used after Build change params
			/// already built; Android's Build makes a new object each time.
			/// </summary>
			public CustomTabColorSchemeParams Build() => _p;
		}
	}
	/// <summary>Opens a URL as a view intent through the host's activity starter.</summary>
	public sealed class CustomTabsIntent : Java.Lang.Object
	{
		CustomTabsIntent(CustomTabColorSchemeParams colors) { Colors = colors; Intent = new Intent(Intent.ActionView); }
		public CustomTabColorSchemeParams Colors { get; }
		public Intent Intent { get; }
		/// <summary>
		/// The colours stay on Colors only and the intent gets no Custom Tabs extras, so the
		/// started activity receives a plain view intent.
		/// </summary>
		public void LaunchUrl(Context context, Android.Net.Uri url) { Intent.Data = url; context.StartActivity(Intent); }
		public sealed class Builder : Java.Lang.Object
		{
			CustomTabColorSchemeParams _colors;
			public Builder SetDefaultColorSchemeParams(CustomTabColorSchemeParams colorSchemeParams) { _colors = colorSchemeParams; return this; }
			public CustomTabsIntent Build() => new(_colors);
		}
	}
}

namespace AndroidX.CoordinatorLayout.Widget
{
	public class CoordinatorLayout : ViewGroup
	{
		public CoordinatorLayout(Context context) : base(context) { }
		public CoordinatorLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public new class LayoutParams : MarginLayoutParams { public LayoutParams(int width, int height) : base(width, height) { } public LayoutParams(ViewGroup.LayoutParams source) : base(source) { } public Behavior Behavior { get; set; } }
		public abstract class Behavior : Java.Lang.Object
		{
			protected Behavior() { }
			protected Behavior(Context context, IAttributeSet attrs) { }
			protected Behavior(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
			public virtual bool LayoutDependsOn(CoordinatorLayout parent, Java.Lang.Object child, View dependency) => false;
			public virtual bool OnDependentViewChanged(CoordinatorLayout parent, Java.Lang.Object child, View dependency) => false;
		}
	}
}

namespace AndroidX.Core.App
{
	public static class ActivityCompat
	{
		/// <summary>The stand-in user grants what is asked; the requests are kept.</summary>
		public static readonly List<string> Requested = new();
		/// <summary>
		/// The request code is ignored and no result reaches the activity here; Android delivers
		/// the outcome later through OnRequestPermissionsResult.
		/// </summary>
		public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode) { lock (Requested) Requested.AddRange(permissions); foreach (var p in permissions) Content.ContextCompat.Granted.Add(p); }
	}
}
namespace AndroidX.Core.Content
{
	public static class ContextCompat
	{
		internal static readonly HashSet<string> Granted = new() { Android.Manifest.Permission.Internet };
		public static Permission CheckSelfPermission(Context context, string permission) { lock (Granted) return Granted.Contains(permission) ? Permission.Granted : Permission.Denied; }
		public static int GetColor(Context context, int id) => context.Resources.GetColor(id, null);
		public static Drawable GetDrawable(Context context, int id) => new ResourceDrawable(id);
	}
}
namespace AndroidX.Core.Graphics
{
	public static class ColorUtils
	{
		/// <summary>Hue (0-360), saturation and lightness (0-1) of an ARGB colour.</summary>
		public static void ColorToHSL(int color, float[] outHsl)
		{
			float r = ((color >> 16) & 0xFF) / 255f, g = ((color >> 8) & 0xFF) / 255f, b = (color & 0xFF) / 255f;
			float max = Math.Max(r, Math.Max(g, b)), min = Math.Min(r, Math.Min(g, b)), d = max - min, l = (max + min) / 2;
			float h = 0, s = 0;
			if (d != 0)
			{
				s = d / (1 - Math.Abs(2 * l - 1));
				h = max == r ? 60 * (((g - b) / d) % 6) : max == g ? 60 * ((b - r) / d + 2) : 60 * ((r - g) / d + 4);
				if (h < 0) h += 360;
			}
			outHsl[0] = h; outHsl[1] = s; outHsl[2] = l;
		}
	}
}
namespace AndroidX.Core.Widget
{
	public class NestedScrollView : Android.Widget.FrameLayout
	{
		public NestedScrollView(Context context) : base(context) { }
		public bool FillViewport { get; set; }
	}
}
namespace AndroidX.Core.Graphics.Drawable
{
	public static class DrawableCompat
	{
		public static Android.Graphics.Drawables.Drawable Wrap(Android.Graphics.Drawables.Drawable drawable) => drawable;
		public static void SetTint(Android.Graphics.Drawables.Drawable drawable, int tint) => drawable.SetTint(tint);
		public static void SetTintMode(Android.Graphics.Drawables.Drawable drawable, PorterDuff.Mode mode) => drawable.TintMode = mode;
	}
}
namespace AndroidX.Core.View
{
	using AndroidX.Core.View.Accessibility;
	public static class GravityCompat { public const int Start = (int)GravityFlags.Start, End = (int)GravityFlags.End; }
	public static class ViewCompat
	{
		public static void SetElevation(Android.Views.View view, float elevation) => view.Elevation = elevation;
		public static void SetAccessibilityDelegate(Android.Views.View v, AccessibilityDelegateCompat @delegate) => Delegates.AddOrUpdate(v, @delegate);
		static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Android.Views.View, AccessibilityDelegateCompat> Delegates = new();
		/// <summary>The node info that a view's accessibility delegate gives it.</summary>
		public static AccessibilityNodeInfoCompat GetAccessibilityNodeInfo(Android.Views.View v) { var info = new AccessibilityNodeInfoCompat(); if (Delegates.TryGetValue(v, out var d)) d.OnInitializeAccessibilityNodeInfo(v, info); return info; }
	}
	public class AccessibilityDelegateCompat : Java.Lang.Object { public virtual void OnInitializeAccessibilityNodeInfo(Android.Views.View host, AccessibilityNodeInfoCompat info) { } }
}
namespace AndroidX.Core.View.Accessibility
{
	public class AccessibilityNodeInfoCompat : Java.Lang.Object
	{
		public const int ActionClick = 16, ActionLongClick = 32;
		public List<AccessibilityActionCompat> Actions { get; } = new();
		public void AddAction(AccessibilityActionCompat action) => Actions.Add(action);
		public class AccessibilityActionCompat : Java.Lang.Object
		{
			public AccessibilityActionCompat(int actionId, Java.Lang.ICharSequence label) { Id = actionId; Label = label?.ToString(); }
			public AccessibilityActionCompat(int actionId, string label) { Id = actionId; Label = label; }
			public int Id { get; } public string Label { get; }
		}
	}
}
namespace AndroidX.DrawerLayout.Widget
{
	/// <summary>Keeps which drawer (by gravity) is open.</summary>
	public class DrawerLayout : ViewGroup
	{
		readonly HashSet<int> _open = new();
		public DrawerLayout(Context context) : base(context) { }
		public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
		protected DrawerLayout(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
		public bool IsDrawerOpen(int gravity) => _open.Contains(gravity);
		/// <summary>
		/// Only the gravity value is recorded: no drawer view is looked up, Start and End are not
		/// resolved to Left and Right, and a gravity with no drawer does not throw as it does in
		/// Android.
		/// </summary>
		public void OpenDrawer(int gravity) => _open.Add(gravity);
		public void OpenDrawer(int gravity, bool animate) => _open.Add(gravity);
		public void CloseDrawer(int gravity) => _open.Remove(gravity);
		public void CloseDrawer(int gravity, bool animate) => _open.Remove(gravity);
		public void CloseDrawers() => _open.Clear();
	}
}
namespace AndroidX.Interpolator.View.Animation { public class FastOutSlowInInterpolator : Android.Views.Animations.BaseInterpolator { } }
namespace AndroidX.SwipeRefreshLayout.Widget
{
	public class SwipeRefreshLayout : ViewGroup
	{
		public SwipeRefreshLayout(Context context) : base(context) { }
		public SwipeRefreshLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
		protected SwipeRefreshLayout(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
		public bool Refreshing { get; set; }
		public event EventHandler Refresh;
		/// <summary>A pull-to-refresh, as a user's swipe does.</summary>
		public void PerformRefresh() { if (!Enabled) return; Refreshing = true; Refresh?.Invoke(this, EventArgs.Empty); }
		public int[] ColorSchemeColors { get; private set; }
		public int ProgressBackgroundColor { get; private set; }
		public int ProgressViewStartOffset { get; private set; }
		public int ProgressViewEndOffset { get; private set; }
		public void SetColorSchemeColors(params int[] colors) => ColorSchemeColors = colors;
		public void SetProgressBackgroundColorSchemeColor(int color) => ProgressBackgroundColor = color;
		public void SetProgressViewEndTarget(bool scale, int end) => ProgressViewEndOffset = end;
		public void SetProgressViewOffset(bool scale, int start, int end) { ProgressViewStartOffset = start; ProgressViewEndOffset = end; }
	}
}
