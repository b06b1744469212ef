// Stand-in for the Android device's side of MAUI Essentials that Maui.Essentials.cs leaves out: the display, the share/mail/dialer sheets (handed on as outside intents), speech (shown as text), and announcements to the screen reader.
using System.Reflection;
using Android.Content;
using Android.Content.Res;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Media;
using System.Threading;

namespace DeviceStandIn
{
	/// <summary>A portrait display of Resources.DisplayMetrics; shares, mails and calls go out as intents; speech is shown as text.</summary>
	sealed class Essentials : IDeviceDisplay, IShare, IEmail, IPhoneDialer, ITextToSpeech, Microsoft.Maui.Accessibility.ISemanticScreenReader
	{
		/// <summary>Makes these the Essentials' current implementations (their SetCurrent or SetDefault is internal).</summary>
		internal static void Install()
		{
			var e = new Essentials();
			foreach (var owner in new[] { typeof(DeviceDisplay), typeof(Share), typeof(Email), typeof(PhoneDialer), typeof(TextToSpeech), typeof(Microsoft.Maui.Accessibility.SemanticScreenReader) })
				(owner.GetMethod("SetCurrent", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public) ?? owner.GetMethod("SetDefault", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public))?.Invoke(null, new object[] { e });
			// The store's review page opens outside the app, as the store app does.
			Plugin.StoreReview.StoreReviewImplementation.ShowReviewPage = appId => Outside(new Intent(Intent.ActionView, Android.Net.Uri.Parse("market://details?id=" + (appId ?? Android.App.Application.Context.PackageName))));
		}
		static void Outside(Intent intent) { lock (Device.External) Device.External.Add(intent); }

		public bool KeepScreenOn { get; set; }
		public DisplayInfo MainDisplayInfo { get { var m = Resources.System.DisplayMetrics; return new(m.WidthPixels, m.HeightPixels, m.Density, DisplayOrientation.Portrait, DisplayRotation.Rotation0); } }
		public event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged { add { } remove { } }

		public Task RequestAsync(ShareTextRequest request) { Outside(new Intent("android.intent.action.SEND").PutExtra(Intent.ExtraText, request.Text ?? request.Uri)); return Task.CompletedTask; }
		public Task RequestAsync(ShareFileRequest request) { Outside(new Intent("android.intent.action.SEND").PutExtra(Intent.ExtraText, request.File?.FullPath)); return Task.CompletedTask; }
		public Task RequestAsync(ShareMultipleFilesRequest request) { Outside(new Intent("android.intent.action.SEND_MULTIPLE").PutExtra(Intent.ExtraText, string.Join(" ", request.Files.Select(f => f.FullPath)))); return Task.CompletedTask; }

		public bool IsComposeSupported => true;
		public Task ComposeAsync(EmailMessage message) { Outside(new Intent(Intent.ActionSendto, Android.Net.Uri.Parse("mailto:" + string.Join(",", message?.To ?? new List<string>()))).PutExtra(Intent.ExtraSubject, message?.Subject).PutExtra(Intent.ExtraText, message?.Body)); return Task.CompletedTask; }

		public bool IsSupported => true;
		public void Open(string number) => Outside(new Intent("android.intent.action.DIAL", Android.Net.Uri.Parse("tel:" + number)));

		public Task<IEnumerable<Locale>> GetLocalesAsync() => Task.FromResult(Enumerable.Empty<Locale>());
		/// <summary>What the speech engine has said, in order (the screen shows it).</summary>
		internal static readonly List<string> Spoken = new();
		/// <summary>Speaking takes a moment per word; a cancel stops it.</summary>
		public async Task SpeakAsync(string text, SpeechOptions options = null, CancellationToken cancelToken = default)
		{
			lock (Spoken) Spoken.Add(text);
			await Task.Delay(150 * text.Split(' ', StringSplitOptions.RemoveEmptyEntries).Length, cancelToken);
		}

		/// <summary>An announcement goes to the screen reader as a view's does (heard only while it is on).</summary>
		public void Announce(string text) => Device.Current?.Window.DecorView.AnnounceForAccessibility(text);
	}
}
