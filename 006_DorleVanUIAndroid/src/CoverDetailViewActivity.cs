/*
 * Shows a cover in a transparent popup activity by rebuilding a Cover and an optional
 * EditionAuthorizeResponse from JSON strings in the launching intent. Both are passed to a
 * CoverDetailView inside a PopupPage that closes through the given action.
 */
using System;
using Android.App;
using Android.Content;
using Android.Runtime;
using DorleVan.Shared.Utils;
using DorleVan.Shared.Views;
using DorleVan.Shared.Views.Base;

namespace DorleVan.UI.Android;

[Activity(Label = "CoverDetailViewActivity", Theme = "@style/Base.Theme.Transparent")]
public sealed partial class CoverDetailViewActivity : TransparentMauiContainerActivity<PopupPage>
{
    public const string IntentKeyCover = "intent_key_cover";
    /// <summary>
    /// Optional extra: when it is absent, the view receives a null authorization.
    /// </summary>
    public const string IntentKeyAuthorization = "intent_key_authorization";

    public CoverDetailViewActivity()
    { }
    public CoverDetailViewActivity(IntPtr handle, JniHandleOwnership ownership) : base(handle, ownership)
    { }

    protected override PopupPage GetContentPage(Action closeAction)
    {
        // The cover extra is required; its JSON is parsed with FromJson and the result is forced
        // non-null.
        var cover = Shared.Models.Covers.Cover.FromJson(Intent!.GetStringExtra(IntentKeyCover)!);
        var authorizationJson = Intent.GetStringExtra(IntentKeyAuthorization);
        // Parsing runs only when the extra exists, so a missing extra never reaches FromJson.
        var authorization = authorizationJson == null ? null : Shared.Models.Editions.EditionAuthorizeResponse.FromJson(authorizationJson);
        return new PopupPage(new PopupPageConfig(new CoverDetailView(cover!, authorization), closeAction));
    }
}
