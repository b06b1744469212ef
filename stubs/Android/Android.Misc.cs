// Stand-in for the Android platform: Android.Animation, Media, Net, Text, Util, Webkit, Provider, Preferences, Security, Manifest, Resource, Java.Util/IO/Security, Xamarin.Android.Net.
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using Android.Content;
using Android.Runtime;
using Android.Views;

namespace Android.Animation
{
	public interface ITimeInterpolator : IJavaObject { float GetInterpolation(float input); }
	/// <summary>Animates at once: on the next loop turn it starts, sets the end values, updates once and ends.</summary>
	public abstract class Animator : Java.Lang.Object
	{
		bool _running;
		public long Duration { get; private set; } = 300;
		public long StartDelay { get; set; }
		public bool IsRunning => _running;
		public event EventHandler AnimationStart;
		public event EventHandler AnimationEnd;
		public virtual Animator SetDuration(long duration) { Duration = duration; return this; }
		public void SetInterpolator(ITimeInterpolator value) { }
		public virtual void Start() { if (_running) return; _running = true; OS.Looper.MainLooper.Post(Run, StartDelay); }
		internal void Run() { if (!_running) return; AnimationStart?.Invoke(this, EventArgs.Empty); Apply(); _running = false; AnimationEnd?.Invoke(this, EventArgs.Empty); }
		protected virtual void Apply() { }
		/// <summary>
		/// Only the pending run is stopped, so no event fires. Android's cancel on a running
		/// animation notifies listeners of the cancel and then of the end.
		/// </summary>
		public virtual void Cancel() => _running = false;
		public interface IAnimatorListener : IJavaObject { void OnAnimationStart(Animator animation); void OnAnimationEnd(Animator animation); void OnAnimationCancel(Animator animation); void OnAnimationRepeat(Animator animation); }
	}
	public class PropertyValuesHolder : Java.Lang.Object
	{
		PropertyValuesHolder(string name, object end) { PropertyName = name; End = end; }
		public string PropertyName { get; } internal object End { get; }
		public static PropertyValuesHolder OfFloat(string propertyName, params float[] values) => new(propertyName, values[^1]);
		public static PropertyValuesHolder OfInt(string propertyName, params int[] values) => new(propertyName, values[^1]);
	}
	public class ValueAnimator : Animator
	{
		public object AnimatedValue { get; private set; }
		/// <summary>
		/// This is kept but never used: an animation runs once here, while Android repeats it this
		/// many extra times.
		/// </summary>
		public int RepeatCount { get; set; }
		public ValueAnimatorRepeatMode RepeatMode { get; set; }
		internal PropertyValuesHolder[] Values = Array.Empty<PropertyValuesHolder>();
		public event EventHandler<AnimatorUpdateEventArgs> Update;
		public new ValueAnimator SetDuration(long duration) { base.SetDuration(duration); return this; }
		public static ValueAnimator OfInt(params int[] values) => new() { Values = new[] { PropertyValuesHolder.OfInt(null, values) } };
		public static ValueAnimator OfFloat(params float[] values) => new() { Values = new[] { PropertyValuesHolder.OfFloat(null, values) } };
		protected override void Apply() { AnimatedValue = Values.LastOrDefault()?.End; Update?.Invoke(this, new AnimatorUpdateEventArgs(this)); }
		public class AnimatorUpdateEventArgs : EventArgs { public AnimatorUpdateEventArgs(ValueAnimator animation) { Animation = animation; } public ValueAnimator Animation { get; } }
	}
	public enum ValueAnimatorRepeatMode { Restart = 1, Reverse = 2 }
	/// <summary>Sets its target's property of that name (e.g. "scaleX" → ScaleX) to the end value.</summary>
	public sealed class ObjectAnimator : ValueAnimator
	{
		Java.Lang.Object _target;
		public static ObjectAnimator OfFloat(Java.Lang.Object target, string propertyName, params float[] values) => new() { _target = target, Values = new[] { PropertyValuesHolder.OfFloat(propertyName, values) } };
		public static ObjectAnimator OfInt(Java.Lang.Object target, string propertyName, params int[] values) => new() { _target = target, Values = new[] { PropertyValuesHolder.OfInt(propertyName, values) } };
		public static ObjectAnimator OfPropertyValuesHolder(Java.Lang.Object target, params PropertyValuesHolder[] values) => new() { _target = target, Values = values };
		public new ObjectAnimator SetDuration(long duration) { base.SetDuration(duration); return this; }
		protected override void Apply()
		{
			foreach (var v in Values)
			{
				var p = _target?.GetType().GetProperty(v.PropertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase);
				if (p?.CanWrite == true) p.SetValue(_target, Convert.ChangeType(v.End, p.PropertyType));
			}
			base.Apply();
		}
	}
	public sealed class AnimatorSet : Animator
	{
		readonly List<Animator> _items = new();
		public void PlayTogether(params Animator[] items) => _items.AddRange(items);
		protected override void Apply() { foreach (var a in _items) { a.Start(); a.Run(); } }
	}
}

