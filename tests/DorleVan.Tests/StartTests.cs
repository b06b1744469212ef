/*
 * Checks the app's start: one sync, the backend's texts, and the first screens of the Android
 * host. The first test runs app.Sync itself and checks every result it returns. The second reads
 * Translations after a sync. The third scripts app.Host and splits the output at the tap on the
 * second titleLabel: the part before it is the main screen and the part after it is the cover
 * detail.
 */
using DorleVan.Shared;
using DorleVan.Shared.Models.TORDENIA;
using DorleVan.Shared.Repositories;

namespace DorleVan.Tests;

[Collection("App")]
public class StartTests(AppFixture app)
{
    [Fact]
    public void Start_creates_a_user_and_stores_profile_translations_covers_articles_and_files()
    {
        var results = app.Sync();

        // No data type may have failed during the sync.
        Assert.All(results, x => Assert.Null(x.Exception));
        // Distinct and Order reduce the comparison to the set of data types, so repeated results
        // of one type or their order do not matter.
        Assert.Equal(
            new[] { TORDENIADataType.User, TORDENIADataType.ProfileSettings, TORDENIADataType.Translations, TORDENIADataType.Promotions,
             TORDENIADataType.Articles, TORDENIADataType.Covers, TORDENIADataType.UserCovers, TORDENIADataType.KioskFiles }.Order(),
            results.Select(x => x.DataType).Distinct().Order());
        Assert.Equal(100, AppFixture.Get<IAppSettingsRepository>().ProfileSettings.Id);
    }

    [Fact]
    public void Start_shows_the_backends_texts_in_place_of_the_built_in_ones()
    {
        app.Synced();

        AppFixture.Eventually(() => Translations.tab_text_covers == "Editions");
        // After the sync, button_text_settings is expected to still equal its built-in value from
        // Strings.
        Assert.Equal(Strings.button_text_settings, Translations.button_text_settings);
    }

    /// <summary>
    /// The README's start, scripted: the Android host (TORDENIAApplication.OnCreate, then MainActivity
    /// on the device stand-in) shows the main screen with its tabs; the covers tab lists the backend's
    /// covers, and a tap on a cover opens its detail activity.
    /// </summary>
    [Fact]
    public void Host_shows_the_tabs_and_the_backends_covers_and_a_cover_tap_opens_its_detail()
    {
        var output = app.Host("host-data", "wait Editions 60\ntap Editions\nwait titleLabel 60\ntap titleLabel 2\nwait ButtonPurchase 60\n");

        var main = output[..output.IndexOf("> tap titleLabel 2", StringComparison.Ordinal)];
        Assert.Contains("==== MainActivity", main);
        Assert.Contains("TextView \"Editions\" *selected*", main);
        Assert.Contains("titleLabel  TextView \"Harbour Weekly 4/2025\"", main);
        Assert.Contains("titleLabel  TextView \"Harbour Weekly 3/2025\"", main);
        var detail = output[output.IndexOf("> tap titleLabel 2", StringComparison.Ordinal)..];
        // The detail output is passed as the assertion message, so a failure shows what the host
        // printed.
        Assert.True(detail.Contains("==== CoverDetailViewActivity") && detail.Contains("Label Harbour Weekly 3/2025"), detail);
    }
}
