/*
 * Shows a carousel of text widgets inside a MAUI content view. The widget, as JSON, and the
 * edition language arrive as intent extras under the two key constants. CreateMauiView builds the
 * carousel view model from them and gives each text widget a view model in that language. From
 * OnCreate until OnDestroy, the activity listens for color changes and recolors the status and
 * navigation bars.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Android.App;
using Android.OS;
using DorleVan.Shared.Models.Editions.Widgets;
using DorleVan.Shared.Utils;
using DorleVan.Shared.ViewModels;
using DorleVan.Shared.ViewModels.Factories;
using DorleVan.Shared.Views;
using DorleVan.Shared.Views.Base;
using DorleVan.UI.Android.ViewUtils;
using DorleVan.UI.Resources;

namespace DorleVan.UI.Android.Views
{
    [Activity(Label = "TextWidgetCarouselActivity")]
    public class TextWidgetCarouselActivity : MauiContainerActivity<IWebTextCarouselContainerViewModel>
    {
        #region Constants

        /// <summary>
        /// Callers put the widget's JSON under this key and the language string under the next one,
        /// and CreateMauiView reads both.
        /// </summary>
        public const string IntentKeyWidget = "intent_key_widget";
        public const string IntentKeyEditionLanguage = "intent_key_edition_language";

        #endregion

        #region Instance fields

        private IDisposable _colorDisposable;

        #endregion

        #region Constructors

        public TextWidgetCarouselActivity()
        {
        }


        public TextWidgetCarouselActivity(IntPtr handle, global::Android.Runtime.JniHandleOwnership ownership) : base(handle, ownership)
        {
        }

        #endregion

        #region Overridden Methods

        /// <summary>
        /// Gets called when the activity is first created.
        /// </summary>
        /// <param name="savedInstanceState">If the activity is being re-initialized after 
        /// previously being shut down then this Bundle contains the data it most 
        /// recently supplied in OnSaveInstanceState(Bundle).  <b><i>Note: Otherwise it is null.</i></b></param>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            InitStatusBarColor();
        }

        private void InitStatusBarColor()
        {
            // Each color change signal re-reads ColorsDictionary.StatusBar and applies it to both
            // system bars on the main scheduler.
            _colorDisposable =
                ColorsDictionary.ColorChangedSignals
                .Select(_ => ColorsDictionary.StatusBar)
                .ObserveOn(Schedulers.MainScheduler)
                .SubscribeSafe(x =>
                {
                    UiUtils.SetNavigationBarColor(this, x);
                    UiUtils.SetStatusBarColor(this, x);
                });
        }


        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Stops the recoloring once the activity is destroyed.
            _colorDisposable?.Dispose();
        }


        protected override ContentViewBase<IWebTextCarouselContainerViewModel> CreateMauiView()
        {
            // GetStringExtra returns null when an extra is missing.
            var widget = Widget.FromJson(Intent.GetStringExtra(IntentKeyWidget));
            var editionLanguage = Intent.GetStringExtra(IntentKeyEditionLanguage);

            // The factory lambda turns each text widget into a TextWidgetViewModel that shares the
            // one edition language. The close action finishes the activity with its animation.
            return new WebTextCarouselView(
                carouselViewModel: new TextWidgetCarouselViewModel(
                    widget: widget,
                    new TextWidgetViewModelFactory(
                        textWidget =>
                            new TextWidgetViewModel(
                                widget: textWidget,
                                language: editionLanguage))),

                closeAction: FinishAnimated);
        }

        #endregion
    }
}
