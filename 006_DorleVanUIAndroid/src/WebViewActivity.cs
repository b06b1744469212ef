/*
 * Shows a web page inside a MAUI view hosted in a plain frame layout, loading either a URL or raw
 * HTML content taken from the intent. Before the base creation, it opts out of edge-to-edge layout
 * and gives the status and navigation bars the status-bar colour. A boolean extra chooses slide-in
 * and slide-out animations. Closing the web view finishes the activity. If the view cannot be
 * built or added, the failure is logged and the activity stays open with an empty frame.
 */
using System;
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using Genesis.Logging;
using Microsoft.Maui.Controls;
using DorleVan.Shared.Models;
using DorleVan.Shared.Views;
using DorleVan.UI.Android.ViewUtils;
using DorleVan.UI.Resources;
using ActionBar = AndroidX.AppCompat.App.ActionBar;

namespace DorleVan.UI.Android
{
    [Activity(Label = "WebViewActivity")]
    public class WebViewActivity : AppCompatActivity
    {
        public const string IntentKeyUrl = "intent_key_url";
        public const string IntentKeyHtmlContent = "intent_key_html_content";
        public const string IntentKeyUseSlideTransition = "intent_key_use_slide_transition";
        
        public WebViewActivity()
        {
        }
        
        public WebViewActivity(IntPtr handle, JniHandleOwnership ownership) : base(handle, ownership)
        {
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Window setup runs before base.OnCreate so it takes effect as the window is created.
            UiUtils.OptOutOfEdgeToEdgeEnforcement(this);
            UiUtils.SetNavigationBarColor(this, ColorsDictionary.StatusBar);
            UiUtils.SetStatusBarColor(this, ColorsDictionary.StatusBar);
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.layout_maui_fragment);
            // Called right after the content view is set; it applies only when the intent asks for
            // the slide transition.
            OverridePendingTransitionIfNeeded();
            TryAddMauiView();
        }

        private void OverridePendingTransitionIfNeeded()
        {
            if (ShouldUseSlideTransition())
            {
                OverridePendingTransition(Resource.Animation.slide_from_right, Resource.Animation.slide_to_right);
            }
        }

        private bool ShouldUseSlideTransition()
        {
            // A missing extra means no slide transition.
            return Intent.GetBooleanExtra(IntentKeyUseSlideTransition, false);
        }

        private void TryAddMauiView()
        {
            // Any exception while building or adding the view is logged as a warning and not
            // rethrown, leaving the frame empty.
            try
            {
                FindViewById<FrameLayout>(Resource.Id.layoutMaui)?
                    .AddView(CreateMauiView().ToPlatform(this));
            }
            catch (Exception ex)
            {
                LoggerService.Current.GetLogger(nameof(WebViewActivity)).Warn(ex, "Exception caught when replacing fragment: ");
            }
        }

        /// <summary>
        /// The web page of the intent's URL, or else of its HTML content; closing it finishes the
        /// activity.
        /// </summary>
        private WebviewView CreateMauiView()
        {
            var url = Intent.GetStringExtra(IntentKeyUrl);
            // The URL takes precedence; HTML content is read only when no URL extra is present.
            return url != null
                ? WebviewView.CreateWithUrl(url, Finish)
                : WebviewView.CreateWithHtml(Intent.GetStringExtra(IntentKeyHtmlContent), Finish);
        }
    }
}