namespace Android.Media
{
	/// <summary>Keeps its source and state; nothing is played. Prepared is raised on the loop after PrepareAsync.</summary>
	public class MediaPlayer : Java.Lang.Object
	{
		string _source;
		public MediaPlayer() { }
		public event EventHandler Prepared;
		public bool IsPlaying { get; private set; }
		public int CurrentPosition { get; private set; }
		public int Duration => _source == null ? 0 : -1;
		public void SetDataSource(string path) => _source = path;
		public void PrepareAsync() => OS.Looper.MainLooper.Post(() => Prepared?.Invoke(this, EventArgs.Empty), 0);
		public void Prepare() => Prepared?.Invoke(this, EventArgs.Empty);
		/// <summary>
		/// The order of calls is not checked: Start works without a prepare, and Release leaves the
		/// player reusable. Android's player reports errors for calls made in the wrong state.
		/// Position never advances here, and no completion is raised.
		/// </summary>
		public void Start() => IsPlaying = _source != null;
		public void Pause() => IsPlaying = false;
		public void Stop() => IsPlaying = false;
		public void SeekTo(int msec) => CurrentPosition = msec;
		public void Reset() { IsPlaying = false; _source = null; CurrentPosition = 0; }
		public void Release() => Reset();
	}
}

namespace Android.Net
{
	public abstract class Uri : Java.Lang.Object
	{
		public static Uri Parse(string uriString) => new StringUri(uriString);
		public static Uri FromParts(string scheme, string ssp, string fragment) => new StringUri(scheme + ":" + System.Uri.EscapeDataString(ssp ?? "") + (fragment == null ? "" : "#" + fragment));
		public abstract string Scheme { get; }
		public abstract string Path { get; }
		public abstract string Host { get; }
		public string GetQueryParameter(string key) => System.Web.HttpUtility.ParseQueryString(new System.Uri(ToString()).Query)[key];
		sealed class StringUri : Uri
		{
			readonly string _s; public StringUri(string s) { _s = s; }
			System.Uri U => System.Uri.TryCreate(_s, UriKind.Absolute, out var u) ? u : null;
			/// <summary>
			/// The scheme is all the text before the first colon, so "a/b:c" gives "a/b". Android
			/// stops looking at a '/', '?' or '#' and returns null in that case.
			/// </summary>
			public override string Scheme => _s.Contains(':') ? _s.Substring(0, _s.IndexOf(':')) : null;
			public override string Path => U?.IsFile == true ? U.LocalPath : U?.AbsolutePath ?? _s;
			public override string Host => U?.Host;
			public override string ToString() => _s;
		}
	}
	/// <summary>A parsed mailto: URL.</summary>
	public sealed class MailTo : Java.Lang.Object
	{
		MailTo() { }
		public string To { get; private set; } public string Cc { get; private set; } public string Subject { get; private set; } public string Body { get; private set; }
		public static bool IsMailTo(string url) => url?.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase) == true;
		public static MailTo Parse(string url)
		{
			if (!IsMailTo(url)) throw new Android.Net.ParseException("Not a mailto scheme");
			var rest = url.Substring(7); var q = rest.IndexOf('?');
			// ParseQueryString turns '+' into a space in cc, subject and body, while Android's
			// MailTo decodes only %-escapes and keeps '+'. A to= field is also ignored here,
			// whereas Android appends it to To.
			var query = q < 0 ? new System.Collections.Specialized.NameValueCollection() : System.Web.HttpUtility.ParseQueryString(rest.Substring(q + 1));
			return new MailTo { To = System.Uri.UnescapeDataString(q < 0 ? rest : rest.Substring(0, q)), Cc = query["cc"], Subject = query["subject"], Body = query["body"] };
		}
	}
	public sealed class ParseException : Java.Lang.RuntimeException { public ParseException(string message) : base(message) { } }
}

