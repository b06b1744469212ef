/*
 * Builds the voucher details dialog content. The constructor inflates the layout into this view,
 * fills the title and text from the VoucherDetails, and wires two buttons whose clicks are exposed
 * as IObservable<Unit> streams for the owner to subscribe to. The reader button is hidden when the
 * voucher has no cover.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DorleVan.Models.Voucher;
using DorleVan.UI.Resources;
using System;
using System.Reactive;
using System.Reactive.Linq;
using Color = Xamarin.Forms.Color;

namespace DorleVan.UI.Droid
{
    public sealed class VoucherDetailsView : RelativeLayout
    {
        private readonly VoucherDetails _details;

        /// <summary>
        /// This runtime wrapper constructor skips inflation, so _details and both signal properties
        /// stay null on this path.
        /// </summary>
        public VoucherDetailsView(IntPtr handle, JniHandleOwnership ownership)
            : base(handle, ownership)
        {
        }

        public VoucherDetailsView(Context context, VoucherDetails details)
            : base(context)
        {
            _details = details;

            // Inflating with this as root attaches the layout's views to this RelativeLayout,
            // which the FindViewById calls in the Init methods rely on; calling them before
            // inflation would return null.
            Inflate(context, Resource.Layout.voucher_details_dialog, this);
            InitLabels();
            InitReaderButton();
            InitKioskButton();
        }

        public IObservable<Unit> TapReaderButtonSignals { get; private set; }

        public IObservable<Unit> TapKioskButtonSignals { get; private set; }

        private void InitLabels()
        {
            var title = FindViewById<TextView>(Resource.Id.title);
            var text = FindViewById<TextView>(Resource.Id.details_text);
            var textColor = ColorsDictionary.DialogText;

            title.Text = _details.Title;
            title.SetTextColor(textColor);
            text.Text = _details.Text;
            text.SetTextColor(textColor);
        }

        private void InitReaderButton()
        {
            var button = FindViewById<Button>(Resource.Id.open_voucher_cover_button);
            button.Text = Localization.Translations.go_to_edition;
            // Gone removes the button from the layout entirely, so without a cover only the kiosk
            // button takes space.
            button.Visibility = _details.Cover == null ? ViewStates.Gone : ViewStates.Visible;
            button.ApplyPrimaryColors();

            TapReaderButtonSignals = button.Events().Click.ToSignal();
        }

        private void InitKioskButton()
        {
            var button = FindViewById<Button>(Resource.Id.open_voucher_kiosk_button);
            button.Text = Localization.Translations.back_to_kiosk;
            button.ApplySecondaryColors();

            TapKioskButtonSignals = button.Events().Click.ToSignal();
        }
    }
}
