// Stand-in for the Android platform: Android.Graphics and Android.Graphics.Drawables (values kept, nothing drawn).
using System.Globalization;
using System.IO;
using Android.Content.Res;

namespace Android.Graphics
{
	/// <summary>An ARGB colour, as Android's.</summary>
	public struct Color
	{
		readonly int _argb;
		public Color(int argb) { _argb = argb; }
		public Color(int r, int g, int b) : this(r, g, b, 255) { }
		public Color(int r, int g, int b, int a) { _argb = (a & 0xff) << 24 | (r & 0xff) << 16 | (g & 0xff) << 8 | (b & 0xff); }
		public byte A => (byte)(_argb >> 24); public byte R => (byte)(_argb >> 16); public byte G => (byte)(_argb >> 8); public byte B => (byte)_argb;
		public int ToArgb() => _argb;
		public static implicit operator int(Color c) => c._argb;
		public static Color Black => new(unchecked((int)0xFF000000));
		public static Color White => new(unchecked((int)0xFFFFFFFF));
		public static Color Transparent => new(0);
		public static Color Argb(int a, int r, int g, int b) => new(r, g, b, a);
		public static Color Rgb(int r, int g, int b) => new(r, g, b);
		public static int GetAlphaComponent(int color) => (color >> 24) & 0xff;
		/// <summary>"#RRGGBB" or "#AARRGGBB".</summary>
		public static Color ParseColor(string colorString)
		{
			// Only hex is read here and the '#' is optional, so "FF0000" passes. Android's
			// parseColor also accepts names such as "red", and it treats text without '#' as a
			// name, so it throws for "FF0000".
			var hex = colorString?.TrimStart('#') ?? "";
			if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var v)) throw new ArgumentException("Unknown color: " + colorString);
			return new Color(unchecked((int)(hex.Length == 6 ? 0xFF000000 | v : v)));
		}
		public static void ColorToHSV(Color color, float[] hsv)
		{
			float r = color.R / 255f, g = color.G / 255f, b = color.B / 255f, max = Math.Max(r, Math.Max(g, b)), min = Math.Min(r, Math.Min(g, b)), d = max - min;
			var h = d == 0 ? 0 : max == r ? 60 * (((g - b) / d) % 6) : max == g ? 60 * ((b - r) / d + 2) : 60 * ((r - g) / d + 4);
			hsv[0] = h < 0 ? h + 360 : h; hsv[1] = max == 0 ? 0 : d / max; hsv[2] = max;
		}
		public static Color HSVToColor(float[] hsv) => HSVToColor(255, hsv);
		public static Color HSVToColor(int alpha, float[] hsv)
		{
			float h = hsv[0] % 360, s = hsv[1], v = hsv[2], c = v * s, x = c * (1 - Math.Abs(h / 60 % 2 - 1)), m = v - c;
			var (r, g, b) = h < 60 ? (c, x, 0f) : h < 120 ? (x, c, 0f) : h < 180 ? (0f, c, x) : h < 240 ? (0f, x, c) : h < 300 ? (x, 0f, c) : (c, 0f, x);
			return new Color((int)Math.Round((r + m) * 255), (int)Math.Round((g + m) * 255), (int)Math.Round((b + m) * 255), alpha);
		}
		public override string ToString() => $"#{_argb:X8}";
	}

	/// <summary>A bitmap of a size; its pixels are not kept.</summary>
	public class Bitmap : Java.Lang.Object
	{
		Bitmap(int width, int height, Config config) { Width = width; Height = height; BitmapConfig = config; }
		public int Width { get; } public int Height { get; }
		public Config BitmapConfig { get; }
		public bool IsRecycled { get; private set; }
		public static Bitmap CreateBitmap(int width, int height, Config config) => width <= 0 || height <= 0 ? throw new ArgumentException("width and height must be > 0") : new(width, height, config);
		/// <summary>
		/// The size is not checked here, so any size is accepted. Android throws for a width or
		/// height of zero or less.
		/// </summary>
		public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) => new(dstWidth, dstHeight, src.BitmapConfig);
		/// <summary>
		/// The region is not checked against the source here. Android throws when the region falls
		/// outside the source or has a size of zero or less.
		/// </summary>
		public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height) => new(width, height, source.BitmapConfig);
		public void Recycle() => IsRecycled = true;
		public sealed class Config : Java.Lang.Object { Config(string name) { Name = name; } public string Name { get; } public static Config Rgb565 { get; } = new("RGB_565"); public static Config Argb8888 { get; } = new("ARGB_8888"); }
	}
	/// <summary>Reads an image's size from its PNG or JPEG header; other data answers null.</summary>
	public static class BitmapFactory
	{
		public static Bitmap DecodeFile(string pathName) => File.Exists(pathName) ? DecodeStream(File.OpenRead(pathName)) : null;
		public static Bitmap DecodeStream(Stream stream)
		{
			if (stream == null) return null;
			var ms = new MemoryStream(); stream.CopyTo(ms); var d = ms.ToArray();
			int Be16(int i) => d[i] << 8 | d[i + 1];
			// Only PNG and JPEG headers are read here. Android's decoder also reads formats such
			// as GIF, WebP and BMP, which give null in this stub.
			if (d.Length > 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G') return Bitmap.CreateBitmap(Be16(16) << 16 | Be16(18), Be16(20) << 16 | Be16(22), Bitmap.Config.Argb8888);
			if (d.Length > 4 && d[0] == 0xFF && d[1] == 0xD8)
				for (var i = 2; i + 9 < d.Length && d[i] == 0xFF; i += 2 + Be16(i + 2))
					if (d[i + 1] is >= 0xC0 and <= 0xCF and not 0xC4 and not 0xC8 and not 0xCC) return Bitmap.CreateBitmap(Be16(i + 7), Be16(i + 5), Bitmap.Config.Argb8888);
			return null;
		}
	}
	public class Canvas : Java.Lang.Object { public Canvas() { } public Canvas(Bitmap bitmap) { Bitmap = bitmap; } public Bitmap Bitmap { get; } public int Width => Bitmap?.Width ?? 0; public int Height => Bitmap?.Height ?? 0; public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint) { } public void DrawColor(Color color) { } }
	public class Paint : Java.Lang.Object { }
	public class Matrix : Java.Lang.Object
	{
		public const int MscaleX = 0, MskewX = 1, MtransX = 2, MskewY = 3, MscaleY = 4, MtransY = 5, Mpersp0 = 6, Mpersp1 = 7, Mpersp2 = 8;
		readonly float[] _v = { 1, 0, 0, 0, 1, 0, 0, 0, 1 };
		public Matrix() { }
		public Matrix(Matrix src) { src?._v.CopyTo(_v, 0); }
		public void GetValues(float[] values) => _v.CopyTo(values, 0);
		public void SetValues(float[] values) => Array.Copy(values, _v, 9);
		public void Set(Matrix src) => src._v.CopyTo(_v, 0);
		public void Reset() => SetValues(new float[] { 1, 0, 0, 0, 1, 0, 0, 0, 1 });
		public void SetScale(float sx, float sy) => SetValues(new float[] { sx, 0, 0, 0, sy, 0, 0, 0, 1 });
		public void SetTranslate(float dx, float dy) => SetValues(new float[] { 1, 0, dx, 0, 1, dy, 0, 0, 1 });
		public bool PostScale(float sx, float sy) { _v[0] *= sx; _v[1] *= sx; _v[2] *= sx; _v[3] *= sy; _v[4] *= sy; _v[5] *= sy; return true; }
		public bool PostTranslate(float dx, float dy) { _v[2] += dx; _v[5] += dy; return true; }
		/// <summary>
		/// The skew and perspective entries are ignored, and the result is not sorted, so a
		/// negative scale leaves Left greater than Right. Android maps all four corners and stores
		/// their sorted bounds.
		/// </summary>
		public bool MapRect(RectF rect) { rect.Set(rect.Left * _v[0] + _v[2], rect.Top * _v[4] + _v[5], rect.Right * _v[0] + _v[2], rect.Bottom * _v[4] + _v[5]); return true; }
	}
	public class Point : Java.Lang.Object { public Point() { } public Point(int x, int y) { X = x; Y = y; } public int X { get; set; } public int Y { get; set; } }
	public class PointF : Java.Lang.Object { public PointF() { } public PointF(float x, float y) { X = x; Y = y; } public float X { get; set; } public float Y { get; set; } }
	public class Rect : Java.Lang.Object
	{
		public Rect() { } public Rect(int left, int top, int right, int bottom) { Set(left, top, right, bottom); }
		public int Left { get; set; } public int Top { get; set; } public int Right { get; set; } public int Bottom { get; set; }
		public int Width() => Right - Left; public int Height() => Bottom - Top;
		public void Set(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
	}
	public class RectF : Java.Lang.Object
	{
		public RectF() { } public RectF(float left, float top, float right, float bottom) { Set(left, top, right, bottom); }
		public float Left { get; set; } public float Top { get; set; } public float Right { get; set; } public float Bottom { get; set; }
		public float Width() => Right - Left; public float Height() => Bottom - Top;
		public void Set(float left, float top, float right, float bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
	}
	public class PorterDuff : Java.Lang.Object { public sealed class Mode : Java.Lang.Object { Mode(string name) { Name = name; } public string Name { get; } public static Mode Multiply { get; } = new("MULTIPLY"); public static Mode SrcIn { get; } = new("SRC_IN"); public static Mode SrcAtop { get; } = new("SRC_ATOP"); } }
	public class ColorFilter : Java.Lang.Object { }
	public class PorterDuffColorFilter : ColorFilter { public PorterDuffColorFilter(Color color, PorterDuff.Mode mode) { Color = color; Mode = mode; } public Color Color { get; } public PorterDuff.Mode Mode { get; } }
	public enum TypefaceStyle { Normal = 0, Bold = 1, Italic = 2, BoldItalic = 3 }
	public class Typeface : Java.Lang.Object
	{
		Typeface(string family, TypefaceStyle style) { Family = family; Style = style; }
		public string Family { get; } public TypefaceStyle Style { get; }
		public static Typeface Default { get; } = new("sans-serif", TypefaceStyle.Normal);
		public static Typeface Create(string familyName, TypefaceStyle style) => new(familyName, style);
		public static Typeface Create(Typeface family, TypefaceStyle style) => new(family?.Family, style);
		/// <summary>
		/// The asset is never opened. Its path becomes the family name, so a missing font still
		/// gives a Typeface here, while Android throws.
		/// </summary>
		public static Typeface CreateFromAsset(AssetManager mgr, string path) => new(path, TypefaceStyle.Normal);
	}
}

namespace Android.Graphics.Drawables
{
	public enum ShapeType { Rectangle = 0, Oval = 1, Line = 2, Ring = 3 }
	public class Drawable : Java.Lang.Object
	{
		public Rect Bounds { get; private set; } = new();
		public virtual int IntrinsicWidth => -1;
		public virtual int IntrinsicHeight => -1;
		public ColorFilter ColorFilter { get; private set; }
		public int? Tint { get; private set; }
		public ColorStateList TintList { get; set; }
		public PorterDuff.Mode TintMode { get; set; }
		public int Alpha { get; set; } = 255;
		public void SetBounds(int left, int top, int right, int bottom) => Bounds = new Rect(left, top, right, bottom);
		public void SetColorFilter(ColorFilter colorFilter) => ColorFilter = colorFilter;
		public void SetColorFilter(Color color, PorterDuff.Mode mode) => ColorFilter = new PorterDuffColorFilter(color, mode);
		public virtual void SetTint(int tintColor) => Tint = tintColor;
		public virtual void Draw(Canvas canvas) { }
		public Drawable Mutate() => this;
	}
	/// <summary>A drawable named by its resource id.</summary>
	public class ResourceDrawable : Drawable { public ResourceDrawable(int resId) { ResourceId = resId; } public int ResourceId { get; } }
	public class BitmapDrawable : Drawable
	{
		public BitmapDrawable(Bitmap bitmap) { Bitmap = bitmap; } public BitmapDrawable(Resources res, Bitmap bitmap) : this(bitmap) { }
		public Bitmap Bitmap { get; }
		public override int IntrinsicWidth => Bitmap?.Width ?? -1; public override int IntrinsicHeight => Bitmap?.Height ?? -1;
	}
	public class ColorDrawable : Drawable { public ColorDrawable() { } public ColorDrawable(Color color) { Color = color; } public Color Color { get; set; } }
	public class GradientDrawable : Drawable
	{
		public GradientDrawable() { }
		public GradientDrawable(Orientation orientation, int[] colors) { GradientOrientation = orientation; Colors = colors; }
		public Orientation GradientOrientation { get; } public int[] Colors { get; private set; }
		public ShapeType Shape { get; private set; } public int? Color { get; private set; } public float CornerRadius { get; set; }
		public (int Width, int Height) Size { get; private set; }
		public void SetColor(int argb) => Color = argb;
		public void SetColors(int[] colors) => Colors = colors;
		public void SetShape(ShapeType shape) => Shape = shape;
		public void SetSize(int width, int height) => Size = (width, height);
		/// <summary>
		/// The width and colour are dropped. Android's GradientDrawable keeps the stroke and draws
		/// it around the shape.
		/// </summary>
		public void SetStroke(int width, Color color) { }
		public override int IntrinsicWidth => Size.Width > 0 ? Size.Width : -1; public override int IntrinsicHeight => Size.Height > 0 ? Size.Height : -1;
		public sealed class Orientation : Java.Lang.Object { Orientation(string name) { Name = name; } public string Name { get; } public static Orientation LeftRight { get; } = new("LEFT_RIGHT"); public static Orientation TopBottom { get; } = new("TOP_BOTTOM"); }
	}
	public class RippleDrawable : Drawable { public RippleDrawable(ColorStateList color, Drawable content, Drawable mask) { Color = color; Content = content; Mask = mask; } public ColorStateList Color { get; } public Drawable Content { get; } public Drawable Mask { get; } }
}