namespace Android.Text
{
	[Flags] public enum InputTypes { Null = 0, ClassText = 1, ClassNumber = 2, TextVariationEmailAddress = 32, TextVariationPassword = 128 }
	public enum FromHtmlOptions { ModeLegacy = 0, ModeCompact = 63 }
	public interface ISpanned : Java.Lang.ICharSequence { }
	public interface IEditable : Java.Lang.ICharSequence { }
	public class TextChangedEventArgs : EventArgs { public TextChangedEventArgs(Java.Lang.ICharSequence text, int start, int before, int after) { Text = text; Start = start; BeforeCount = before; AfterCount = after; } public Java.Lang.ICharSequence Text { get; } public int Start { get; } public int BeforeCount { get; } public int AfterCount { get; } }
	public class AfterTextChangedEventArgs : EventArgs { public AfterTextChangedEventArgs(IEditable editable) { Editable = editable; } public IEditable Editable { get; } }
	/// <summary>HTML to text: tags are dropped, line breaks and paragraphs kept, entities decoded.</summary>
	public static class Html
	{
		public static ISpanned FromHtml(string source, FromHtmlOptions flags)
		{
			// Only <br> and </p> become line breaks, one newline each, and the flags are ignored.
			// Android also breaks at other block tags such as div and headings, leaves a blank
			// line between paragraphs in legacy mode, and keeps styling as spans.
			var s = System.Text.RegularExpressions.Regex.Replace(source ?? "", @"<\s*br\s*/?>|</\s*p\s*>", "\n", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
			s = System.Text.RegularExpressions.Regex.Replace(s, "<[^>]*>", "");
			return new Spanned(System.Net.WebUtility.HtmlDecode(s).Trim('\n'), source);
		}
		sealed class Spanned : Java.Lang.Object, ISpanned { readonly string _text; public Spanned(string text, string html) { _text = text; Html = html; } public string Html { get; } public override string ToString() => _text; }
	}
}
namespace Android.Text.Method
{
	public interface IMovementMethod : IJavaObject { }
	public class LinkMovementMethod : Java.Lang.Object, IMovementMethod { public static LinkMovementMethod Instance { get; } = new(); }
}

namespace Android.Util
{
	public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2, Pt = 3 }
	/// <summary>A layout element's attributes: names, their resource ids and the values as written.</summary>
	public interface IAttributeSet : IJavaObject { int AttributeCount { get; } string GetAttributeName(int index); int GetAttributeNameResource(int index); string GetAttributeValue(int index); }
	/// <summary>
	/// These fixed values describe a 1080 x 2160 screen at density 2 (320 dpi). The host's display
	/// is never read, while Android fills these from the device.
	/// </summary>
	public class DisplayMetrics : Java.Lang.Object { public float Density { get; set; } = 2; public float ScaledDensity { get; set; } = 2; public int WidthPixels { get; set; } = 1080; public int HeightPixels { get; set; } = 2160; public int DensityDpi { get; set; } = 320; }
	public class TypedValue : Java.Lang.Object
	{
		public string String { get; set; }
		public int Data { get; set; }
		public int ResourceId { get; set; }
		public float Value => Data;
		/// <summary>
		/// Pt returns the value unchanged here. Android converts points through the screen's xdpi,
		/// at 72 points per inch.
		/// </summary>
		public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics) => unit switch { ComplexUnitType.Dip => value * metrics.Density, ComplexUnitType.Sp => value * metrics.ScaledDensity, _ => value };
	}
	public sealed class Size : Java.Lang.Object { public Size(int width, int height) { Width = width; Height = height; } public int Width { get; } public int Height { get; } }
	/// <summary>
	/// Nothing is written and 0 is returned. Android writes to the system log and returns the
	/// number of bytes written.
	/// </summary>
	public static class Log { public static int Debug(string tag, string msg) => 0; public static int Error(string tag, string msg) => 0; }
}

