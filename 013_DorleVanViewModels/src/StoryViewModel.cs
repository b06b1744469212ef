/*
 * Decides which URLs opened from a story view are app links and passes them on to the dynamic link
 * service. ShouldHandleUrl recognises three forms: the tordenia scheme, Android intent URLs that
 * mention the app identifier, and iOS URLs under the app identifier's google/link path. HandleUrl
 * then either rewrites a tordenia URL into a dynamic link or extracts the link embedded in the
 * platform URL. On both paths the link is delivered only after the current view closes, through
 * FinishViewInteraction or the navigation service. A failure on either path is shown to the user
 * as an error snackbar instead of propagating.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using System.Web;
using HttpUtility = System.Web.HttpUtility;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.DynamicLink;
using DorleVan.Shared.Services.Navigation;
using DorleVan.Shared.Services.UserInteraction;
using DorleVan.Contracts.ViewModels;
using DorleVan.Shared.ViewModels;
using DorleVan.Shared;
using DorleVan.Shared.Models.Device;
using DeviceInfo = DorleVan.Shared.Models.Device.DeviceInfo;
using DorleVan.Utility;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;

namespace DorleVan.ViewModels
{
	public sealed class StoryViewModel : ViewModelBase, IStoryViewModel
	{
		/// <summary>
		/// Tordenia links are rewritten onto this prefix, so a converted link always starts with it.
		/// </summary>
		public const string DynamicLinkPrefix = "https://internal.publisher.example/deeplink?";

		/// <summary>
		/// Links with this prefix are rewritten by ConvertToDynamicLink rather than extracted; the
		/// ordinal check means the case must match exactly.
		/// </summary>
		private const string SchemeTordenia = "tordenia://";

		private readonly DeviceInfo _deviceInfo;

		private readonly IDynamicLinkService _dynamicLinkService;

		private readonly INavigationService _navigationService;

		private readonly IUserInteractionService _userInteractionService;

		private readonly IAppSettingsRepository _appSettingsRepository;

		[ObservableAsProperty]
		public bool IsTextSelectable { get; }

		/// <summary>
		/// The view handles this to close itself, and the Task it returns is awaited before a
		/// tordenia link is passed on.
		/// </summary>
		public ReactiveUI.Interaction<Unit, Task> FinishViewInteraction { get; }

		public string StoryUrl { get; }

		/// <summary>
		/// Each dependency left null is resolved from the Splat locator, so callers can inject
		/// their own or rely on registrations.
		/// </summary>
		public StoryViewModel(string storyUrl, DeviceInfo deviceInfo = null, IDynamicLinkService dynamicLinkService = null, INavigationService navigationService = null, IUserInteractionService userInteractionService = null, IAppSettingsRepository appSettingsRepository = null, IScheduler bindingScheduler = null)
			: base(bindingScheduler)
		{
			StoryUrl = storyUrl;
			FinishViewInteraction = new ReactiveUI.Interaction<Unit, Task>();
			_deviceInfo = (deviceInfo ?? Locator.Current.GetService<DeviceInfo>());
			_dynamicLinkService = (dynamicLinkService ?? Locator.Current.GetService<IDynamicLinkService>());
			_navigationService = (navigationService ?? Locator.Current.GetService<INavigationService>());
			_userInteractionService = (userInteractionService ?? Locator.Current.GetService<IUserInteractionService>());
			_appSettingsRepository = (appSettingsRepository ?? Locator.Current.GetService<IAppSettingsRepository>());
			Initialize();
		}

		protected override void OnStartWithActivation(System.Reactive.Disposables.CompositeDisposable disposables)
		{
            // The property follows the branding setting only while activated, because the
            // subscription is disposed with the activation's disposables.
            _appSettingsRepository.WhenAnyValue(x => x.BrandingSettings.IsReaderSelectableTextModeEnabled).ToPropertyEx(this, x => x.IsTextSelectable).DisposeWith(disposables);
        }

		public bool ShouldHandleUrl(string url)
		{
			return url.StartsWith(SchemeTordenia, StringComparison.Ordinal) || IsDynamicLinkAndroid(url) || IsDynamicLinkiOS(url);
		}

		private bool IsDynamicLinkAndroid(string url)
		{
			// An intent URL counts if the app identifier appears anywhere in it.
			return url.StartsWith("intent://", StringComparison.Ordinal) && url.Contains(_deviceInfo.AppIdentifier);
		}

		private bool IsDynamicLinkiOS(string url)
		{
			return url.StartsWith(_deviceInfo.AppIdentifier + "://google/link", StringComparison.Ordinal);
		}

		/// <summary>
		/// Anything that is not a tordenia link is treated as a dynamic link, so callers should check
		/// ShouldHandleUrl first.
		/// </summary>
		public void HandleUrl(string url)
		{
			if (url.StartsWith(SchemeTordenia, StringComparison.Ordinal))
			{
				TryHandleTordeniaSchemeUrl(url);
			}
			else
			{
				TryHandleDynamicLinkUrl(url);
			}
		}

		private void TryHandleTordeniaSchemeUrl(string url)
		{
			try
			{
				HandleTordeniaSchemeUrl(url);
			}
			catch (Exception e)
			{
				_userInteractionService.ShowErrorSnackbarAsync(Translations.error_default, e);
			}
		}

		private void HandleTordeniaSchemeUrl(string url)
		{
			string link = ConvertToDynamicLink(url);
			// The link is built before the interaction, so a malformed URL throws here and the
			// view stays open; on success OnDynamicLinkReceived runs only once the handler's Task
			// completes.
			FinishViewInteraction.Handle(Unit.Default).SelectMany((x) => x.ToObservable()).SubscribeSafe((_) => _dynamicLinkService.OnDynamicLinkReceived(link));
		}

		private static string ConvertToDynamicLink(string url)
		{
			// After the scheme is removed, "a" gives one segment (edition view), "a/7" gives two
			// (edition 7), and "a/7/b/3" gives four (edition 7, page 3).
			var split = url.Replace(SchemeTordenia, "").Split('/');
			switch (split.Length)
			{
				case 1:
					return DynamicLinkPrefix + "view=edition";
				case 2:
					return DynamicLinkPrefix + "view=edition&edition_id=" + split[1];
				case 4:
					return DynamicLinkPrefix + "view=page&edition_id=" + split[1] + "&page_id=" + split[3];
				// Three segments, or five or more, land here, and TryHandleTordeniaSchemeUrl turns
				// the exception into a snackbar.
				default:
					throw new ArgumentException("Couldn't handle url: " + url);
			}
		}

		private void TryHandleDynamicLinkUrl(string url)
		{
			try
			{
				HandleDynamicLinkUrl(url);
			}
			catch (Exception e)
			{
				_userInteractionService.ShowErrorSnackbarAsync(Translations.error_default, e);
			}
		}

		private void HandleDynamicLinkUrl(string url)
		{
			string link = ExtractDynamicLink(url);
			// The view is dismissed first, and the extracted link is delivered once
			// DismissViewAsync completes.
			_navigationService.DismissViewAsync().ToObservable().SubscribeSafe((_) => _dynamicLinkService.OnDynamicLinkReceived(link));
		}

		private string ExtractDynamicLink(string url)
		{
			// Any URL not in the iOS form goes down the Android path, including URLs that
			// ShouldHandleUrl would reject.
			if (!IsDynamicLinkiOS(url))
			{
				return ExtractDynamicLinkAndroid(url);
			}
			return ExtractDynamicLinkiOS(url);
		}

		private static string ExtractDynamicLinkiOS(string url)
		{
			var uri = new Uri(url);
			var queryStrings = HttpUtility.ParseQueryString(uri.Query);
			// NameValueCollection.Get returns null when deep_link_id is absent, and that null is
			// what gets passed on.
			return queryStrings.Get("deep_link_id");
		}

		private static string ExtractDynamicLinkAndroid(string url)
		{
			var split = url.Split(';');
			// First throws when no semicolon-separated segment mentions browser_fallback_url, and
			// TryHandleDynamicLinkUrl catches it.
			var result = split.First(x => x.Contains("browser_fallback_url"));
			// The part of the segment after its first equals sign is taken as the encoded fallback
			// URL.
			string urlEncoded = result.SubstringToEnd(result.IndexOf("=", StringComparison.Ordinal) + 1);
			string urlDecoded = HttpUtility.UrlDecode(urlEncoded);
			if (urlDecoded == null)
			{
				throw new FormatException("Couldn't extract dynamic link from url: " + url);
			}

			var uri = new Uri(urlDecoded);
			var queryStrings = HttpUtility.ParseQueryString(uri.Query);
			// The delivered link is the url query parameter of the decoded fallback URL; new Uri
			// throws if the decoded text is not an absolute URI.
			return queryStrings.Get("url");
		}
	}
}
