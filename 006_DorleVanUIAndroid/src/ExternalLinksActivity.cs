/*
 * Shows buttons linking outside the app for a category that comes in the launching intent.
 * OnLoadView reads the category, sets the title, and finds the progress bar and link container.
 * CreateViewModel builds an ExternalLinksViewModel for that category. Once the view model is
 * attached, bindings toggle the progress bar and add one outlined button per link. Each click goes
 * back to the view model's OpenExternalLink. All subscriptions join the disposables set passed in.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Views;
using Android.Widget;
using Genesis.Logging;
using Microsoft.Maui.Controls.Compatibility.Platform.Android;
using DorleVan.Shared;
using DorleVan.Shared.Models;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.Navigation;
using DorleVan.Shared.Services.UserInteraction;
using DorleVan.Shared.Utils;
using DorleVan.Shared.ViewModels;
using DorleVan.UI.Android.ViewUtils;
using DorleVan.UI.Resources;
using ReactiveUI;

namespace DorleVan.UI.Android
{
    [Activity(Label = "ExternalLinksActivity")]
    public class ExternalLinksActivity : ModalActivityBase<IExternalLinksViewModel>
    {
        /// <summary>
        /// Intent extra key for the category string; the value "legal" selects the imprint title,
        /// and any other value, null included, selects the general links title.
        /// </summary>
        public const string IntentKeyExternalLinksCategory = "intent_key_external_links_category";

        public ExternalLinksActivity() {}

        public ExternalLinksActivity(IntPtr handle, global::Android.Runtime.JniHandleOwnership ownership)
            : base(handle, ownership)
        {}

        protected override int LayoutResId => Resource.Layout.ExternalLinksView;

        private ProgressBar ProgressIndicator { get; set; }

        private ViewGroup ExternalLinksContainer { get; set; }

        private LayoutInflater _inflater;

        /// <summary>
        /// Display density, used to scale the margins between link buttons from dp to pixels.
        /// </summary>
        private float _density;

        private string _externalLinksCategory;

        protected override IExternalLinksViewModel CreateViewModel()
        {
            // The perf scope from the logger times the view model's creation and ends when the
            // using block exits.
            using (LoggerService.Current.GetLogger(GetType()).Perf($"Create {typeof(ExternalLinksViewModel).FullName}"))
            {
                // The category field is only set in OnLoadView, so a view model created before
                // that runs receives null.
                return new ExternalLinksViewModel(_externalLinksCategory);
            }
        }

        protected override void OnLoadView(CompositeDisposable disposables)
        {
            base.OnLoadView(disposables);

            this._inflater = LayoutInflater.From(this);
            this._density = Resources.DisplayMetrics.Density;
            this._externalLinksCategory = Intent.GetStringExtra(IntentKeyExternalLinksCategory);

            SupportActionBar.Title = _externalLinksCategory == "legal" ? Translations.button_text_imprint : Translations.button_text_general_links;

            ProgressIndicator = FindViewById<ProgressBar>(Resource.Id.load_ProgressBar);
            ProgressIndicator.IndeterminateTintList = ColorStateList.ValueOf(ColorsDictionary.ButtonPrimaryBackground.ToAndroid());

            ExternalLinksContainer = FindViewById<ViewGroup>(Resource.Id.external_links_container);
        }

        protected override void OnViewModelAttached(CompositeDisposable disposables)
        {
            // Bindings are built on the binding scheduler, but their results are observed on the
            // main scheduler before any view is touched.
            Schedulers.BindingScheduler.Schedule
            (
                () =>
                {
                    // Loading indicator
                    ReactiveUI.WhenAnyMixin.WhenAnyValue(this, x => x.ViewModel.ShowProgressIndicator)
                        .ToVisibility(ViewStates.Gone)
                        .ObserveOn(Schedulers.MainScheduler)
                        .SubscribeSafe(x => ProgressIndicator.Visibility = x)
                        .DisposeWith(disposables);

                    // Iterate flattens each non-null links collection into single links, and each
                    // link appends one button to the container.
                    ReactiveUI.WhenAnyMixin.WhenAnyValue(this, x => x.ViewModel.ExternalLinks)
                        .WhereNotNull()
                        .Iterate()
                        .ObserveOn(Schedulers.MainScheduler)
                        .SubscribeSafe(x => AddExternalLinkButton(x, disposables))
                        .DisposeWith(disposables);
                }
            );
        }

        private void AddExternalLinkButton(ExternalLink externalLink, CompositeDisposable disposables)
        {
            var track = new global::Android.Widget.Button(new ContextThemeWrapper(this, Resource.Style.OutlinedButton));

            // Eight dp as whole pixels: at density 2.0 this gives 16, and at 2.625 it gives 21
            // after the cast truncates.
            int gap = (int)(8f * _density);
            var layoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            layoutParams.SetMargins(0, gap, 0, gap);
            track.LayoutParameters = layoutParams;
            track.Text = externalLink.Title;

            track.ApplyPrimaryColors();
            // The click subscription goes into the same disposables set as the bindings, so it is
            // released with them.
            track.Events().Click
                .SubscribeSafe(_ => ViewModel.OpenExternalLink(externalLink))
                .DisposeWith(disposables);

            ExternalLinksContainer.AddView(track);
        }
    }
}