namespace Android.Webkit
{
	public class WebSettings : Java.Lang.Object
	{
		public bool AllowFileAccess { get; set; } public bool AllowFileAccessFromFileURLs { get; set; } public bool AllowUniversalAccessFromFileURLs { get; set; }
		public bool BuiltInZoomControls { get; set; } public bool DisplayZoomControls { get; set; } public string DatabasePath { get; set; } public bool DomStorageEnabled { get; set; }
		public bool JavaScriptEnabled { get; set; } public bool LoadWithOverviewMode { get; set; } public bool UseWideViewPort { get; set; } public string UserAgentString { get; set; } = "Mozilla/5.0 (Linux; Android 14)";
		public int TextZoom { get; set; } = 100; public bool SupportZoom { get; private set; } public bool SupportMultipleWindows { get; private set; }
		public bool MediaPlaybackRequiresUserGesture { get; set; } = true; public bool DatabaseEnabled { get; set; } public MixedContentHandling MixedContentMode { get; set; }
		public void SetSupportZoom(bool support) => SupportZoom = support;
		public void SetSupportMultipleWindows(bool support) => SupportMultipleWindows = support;
	}
	public enum MixedContentHandling { AlwaysAllow = 0, NeverAllow = 1, CompatibilityMode = 2 }
	/// <summary>A web view that keeps what it is told to show and its history; no page is fetched or rendered. A load ends on the loop with OnPageFinished.</summary>
	public class WebView : Widget.FrameLayout
	{
		readonly List<string> _history = new(); int _index = -1;
		public WebView(Context context) : base(context) { }
		public WebView(Context context, Util.IAttributeSet attrs) : base(context, attrs) { }
		protected WebView(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
		public WebSettings Settings { get; } = new();
		public WebViewClient WebViewClient { get; private set; }
		public WebChromeClient WebChromeClient { get; private set; }
		public string Url => _index >= 0 ? _history[_index] : null;
		/// <summary>The HTML given by LoadData, if that was the last load.</summary>
		public string Data { get; private set; }
		public IDictionary<string, string> AdditionalHeaders { get; private set; }
		public int InitialScale { get; private set; }
		public bool IsLoading { get; private set; }
		public void SetWebViewClient(WebViewClient client) => WebViewClient = client;
		public void SetWebChromeClient(WebChromeClient client) => WebChromeClient = client;
		public void SetInitialScale(int scaleInPercent) => InitialScale = scaleInPercent;
		public void LoadUrl(string url) => LoadUrl(url, null);
		public void LoadUrl(string url, IDictionary<string, string> additionalHttpHeaders)
		{
			if (WebViewClient?.ShouldOverrideUrlLoading(this, url) == true) return;
			AdditionalHeaders = additionalHttpHeaders; Data = null;
			if (_index < _history.Count - 1) _history.RemoveRange(_index + 1, _history.Count - _index - 1);
			_history.Add(url); _index++; Finish(url);
		}
		public void LoadData(string data, string mimeType, string encoding) { Data = encoding == "base64" ? global::System.Text.Encoding.UTF8.GetString(global::System.Convert.FromBase64String(data)) : data; _history.Add("data:" + mimeType); _index = _history.Count - 1; Finish(Url); }
		public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl) { Data = data; _history.Add(baseUrl ?? "about:blank"); _index = _history.Count - 1; Finish(Url); }
		void Finish(string url) { IsLoading = true; WebViewClient?.OnPageStarted(this, url, null); OS.Looper.MainLooper.Post(() => { if (!IsLoading) return; IsLoading = false; WebViewClient?.OnPageFinished(this, url); }, 0); }
		public void StopLoading() => IsLoading = false;
		public void Reload() { if (Url != null) Finish(Url); }
		public bool CanGoBack() => _index > 0;
		public bool CanGoForward() => _index < _history.Count - 1;
		public void GoBack() { if (CanGoBack()) Finish(_history[--_index]); }
		public void GoForward() { if (CanGoForward()) Finish(_history[++_index]); }
		/// <summary>
		/// The script is not run. The callback gets the string "null" at once, before this method
		/// returns, while Android runs the script and later calls back on the UI thread with its
		/// JSON result.
		/// </summary>
		public void EvaluateJavascript(string script, IValueCallback resultCallback) => resultCallback?.OnReceiveValue(new Java.Lang.String("null"));
		public void Destroy() { StopLoading(); }
	}
	public interface IValueCallback : IJavaObject { void OnReceiveValue(Java.Lang.Object value); }
	public interface IWebResourceRequest : IJavaObject { Android.Net.Uri Url { get; } bool IsForMainFrame { get; } string Method { get; } }
	public class WebResourceError : Java.Lang.Object { public WebResourceError(Java.Lang.ICharSequence description, int errorCode) { DescriptionFormatted = description; ErrorCode = errorCode; } public Java.Lang.ICharSequence DescriptionFormatted { get; } public string Description => DescriptionFormatted?.ToString(); public int ErrorCode { get; } }
	public class SslErrorHandler : Java.Lang.Object { public bool? Proceeded { get; private set; } public void Proceed() => Proceeded = true; public void Cancel() => Proceeded = false; }
	public class WebViewClient : Java.Lang.Object
	{
		public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
		public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request) => false;
		public virtual void OnPageStarted(WebView view, string url, Graphics.Bitmap favicon) { }
		public virtual void OnPageFinished(WebView view, string url) { }
		public virtual void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error) { }
		public virtual void OnReceivedSslError(WebView view, SslErrorHandler handler, Net.Http.SslError error) => handler.Cancel();
	}
	public class WebChromeClient : Java.Lang.Object { public virtual void OnProgressChanged(WebView view, int newProgress) { } }
}
namespace Android.Net.Http { public class SslError : Java.Lang.Object { public string Url { get; set; } } }
namespace Android.Speech.Tts
{
	public abstract class UtteranceProgressListener : Java.Lang.Object
	{
		public abstract void OnStart(string utteranceId);
		public abstract void OnDone(string utteranceId);
		public abstract void OnError(string utteranceId);
	}
}

