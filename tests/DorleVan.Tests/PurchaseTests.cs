/*
 * Covers vouchers, a single-edition purchase and purchase restore. The checks go through the view
 * models and through the dialogs that the test user interaction service records in
 * app.Root.Dialogs.Shown. The voucher test redeems a code once and then finds the two refusals
 * only in the recorded dialog messages. The purchase test reaches the purchase view through the
 * cover detail's navigation and finally reads the edition's authorization from the editions
 * repository.
 */
using System.Reactive.Linq;
using DorleVan.Shared.Models.Billing;
using DorleVan.Shared.Models.Editions;
using DorleVan.Shared.Models.Voucher;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.ViewModels;
using ReactiveUI;

namespace DorleVan.Tests;

[Collection("App")]
public class PurchaseTests(AppFixture app)
{
    [Fact]
    public void A_voucher_unlocks_its_edition_once_and_an_unknown_code_is_refused()
    {
        app.Synced();
        var voucher = new VoucherViewModel("kiosk") { VoucherCode = "HARBOUR-3" };

        VoucherDetails details = null;
        app.AndSynced(() => details = voucher.RedeemVoucherCommand.Execute().Wait());

        Assert.Equal(1003, details.Cover.Id);
        voucher.NavigateToReaderCommand.Execute().Wait();
        // The reader's second navigation parameter is the authorization, and an edition unlocked
        // by voucher must open in full rather than as a preview.
        Assert.False(((EditionAuthorizeResponse)app.Navigated("Reader")[1]).IsPreview);
        var again = new VoucherViewModel("kiosk") { VoucherCode = "HARBOUR-3" };
        // Redeeming the same code again and redeeming an unknown code both complete without a
        // value, which DefaultIfEmpty turns into null; the reasons appear only in the dialogs
        // checked below.
        Assert.Null(again.RedeemVoucherCommand.Execute().DefaultIfEmpty().Wait());
        var unknown = new VoucherViewModel("kiosk") { VoucherCode = "NO-SUCH-CODE" };
        Assert.Null(unknown.RedeemVoucherCommand.Execute().DefaultIfEmpty().Wait());
        AppFixture.Eventually(() => app.Root.Dialogs.Shown.Any(x => x.Message?.Contains("already been redeemed") == true)
                                    && app.Root.Dialogs.Shown.Any(x => x.Message?.Contains("NO-SUCH-CODE") == true));
    }

    [Fact]
    public void Buying_an_edition_ends_unpaid_and_its_detail_stays_a_preview()
    {
        app.Synced();
        var cover = AppFixture.Wait(AppFixture.Get<ICoversRepository>().FetchCover(1002), _ => true);
        var detail = new CoverDetailViewModel(cover);
        AppFixture.Eventually(() => detail.ShowsNavigateToPurchaseViewButton);
        detail.NavigateToPurchaseViewCommand.Execute().Wait();
        var purchase = new PurchaseViewModel("cover_detail", (PurchaseMetaData)app.Navigated("PurchaseView")[0]);

        purchase.PurchaseSingleProductCommand.Execute().DefaultIfEmpty().Wait();

        // The purchase ends with a UserCancelled message, and afterwards the edition's
        // authorization still marks it as a preview.
        AppFixture.Eventually(() => app.Root.Dialogs.Shown.Any(x => x.Message?.Contains("UserCancelled") == true));
        var authorization = AppFixture.Wait(AppFixture.Get<IEditionsRepository>().GetEditionAuthorization(cover.EditionAuthorizeUrl), _ => true);
        Assert.True(authorization.IsPreview);
    }

    [Fact]
    public void Restoring_purchases_reports_success_with_nothing_held()
    {
        app.Synced();
        var main = AppFixture.Get<IMainViewModel>();

        main.RestorePurchasesCommand.Execute().Wait();

        // Restoring with nothing held must still end with the restore-finished toast.
        AppFixture.Eventually(() => app.Root.Dialogs.Shown.Any(x => x.Message == Shared.Translations.toast_restore_finished));
    }
}
