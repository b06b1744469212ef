/*
 * A dialog that fills the display minus a margin on each side, with a close icon, optional header
 * views and body views. The body is usually HTML in a transparent web view. The constructor
 * inflates the layout, looks up the views, applies the colors and sizes the container. Body views
 * are placed below whichever child carries the title_view id. Dismissing, either through the close
 * icon or directly, also disposes the dialog and its click subscription.
 */
using System;
using System.Reactive.Disposables;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using DorleVan.UI.Droid.Controls;
using DorleVan.UI.Droid.ViewUtils;
using DorleVan.UI.Resources;
using DorleVan.Localization;

namespace DorleVan.UI.Droid.Source.Views
{
    public sealed class PopupView : Dialog
    {
        private readonly CompositeDisposable _disposables;
        private readonly float _density;
        private RelativeLayout _containerLayout;
        private View _titleView;
        private IconView _closeIcon;

        public PopupView(Context context) : base(context)
        {
            _disposables = new CompositeDisposable();
            _density = context.Resources.DisplayMetrics.Density;

            // Android requires window features to be requested before content is set, so this call
            // has to precede SetContentView.
            RequestWindowFeature((int)WindowFeatures.NoTitle);

            SetContentView(Resource.Layout.view_popup);
            InitViews();
            InitColors();
            InitPopupSize();
        }

        private void InitViews()
        {
            _containerLayout = FindViewById<RelativeLayout>(Resource.Id.popup_container_layout);
            _closeIcon = FindViewById<IconView>(Resource.Id.close_icon);
            _closeIcon.SetAccessibilityLabel(Translations.close);
            // The click subscription is stored in _disposables, so it ends when the dialog is
            // disposed.
            _closeIcon.Events().Click.SubscribeSafe(_ => Dismiss()).DisposeWith(_disposables);
        }

        private void InitColors()
        {
            _containerLayout.SetBackgroundColor(ColorsDictionary.DialogBackground);
            _closeIcon.ImageTintList = ColorSelectors.DialogHeaderIcon;
        }

        private void InitPopupSize()
        {
            var displayMetrics = Context.Resources.DisplayMetrics;

            // The margin is subtracted on both sides: for example, a display 1920 px high with a
            // 24 px margin gives a container 1872 px high.
            _containerLayout.LayoutParameters.Height = displayMetrics.HeightPixels - Context.Resources.GetDimensionPixelSize(Resource.Dimension.Popup_max_margin) * 2;
            _containerLayout.LayoutParameters.Width = displayMetrics.WidthPixels - Context.Resources.GetDimensionPixelSize(Resource.Dimension.Popup_max_margin) * 2;
        }

        public override void SetTitle(Java.Lang.ICharSequence title)
        {
            // The title is turned into a string and routed through the Title setter, which builds
            // a new header view on each call.
            Title = title.ToString();
        }

        public override void Dismiss()
        {
            base.Dismiss();
            // Dismissing also disposes the dialog, so the subscriptions end together with it.
            Dispose();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // Subscriptions are disposed only on an explicit dispose, not when called from a
            // finalizer.
            if (disposing)
            {
                _disposables.Dispose();
            }
        }

        public string Title
        {
            set
            {
                // The header is inflated with no parent, and its layout parameters are replaced on
                // the next line. The cast requires the root of the header layout to be a TextView.
                var titleView = (TextView)LayoutInflater.From(Context).Inflate(Resource.Layout.view_dialog_header, null, false);
                titleView.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, Context.Resources.GetDimensionPixelSize(Resource.Dimension.Dialog_header_height));
                titleView.SetTextColor(ColorsDictionary.DialogText);
                titleView.SetBackgroundColor(ColorsDictionary.KioskHeaderBackground);
                titleView.Text = value;

                TitleView = titleView;
            }
        }

        public View TitleView
        {
            set
            {
                var layoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, Context.Resources.GetDimensionPixelSize(Resource.Dimension.Dialog_header_height));
                // Every header is pinned to the top of the container at the fixed header height.
                layoutParams.AddRule(LayoutRules.AlignParentTop);

                _titleView = value;
                // This fixed id is what the Below rule in ContentView refers to.
                _titleView.Id = Resource.Id.title_view;

                _containerLayout.AddView(_titleView, layoutParams);
            }
        }

        public string Text
        {
            set
            {
                var webView = new WebView(Context);
                var webViewParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                webView.LayoutParameters = webViewParams;
                webView.SetBackgroundColor(Color.Transparent);

                // The string is treated as HTML body content rather than plain text.
                webView.LoadHtmlBodyContent(value);

                ContentView = webView;
            }
        }

        public View ContentView
        {
            set
            {
                var layoutParams = GetRelativeLayoutParameters(value);
                // The container's computed width overrides any width the view brought with it, so
                // the body always matches the popup's width.
                layoutParams.Width = _containerLayout.LayoutParameters.Width;
                layoutParams.AddRule(LayoutRules.Below, Resource.Id.title_view);

                _containerLayout.AddView(value, layoutParams);
            }
        }

        /// <summary>
        /// A view that already has RelativeLayout parameters keeps them, along with their rules;
        /// otherwise it gets match-parent in both directions. ContentView then changes the returned
        /// object.
        /// </summary>
        private static RelativeLayout.LayoutParams GetRelativeLayoutParameters(View view)
        {
            var layoutParams = view.LayoutParameters as RelativeLayout.LayoutParams;

            if (layoutParams != null)
            {
                return layoutParams;
            }

            return new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
        }
    }
}