namespace Android.Provider
{
	public static class Settings
	{
		/// <summary>Secure settings, which the host may set; the Android id is made once per data directory.</summary>
		public static class Secure
		{
			public const string AndroidId = "android_id";
			public static readonly Dictionary<string, string> Values = new();
			public static string GetString(ContentResolver resolver, string name)
			{
				lock (Values)
				{
					if (Values.TryGetValue(name, out var v)) return v;
					if (name != AndroidId) return null;
					var file = Path.Combine(Context.DataDirectory, "android_id"); Directory.CreateDirectory(Context.DataDirectory);
					if (!File.Exists(file)) File.WriteAllText(file, Convert.ToHexString(RandomNumberGenerator.GetBytes(8)).ToLowerInvariant());
					return Values[name] = File.ReadAllText(file);
				}
			}
		}
	}
}
namespace Android.Preferences { public static class PreferenceManager { public static ISharedPreferences GetDefaultSharedPreferences(Context context) => context.GetSharedPreferences((context?.PackageName ?? "app") + "_preferences", FileCreationMode.Private); } }

namespace Android.Security.Keystore
{
	[Flags] public enum KeyStorePurpose { Encrypt = 1, Decrypt = 2, Sign = 4, Verify = 8 }
	public static class KeyProperties { public const string EncryptionPaddingRsaPkcs1 = "PKCS1Padding", KeyAlgorithmRsa = "RSA"; }
	public sealed class KeyGenParameterSpec : Java.Lang.Object, Java.Security.Spec.IAlgorithmParameterSpec
	{
		KeyGenParameterSpec() { }
		public string KeystoreAlias { get; private set; } public KeyStorePurpose Purposes { get; private set; } public int KeySize { get; private set; } = 2048;
		public string[] EncryptionPaddings { get; private set; } public bool IsRandomizedEncryptionRequired { get; private set; } = true;
		public sealed class Builder : Java.Lang.Object
		{
			readonly KeyGenParameterSpec _spec = new();
			public Builder(string keystoreAlias, KeyStorePurpose purposes) { _spec.KeystoreAlias = keystoreAlias; _spec.Purposes = purposes; }
			public Builder SetEncryptionPaddings(params string[] paddings) { _spec.EncryptionPaddings = paddings; return this; }
			public Builder SetKeySize(int keySize) { _spec.KeySize = keySize; return this; }
			public Builder SetRandomizedEncryptionRequired(bool required) { _spec.IsRandomizedEncryptionRequired = required; return this; }
			public KeyGenParameterSpec Build() => _spec;
		}
	}
}

