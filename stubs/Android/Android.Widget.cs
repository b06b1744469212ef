// Stand-in for the Android platform: Android.Widget (text, images, layouts, lists, media controls).
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
	public enum Orientation { Horizontal = 0, Vertical = 1 }
	public enum JustificationMode { None = 0, InterWord = 1 }
	public enum LayoutRules { LeftOf = 0, RightOf = 1, Above = 2, Below = 3, AlignBaseline = 4, AlignLeft = 5, AlignTop = 6, AlignRight = 7, AlignBottom = 8, AlignParentLeft = 9, AlignParentTop = 10, AlignParentRight = 11, AlignParentBottom = 12, CenterInParent = 13, CenterHorizontal = 14, CenterVertical = 15 }

	public class TextView : View
	{
		string _text = "";
		public TextView(Context context) : base(context) { }
		public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }
		public TextView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs) { }
		protected TextView(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
		/// <summary>The text; setting it raises TextChanged.</summary>
		public string Text { get => _text; set { var old = _text; _text = value ?? ""; if (old != _text) { TextChanged?.Invoke(this, new TextChangedEventArgs(new Java.Lang.String(_text), 0, old.Length, _text.Length)); AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(null)); } } }
		public Java.Lang.ICharSequence TextFormatted { get => FormattedText ?? new Java.Lang.String(_text); set { FormattedText = value; Text = value?.ToString(); } }
		Java.Lang.ICharSequence FormattedText;
		public string Hint { get; set; }
		public GravityFlags Gravity { get; set; } = GravityFlags.Top | GravityFlags.Start;
		public JustificationMode JustificationMode { get; set; }
		/// <summary>
		/// Counts the text's newline-separated lines here (1 when single-line) and ignores wrapping
		/// and MaxLines, while Android reports the line count of the built layout and 0 before one
		/// exists.
		/// </summary>
		public int LineCount => string.IsNullOrEmpty(_text) ? 0 : SingleLine ? 1 : _text.Split('\n').Length;
		public Text.Method.IMovementMethod MovementMethod { get; set; }
		public float TextSize { get; set; } = 14;
		public Typeface Typeface { get; set; }
		public ImeAction ImeOptions { get; set; }
		public InputTypes InputType { get; set; }
		public int MaxLines { get; set; } = int.MaxValue;
		public int MaxWidth { get; set; } = int.MaxValue;
		public int MinWidth { get; set; }
		public bool SingleLine { get; private set; }
		public bool AllCaps { get; private set; }
		public int TextAppearance { get; private set; }
		public ColorStateList TextColors { get; private set; } = ColorStateList.ValueOf(Color.Black);
		public ColorStateList HintTextColors { get; private set; }
		public ColorStateList LinkTextColors { get; private set; }
		public int CurrentTextColor => TextColors.DefaultColor;
		public event EventHandler<TextChangedEventArgs> TextChanged;
		public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;
		public event EventHandler<EditorActionEventArgs> EditorAction;
		public void SetText(string text, BufferType type) => Text = text;
		public void SetTextColor(Color color) => TextColors = ColorStateList.ValueOf(color);
		public void SetTextColor(ColorStateList colors) => TextColors = colors;
		public void SetHintTextColor(Color color) => HintTextColors = ColorStateList.ValueOf(color);
		public void SetHintTextColor(ColorStateList colors) => HintTextColors = colors;
		public void SetLinkTextColor(Color color) => LinkTextColors = ColorStateList.ValueOf(color);
		public void SetLinkTextColor(ColorStateList colors) => LinkTextColors = colors;
		/// <summary>
		/// Here every unit other than Px is scaled by display density, so Sp ignores the user's
		/// font scale and Pt, In and Mm are treated like Dip; Android converts each unit by its own
		/// factor.
		/// </summary>
		public void SetTextSize(ComplexUnitType unit, float size) => TextSize = unit == ComplexUnitType.Px ? size : size * (Context?.Resources.DisplayMetrics.Density ?? 1);
		public void SetTextAppearance(int resId) => TextAppearance = resId;
		public void SetTextAppearance(Context context, int resId) => TextAppearance = resId;
		public void SetAllCaps(bool allCaps) => AllCaps = allCaps;
		public void SetSingleLine(bool singleLine) => SingleLine = singleLine;
		public void SetMaxLines(int maxLines) => MaxLines = maxLines;
		public void SetTypeface(Typeface tf, TypefaceStyle style) => Typeface = Typeface.Create(tf, style);
		/// <summary>Runs the editor action as the keyboard's action key does; false when nobody handled it.</summary>
		public bool OnEditorAction(ImeAction actionCode) { var e = new EditorActionEventArgs(false, actionCode, null); EditorAction?.Invoke(this, e); return e.Handled; }
		public enum BufferType { Normal = 0, Spannable = 1, Editable = 2 }
		public class EditorActionEventArgs : EventArgs { public EditorActionEventArgs(bool handled, ImeAction actionId, KeyEvent e) { Handled = handled; ActionId = actionId; Event = e; } public bool Handled { get; set; } public ImeAction ActionId { get; } public KeyEvent Event { get; } }
	}
	public class EditText : TextView
	{
		public EditText(Context context) : base(context) { Focusable = FocusableInTouchMode = true; }
		public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { Focusable = FocusableInTouchMode = true; }
		public EditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { Focusable = FocusableInTouchMode = true; }
		protected EditText(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
		public int SelectionStart { get; private set; }
		public int SelectionEnd { get; private set; }
		/// <summary>
		/// An index outside the text is clamped here, while Android throws
		/// IndexOutOfBoundsException for it.
		/// </summary>
		public void SetSelection(int index) => SelectionStart = SelectionEnd = Math.Clamp(index, 0, Text.Length);
		/// <summary>
		/// Neither bound is checked here, while Android throws IndexOutOfBoundsException when
		/// either lies outside the text.
		/// </summary>
		public void SetSelection(int start, int stop) { SelectionStart = start; SelectionEnd = stop; }
	}
	public class Button : TextView
	{
		public Button(Context context) : base(context) { Clickable = true; }
		public Button(Context context, IAttributeSet attrs) : base(context, attrs) { Clickable = true; }
		public Button(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { Clickable = true; }
		protected Button(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
	}
	public class CompoundButton : Button
	{
		bool _checked;
		public CompoundButton(Context context) : base(context) { }
		public CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
		protected CompoundButton(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
		public bool Checked { get => _checked; set { if (_checked == value) return; _checked = value; CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value)); } }
		public event EventHandler<CheckedChangeEventArgs> CheckedChange;
		public void Toggle() => Checked = !Checked;
		/// <summary>A tap toggles, then runs the click listeners.</summary>
		public override bool PerformClick() { Toggle(); return base.PerformClick(); }
		public class CheckedChangeEventArgs : EventArgs { public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; } public bool IsChecked { get; } }
	}
	public class Switch : CompoundButton
	{
		public Switch(Context context) : base(context) { }
		public Switch(Context context, IAttributeSet attrs) : base(context, attrs) { }
		protected Switch(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
		public ColorStateList ThumbTintList { get; set; }
		public ColorStateList TrackTintList { get; set; }
	}

	public class ImageView : View
	{
		public ImageView(Context context) : base(context) { }
		public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public ImageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }
		public ImageView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs) { }
		protected ImageView(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
		public Drawable Drawable { get; private set; }
		public Android.Net.Uri ImageUri { get; private set; }
		public Matrix ImageMatrix { get; set; } = new();
		public ColorStateList ImageTintList { get; set; }
		public ColorFilter ColorFilter { get; private set; }
		public ScaleType CurrentScaleType { get; private set; } = ScaleType.FitCenter;
		public virtual void SetImageDrawable(Drawable drawable) => Drawable = drawable;
		public virtual void SetImageBitmap(Bitmap bm) => SetImageDrawable(bm == null ? null : new BitmapDrawable(bm));
		/// <summary>
		/// Only a path that can be read as a file gives an image here, because content and resource
		/// schemes are not resolved as Android's ContentResolver resolves them; any other URI
		/// leaves Drawable null.
		/// </summary>
		public virtual void SetImageURI(Android.Net.Uri uri) { ImageUri = uri; SetImageDrawable(uri == null ? null : BitmapFactory.DecodeFile(uri.Path) is Bitmap b ? new BitmapDrawable(b) : null); }
		public virtual void SetImageResource(int resId) => SetImageDrawable(new ResourceDrawable(resId));
		public void SetScaleType(ScaleType scaleType) => CurrentScaleType = scaleType;
		public void SetColorFilter(ColorFilter cf) => ColorFilter = cf;
		public void SetColorFilter(Color color) => ColorFilter = new PorterDuffColorFilter(color, PorterDuff.Mode.SrcAtop);
		public sealed class ScaleType : Java.Lang.Object
		{
			ScaleType(string name) { Name = name; } public string Name { get; }
			public static ScaleType Center { get; } = new("CENTER"); public static ScaleType CenterCrop { get; } = new("CENTER_CROP"); public static ScaleType CenterInside { get; } = new("CENTER_INSIDE");
			public static ScaleType FitCenter { get; } = new("FIT_CENTER"); public static ScaleType FitXy { get; } = new("FIT_XY"); public static ScaleType Matrix { get; } = new("MATRIX");
		}
	}
	public class ImageButton : ImageView
	{
		public ImageButton(Context context) : base(context) { Clickable = true; }
		public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { Clickable = true; }
		protected ImageButton(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
	}

	public class ProgressBar : View
	{
		int _progress;
		public ProgressBar(Context context) : base(context) { }
		public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public ProgressBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }
		protected ProgressBar(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
		public bool Indeterminate { get; set; }
		public ColorStateList IndeterminateTintList { get; set; }
		public ColorStateList ProgressTintList { get; set; }
		/// <summary>
		/// Changing Max or Min here leaves Progress as it is, even outside the new range, while
		/// Android clamps the current progress into that range.
		/// </summary>
		public virtual int Max { get; set; } = 100;
		public virtual int Min { get; set; }
		public virtual int Progress { get => _progress; set => SetProgress(value, true); }
		protected virtual void SetProgress(int value, bool fromUser) => _progress = Math.Clamp(value, Min, Max);
	}
	public class SeekBar : ProgressBar
	{
		public SeekBar(Context context) : base(context) { }
		public SeekBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
		protected SeekBar(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
		public ColorStateList ThumbTintList { get; set; }
		public event EventHandler<ProgressChangedEventArgs> ProgressChanged;
		public event EventHandler<StartTrackingTouchEventArgs> StartTrackingTouch;
		public event EventHandler<StopTrackingTouchEventArgs> StopTrackingTouch;
		protected override void SetProgress(int value, bool fromUser) { var old = Progress; base.SetProgress(value, fromUser); if (old != Progress) ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(this, Progress, false)); }
		/// <summary>Moves the thumb as a user's drag does: start, change, stop.</summary>
		public void Drag(int progress) { StartTrackingTouch?.Invoke(this, new StartTrackingTouchEventArgs(this)); var old = Progress; base.SetProgress(progress, true); if (old != Progress) ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(this, Progress, true)); StopTrackingTouch?.Invoke(this, new StopTrackingTouchEventArgs(this)); }
		public class ProgressChangedEventArgs : EventArgs { public ProgressChangedEventArgs(SeekBar seekBar, int progress, bool fromUser) { SeekBar = seekBar; Progress = progress; FromUser = fromUser; } public SeekBar SeekBar { get; } public int Progress { get; } public bool FromUser { get; } }
		public class StartTrackingTouchEventArgs : EventArgs { public StartTrackingTouchEventArgs(SeekBar seekBar) { SeekBar = seekBar; } public SeekBar SeekBar { get; } }
		public class StopTrackingTouchEventArgs : EventArgs { public StopTrackingTouchEventArgs(SeekBar seekBar) { SeekBar = seekBar; } public SeekBar SeekBar { get; } }
	}

	public class FrameLayout : ViewGroup
	{
		public FrameLayout(Context context) : base(context) { }
		public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }
		public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs) { }
		protected FrameLayout(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
		public new class LayoutParams : MarginLayoutParams { public LayoutParams(int width, int height) : base(width, height) { } public LayoutParams(int width, int height, GravityFlags gravity) : base(width, height) { Gravity = gravity; } public LayoutParams(ViewGroup.LayoutParams source) : base(source) { } public GravityFlags Gravity { get; set; } = (GravityFlags)(-1); }
	}
	public class ScrollView : FrameLayout { public ScrollView(Context context) : base(context) { } public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { } public bool FillViewport { get; set; } }
	public class LinearLayout : ViewGroup
	{
		public LinearLayout(Context context) : base(context) { }
		public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }
		public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs) { }
		protected LinearLayout(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
		public Orientation Orientation { get; set; }
		public float WeightSum { get; set; } = -1;
		public GravityFlags Gravity { get; private set; }
		public void SetGravity(GravityFlags gravity) => Gravity = gravity;
		public new class LayoutParams : MarginLayoutParams { public LayoutParams(int width, int height) : base(width, height) { } public LayoutParams(int width, int height, float weight) : base(width, height) { Weight = weight; } public LayoutParams(ViewGroup.LayoutParams source) : base(source) { } public GravityFlags Gravity { get; set; } = (GravityFlags)(-1); public float Weight { get; set; } }
	}
	public class TableLayout : LinearLayout
	{
		public TableLayout(Context context) : base(context) { Orientation = Orientation.Vertical; }
		public TableLayout(Context context, IAttributeSet attrs) : base(context, attrs) { Orientation = Orientation.Vertical; }
		public new class LayoutParams : LinearLayout.LayoutParams { public LayoutParams(int width, int height) : base(width, height) { } }
	}
	public class TableRow : LinearLayout { public TableRow(Context context) : base(context) { } public TableRow(Context context, IAttributeSet attrs) : base(context, attrs) { } }
	public class RelativeLayout : ViewGroup
	{
		public RelativeLayout(Context context) : base(context) { }
		public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public RelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }
		public RelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs) { }
		protected RelativeLayout(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
			public LayoutParams(ViewGroup.LayoutParams source) : base(source) { if (source is LayoutParams r) foreach (var p in r.Rules) Rules[p.Key] = p.Value; }
			/// <summary>The rules, by verb: the anchor view's id, or -1 for true.</summary>
			public Dictionary<LayoutRules, int> Rules { get; } = new();
			public void AddRule(LayoutRules verb) => Rules[verb] = -1;
			public void AddRule(LayoutRules verb, int subject) => Rules[verb] = subject;
			public void RemoveRule(LayoutRules verb) => Rules.Remove(verb);
		}
	}

	public interface IAdapter : IJavaObject { int Count { get; } Java.Lang.Object GetItem(int position); long GetItemId(int position); View GetView(int position, View convertView, ViewGroup parent); }
	public interface ISpinnerAdapter : IAdapter { View GetDropDownView(int position, View convertView, ViewGroup parent); }
	public abstract class BaseAdapter : Java.Lang.Object, ISpinnerAdapter
	{
		public event EventHandler DataSetChanged;
		public abstract int Count { get; }
		public abstract Java.Lang.Object GetItem(int position);
		public abstract long GetItemId(int position);
		public virtual View GetView(int position, View convertView, ViewGroup parent) => null;
		public virtual View GetDropDownView(int position, View convertView, ViewGroup parent) => GetView(position, convertView, parent);
		public virtual void NotifyDataSetChanged() => DataSetChanged?.Invoke(this, EventArgs.Empty);
	}
	public abstract class AdapterView : ViewGroup
	{
		protected AdapterView(Context context) : base(context) { }
		protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public class ItemSelectedEventArgs : EventArgs { public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; } public AdapterView Parent { get; } public View View { get; } public int Position { get; } public long Id { get; } }
	}
	public class Spinner : AdapterView
	{
		int _selected = -1;
		public Spinner(Context context) : base(context) { }
		public Spinner(Context context, IAttributeSet attrs) : base(context, attrs) { }
		protected Spinner(IntPtr handle, JniHandleOwnership transfer) : base((Context)null) { }
		/// <summary>
		/// Setting an adapter selects nothing here, so SelectedItemPosition stays -1 until
		/// SetSelection, which reports to ItemSelected at once; Android selects position 0 when the
		/// adapter has items and reports it after layout.
		/// </summary>
		public ISpinnerAdapter Adapter { get; set; }
		public int SelectedItemPosition => _selected;
		public Drawable PopupBackground { get; private set; }
		public event EventHandler<ItemSelectedEventArgs> ItemSelected;
		public void SetPopupBackgroundDrawable(Drawable background) => PopupBackground = background;
		/// <summary>Selects a position and tells ItemSelected when it changes.</summary>
		public void SetSelection(int position) { if (_selected == position) return; _selected = position; ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, null, position, Adapter?.GetItemId(position) ?? position)); }
		public void SetSelection(int position, bool animate) => SetSelection(position);
	}

	public class MediaController : FrameLayout
	{
		public MediaController(Context context) : base(context) { }
		public MediaController(Context context, IAttributeSet attrs) : base(context, attrs) { }
		protected MediaController(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
		public IMediaPlayerControl Player { get; private set; }
		public View Anchor { get; private set; }
		public bool IsShowing { get; private set; }
		public void SetMediaPlayer(IMediaPlayerControl player) => Player = player;
		public virtual void SetAnchorView(View view) => Anchor = view;
		/// <summary>Shows over the anchor's window (added to its root view, as Android adds its panel window); hiding takes it away.</summary>
		public virtual void Show() { IsShowing = true; if (Parent == null && Anchor?.RootView is ViewGroup root) root.AddView(this); }
		/// <summary>
		/// The timeout is ignored here and the controller stays until Hide, while Android hides it
		/// after that many milliseconds, with 0 meaning it stays until hidden.
		/// </summary>
		public void Show(int timeout) => Show();
		public virtual void Hide() { IsShowing = false; (Parent as ViewGroup)?.RemoveView(this); }
		public interface IMediaPlayerControl : IJavaObject { int AudioSessionId { get; } int BufferPercentage { get; } int CurrentPosition { get; } int Duration { get; } bool IsPlaying { get; } bool CanPause(); bool CanSeekBackward(); bool CanSeekForward(); void Pause(); void SeekTo(int pos); void Start(); }
	}
	/// <summary>Keeps the video it is given and whether it plays; nothing is decoded.</summary>
	public class VideoView : View, MediaController.IMediaPlayerControl
	{
		public VideoView(Context context) : base(context) { }
		public VideoView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public Android.Net.Uri VideoUri { get; private set; }
		public MediaController MediaController { get; private set; }
		public bool IsPlaying { get; private set; }
		public int CurrentPosition { get; private set; }
		public int Duration => -1;
		public int AudioSessionId => 0;
		public int BufferPercentage => 0;
		public void SetMediaController(MediaController controller) { MediaController = controller; controller?.SetMediaPlayer(this); }
		public void SetVideoURI(Android.Net.Uri uri) { VideoUri = uri; CurrentPosition = 0; }
		/// <summary>
		/// Playback counts as started at once whenever a URI is set, and nothing advances
		/// CurrentPosition; Android starts only once the video is prepared.
		/// </summary>
		public void Start() => IsPlaying = VideoUri != null;
		public void Pause() => IsPlaying = false;
		public void StopPlayback() { IsPlaying = false; VideoUri = null; }
		public void SeekTo(int msec) => CurrentPosition = msec;
		public bool CanPause() => true; public bool CanSeekBackward() => true; public bool CanSeekForward() => true;
	}
	public class Toast : Java.Lang.Object
	{
		public static readonly List<string> Shown = new();
		readonly string _text; Toast(string text) { _text = text; }
		public static Toast MakeText(Context context, string text, ToastLength duration) => new(text);
		/// <summary>
		/// Only appends the text to Shown: nothing is drawn, and the duration and context are
		/// ignored, while Android queues the toast for display.
		/// </summary>
		public void Show() { lock (Shown) Shown.Add(_text); }
	}
	public enum ToastLength { Short = 0, Long = 1 }
}
