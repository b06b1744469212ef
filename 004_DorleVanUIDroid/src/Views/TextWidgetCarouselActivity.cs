/*
 * Hosts a Forms page that shows a carousel of text widgets, built from a widget passed as JSON in
 * the launching intent together with an edition language. CreateContentPage reads those two intent
 * extras and builds the page's view models with every service argument set to null. OnCreate
 * subscribes to color change signals to repaint the status and navigation bars, and OnDestroy
 * disposes that subscription.
 */
using System;
using System.Reactive.Linq;
using Android.App;
using Android.OS;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.Download;
using DorleVan.Contracts.Services.DynamicLink;
using DorleVan.Contracts.Services.File;
using DorleVan.Contracts.Services.Navigation;
using DorleVan.Contracts.Services.Sharing;
using DorleVan.Contracts.Services.UserInteraction;
using DorleVan.Contracts.ViewModels;
using DorleVan.Contracts.ViewModels.Factories;
using DorleVan.Models.Editions.Widgets;
using DorleVan.UI.Droid.Views;
using DorleVan.UI.Droid.ViewUtils;
using DorleVan.UI.Resources;
using DorleVan.UI.Utils;
using DorleVan.UI.Views;
using DorleVan.UI.Views.Base;
using DorleVan.ViewModels;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;

namespace DorleVan.UI.Droid.Views
{
    [Activity(Label = "TextWidgetCarouselActivity")]
    public class TextWidgetCarouselActivity :
        FormsContainerActivity<IWebTextCarouselContainerViewModel>
    {
        /// <summary>
        /// Intent extra keys; whoever starts this activity puts the widget JSON and the language
        /// string under these names.
        /// </summary>
        public const string IntentKeyWidget = "intent_key_widget";
        public const string IntentKeyEditionLanguage = "intent_key_edition_language";

        /// <summary>
        /// Holds the color subscription made in OnCreate so OnDestroy can end it; it is null until
        /// that runs, hence the null-conditional dispose.
        /// </summary>
        private IDisposable _colorDisposable;

        public TextWidgetCarouselActivity()
        {
        }

        public TextWidgetCarouselActivity(IntPtr handle, Android.Runtime.JniHandleOwnership ownership)
        {
        }

        protected override ContentPageBase<IWebTextCarouselContainerViewModel> CreateContentPage()
        {
            // The widget arrives as a JSON string and is rebuilt here; the language is passed
            // through unchanged to each text widget view model.
            var widget = Widget.FromJson(Intent.GetStringExtra(IntentKeyWidget));
            var editionLanguage = Intent.GetStringExtra(IntentKeyEditionLanguage);
            // The page opens at index 0 and receives FinishAnimated as a callback.
            return new WebTextCarouselPage(
                new TextWidgetCarouselViewModel(
                    widget,
                    new TextWidgetViewModelFactory(
                        (Widget x) => new TextWidgetViewModel(
                            x,
                            editionLanguage: editionLanguage,
                            downloadFileService: null,
                            dynamicLinkService: null,
                            fileService: null,
                            navigationService: null,
                            sharingService: null,
                            userInteractionService: null,
                            appSettingsRepository: null,
                            userSettingsRepository: null,
                            scheduler: null,
                            logger: null)),
                    null,
                    null,
                    null,
                    null,
                    null),
                FinishAnimated,
                index: 0);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            InitStatusBarColor();
        }

        private void InitStatusBarColor()
        {
            // Each signal reads the current StatusBar color at that moment and applies it on the
            // main scheduler, since Android window bar changes belong on the UI thread.
            _colorDisposable = ColorsDictionary.ColorChangedSignals
            .Select(_ => ColorsDictionary.StatusBar)
            .ObserveOn(Schedulers.MainScheduler)
            .SubscribeSafe(x =>
            {
                // Both bars get the same color.
                UiUtils.SetNavigationBarColor(this, x);
                UiUtils.SetStatusBarColor(this, x);
            });
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Ends the subscription so later color signals no longer reach this destroyed
            // activity.
            _colorDisposable?.Dispose();
        }
    }
}