namespace Java.Security.Spec { public interface IAlgorithmParameterSpec : IJavaObject { } }
namespace Java.Security
{
	using Android.Security.Keystore;
	public interface IKey : IJavaObject { string Algorithm { get; } byte[] GetEncoded(); }
	public interface IPublicKey : IKey { }
	sealed class RsaPublicKey : Java.Lang.Object, IPublicKey { readonly byte[] _der; public RsaPublicKey(byte[] der) { _der = der; } public string Algorithm => "RSA"; public byte[] GetEncoded() => (byte[])_der.Clone(); }
	/// <summary>
	/// Only the public key is held. Android's pair also carries a private key object that refers to
	/// the stored key.
	/// </summary>
	public sealed class KeyPair : Java.Lang.Object { internal KeyPair(IPublicKey publicKey) { Public = publicKey; } public IPublicKey Public { get; } }
	public class GeneralSecurityException : Java.Lang.Exception { public GeneralSecurityException(string message) : base(message) { } }
	/// <summary>The "AndroidKeyStore": RSA key pairs kept by alias in the data directory.</summary>
	public sealed class KeyStore : Java.Lang.Object
	{
		KeyStore() { }
		internal static string Folder => Path.Combine(Android.Content.Context.DataDirectory, "keystore");
		internal static string FileOf(string alias) => Path.Combine(Folder, Convert.ToHexString(System.Text.Encoding.UTF8.GetBytes(alias)) + ".key");
		bool _loaded;
		public static KeyStore GetInstance(string type) => type == "AndroidKeyStore" ? new KeyStore() : throw new GeneralSecurityException($"KeyStoreException: {type} not found");
		public void Load(IO.IInputStream stream) => _loaded = true;
		void Check() { if (!_loaded) throw new GeneralSecurityException("KeyStoreException: Uninitialized keystore"); }
		public bool ContainsAlias(string alias) { Check(); return File.Exists(FileOf(alias)); }
		public void DeleteEntry(string alias) { Check(); File.Delete(FileOf(alias)); }
		public Cert.Certificate GetCertificate(string alias)
		{
			Check(); if (!File.Exists(FileOf(alias))) return null;
			using var rsa = RSA.Create(); rsa.ImportPkcs8PrivateKey(File.ReadAllBytes(FileOf(alias)), out _);
			return new Cert.Certificate(new RsaPublicKey(rsa.ExportSubjectPublicKeyInfo()));
		}
	}
	public sealed class KeyPairGenerator : Java.Lang.Object
	{
		KeyGenParameterSpec _spec;
		KeyPairGenerator() { }
		public static KeyPairGenerator GetInstance(string algorithm, string provider) => algorithm == "RSA" && provider == "AndroidKeyStore" ? new KeyPairGenerator() : throw new GeneralSecurityException($"NoSuchAlgorithmException: {algorithm}/{provider}");
		public void Initialize(Spec.IAlgorithmParameterSpec @params) => _spec = @params as KeyGenParameterSpec ?? throw new GeneralSecurityException("InvalidAlgorithmParameterException");
		public KeyPair GenerateKeyPair()
		{
			if (_spec == null) throw new GeneralSecurityException("IllegalStateException: not initialized");
			using var rsa = RSA.Create(_spec.KeySize);
			// The private key is written as an unencrypted PKCS#8 file in the data directory, and
			// the spec's purposes and paddings are not enforced. Android keeps key material inside
			// its keystore, where the app cannot read it.
			Directory.CreateDirectory(KeyStore.Folder); File.WriteAllBytes(KeyStore.FileOf(_spec.KeystoreAlias), rsa.ExportPkcs8PrivateKey());
			return new KeyPair(new RsaPublicKey(rsa.ExportSubjectPublicKeyInfo()));
		}
	}
	public sealed class MessageDigest : Java.Lang.Object
	{
		readonly IncrementalHash _hash;
		MessageDigest(HashAlgorithmName name) { _hash = IncrementalHash.CreateHash(name); }
		public static MessageDigest GetInstance(string algorithm) => new(algorithm.Replace("-", "").ToUpperInvariant() switch { "SHA256" => HashAlgorithmName.SHA256, "SHA1" => HashAlgorithmName.SHA1, "MD5" => HashAlgorithmName.MD5, _ => throw new GeneralSecurityException("NoSuchAlgorithmException: " + algorithm) });
		public void Update(byte[] input) => _hash.AppendData(input);
		public byte[] Digest() => _hash.GetHashAndReset();
	}
}
namespace Java.Security.Cert { public class Certificate : Java.Lang.Object { internal Certificate(IPublicKey publicKey) { PublicKey = publicKey; } public IPublicKey PublicKey { get; } } }

