/*
 * Builds an Android view that shows a voucher's title and text with two buttons, and reports each
 * button's taps as an observable. The constructor inflates the layout into the view before the
 * init steps, which look up child views by id. The reader button is hidden when the voucher has no
 * cover.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using DorleVan.Shared;
using DorleVan.Shared.Models.Voucher;
using DorleVan.UI.Resources;
using System;
using System.Reactive;
using System.Reactive.Linq;

namespace DorleVan.UI.Android
{
    public sealed class VoucherDetailsView : RelativeLayout
    {
        private readonly VoucherDetails _details;

        /// <summary>
        /// This runtime constructor skips every init step, so _details and both signal properties
        /// stay null.
        /// </summary>
        public VoucherDetailsView(IntPtr handle, global::Android.Runtime.JniHandleOwnership ownership)
            : base(handle, ownership) { }

        public VoucherDetailsView(Context context, VoucherDetails details) : base(context)
        {
            _details = details;

            // This must run before the init calls, because they find their views inside the
            // inflated layout.
            Inflate(context, Resource.Layout.view_vouchers_details, this);
            InitLabels();
            InitReaderButton();
            InitKioskButton();
        }

        private void InitLabels()
        {
            // Texts
            var titleLabel = FindViewById<TextView>(Resource.Id.title_texts_label);
            var textLabel = FindViewById<TextView>(Resource.Id.message_text_label);

            var color = ColorsDictionary.DialogText;
            titleLabel.Text = _details.Title;
            titleLabel.SetTextColor(color);
            textLabel.Text = _details.Text;
            textLabel.SetTextColor(color);
        }

        private void InitReaderButton()
        {
            // Button
            var readerButton = FindViewById<Button>(Resource.Id.go_to_edition_button);
            readerButton.Text = Shared.Translations.go_to_edition;
            // The cast to object makes this a plain reference null check, bypassing any overloaded
            // equality on the cover's type.
            readerButton.Visibility = (object)_details.Cover == null ? ViewStates.Gone : ViewStates.Visible;

            readerButton.ApplyPrimaryColors();

            // Each click becomes a Unit value, so subscribers learn only that a tap happened.
            TapReaderButtonSignals = readerButton.Events().Click.ToSignal();
        }

        private void InitKioskButton()
        {
            // Button
            var kioskButton = FindViewById<Button>(Resource.Id.back_to_kiosk_button);
            kioskButton.Text = Shared.Translations.back_to_kiosk;
            kioskButton.ApplySecondaryColors();

            TapKioskButtonSignals = kioskButton.Events().Click.ToSignal();
        }

        public IObservable<Unit> TapReaderButtonSignals { get; private set; }
        public IObservable<Unit> TapKioskButtonSignals { get; private set; }
    }
}
