/*
 * Shows a text summary in a transparent popup activity: GetContentPage reads the summary string
 * from the launching intent and wraps it in a ContentSummaryView inside a PopupPage that is closed
 * through the given action.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using DorleVan.Shared.Views;
using DorleVan.Shared.Views.Base;
using DorleVan.UI.Android.ViewUtils;

namespace DorleVan.UI.Android;

[Activity(Label = "ContentSummaryViewActivity", Theme = "@style/Base.Theme.Transparent")]
public sealed partial class ContentSummaryViewActivity : TransparentMauiContainerActivity<PopupPage>
{
    /// <summary>
    /// Extra key the launching intent must fill, because GetContentPage reads it with
    /// null-forgiving operators.
    /// </summary>
    public const string IntentKeySummary = "intent_key_summary";

    public ContentSummaryViewActivity()
    { }
    public ContentSummaryViewActivity(IntPtr handle, JniHandleOwnership ownership) : base(handle, ownership)
    { }

    protected override PopupPage GetContentPage(Action closeAction)
        => new PopupPage(new PopupPageConfig(new ContentSummaryView(Intent!.GetStringExtra(IntentKeySummary)!), closeAction));

    protected override void OnCreate(Bundle? savedInstanceState)
    {
        base.OnCreate(savedInstanceState);

        // Runs after base.OnCreate, so it comes after the base class has set the status and
        // navigation bar colour.
        UiUtils.SetStatusBarTransparent(this);
    }
}