namespace Java.Util
{
	public sealed class Locale : Java.Lang.Object
	{
		Locale(System.Globalization.CultureInfo culture) { Culture = culture; }
		System.Globalization.CultureInfo Culture { get; }
		public static Locale Default => new(System.Globalization.CultureInfo.CurrentCulture);
		public string Language => Culture.TwoLetterISOLanguageName;
		public string Country => Culture.Name.Contains('-') ? Culture.Name.Split('-')[^1] : "";
		public override string ToString() => Culture.Name.Replace('-', '_');
	}
	/// <summary>
	/// System.Random differs from Java's Random here. A bound of 0 gives 0 instead of Java's
	/// exception, and NextInt() gives only non-negative values, whereas Java's covers the whole int
	/// range.
	/// </summary>
	public class Random : Java.Lang.Object { readonly System.Random _random = new(); public int NextInt(int bound) => _random.Next(bound); public int NextInt() => _random.Next(); }
}
namespace Java.IO
{
	public interface IInputStream : IJavaObject { }
	public class File : Java.Lang.Object { public File(string path) { Path = path; } public string Path { get; } public string AbsolutePath => System.IO.Path.GetFullPath(Path); public bool Exists() => System.IO.File.Exists(Path) || Directory.Exists(Path); public override string ToString() => Path; }
}

namespace Xamarin.Android.Net { public class AndroidMessageHandler : System.Net.Http.HttpClientHandler { } }

namespace Android.Annotation { [AttributeUsage(AttributeTargets.All)] public sealed class TargetApiAttribute : Attribute { public int Value { get; set; } } }
namespace Android.Renderscripts { public class RenderScript : Java.Lang.Object { } }

namespace Android
{
	public static class Manifest { public static class Permission { public const string PostNotifications = "android.permission.POST_NOTIFICATIONS", Internet = "android.permission.INTERNET"; } }
	/// <summary>The framework's resource ids (values from framework-res.apk).</summary>
	public static class Resource
	{
		public static class Id { public const int Content = 0x01020002, Home = 0x0102002c; }
		public static class Attribute { public const int StateChecked = 0x010100a0, StateFocused = 0x0101009c, StatePressed = 0x010100a7, StateSelected = 0x010100a1; }
	}
}
