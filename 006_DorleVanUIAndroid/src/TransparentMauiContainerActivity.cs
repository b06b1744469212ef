/*
 * Hosts a .NET MAUI ContentPage, supplied by a subclass through GetContentPage, inside an
 * AppCompat activity. OnCreate opts out of edge-to-edge before base.OnCreate, then suppresses the
 * enter animation, colours the bars, sets the content view and adds the MAUI view. The back button
 * and CloseViewAsync both defer to the page's own closing, and Finish suppresses the exit
 * animation.
 */
using System;
using System.Threading.Tasks;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Microsoft.Maui.Controls;
using AndroidX.AppCompat.App;
using DorleVan.Shared.ViewModels.Common;
using DorleVan.Shared.Views.Base;
using DorleVan.UI.Android.Views;
using DorleVan.UI.Resources;
using DorleVan.UI.Android.ViewUtils;

namespace DorleVan.UI.Android;

public abstract partial class TransparentMauiContainerActivity<TContentPage> : AppCompatActivity, IClosableView
    where TContentPage : ContentPage, IClosableView
{
    protected abstract TContentPage GetContentPage(Action closeAction);
    
    /// <summary>
    /// The page that CloseViewAsync delegates to.
    /// </summary>
    private TContentPage _page;

    protected TransparentMauiContainerActivity() { }
    protected TransparentMauiContainerActivity(IntPtr handle, JniHandleOwnership ownership) : base(handle, ownership) { }

    protected override void OnCreate(Bundle? savedInstanceState)
    {
        UiUtils.OptOutOfEdgeToEdgeEnforcement(this);
        
        base.OnCreate(savedInstanceState);

        // Passing zero for both animations shows the activity with no transition.
        this.OverridePendingTransition(0, 0);
        
        UiUtils.SetStatusAndNavigationBarColor(
            this,
            ColorsDictionary.StatusBar);
        
        this.SetContentView(2131492931);

        // Runs after SetContentView, so the content hierarchy exists when the MAUI view is added.
        this.AddMauiView();
    }

    public override void OnBackPressed()
    {
        // Base OnBackPressed is not called, so the page's close logic runs instead of default
        // finishing; the returned Task is not awaited.
        this.CloseViewAsync();
    }
    
    /// <summary>
    /// Casting to IClosableView reaches the page's interface implementation, even if it is
    /// implemented explicitly.
    /// </summary>
    public Task CloseViewAsync(bool isAnimated = true) =>
        ((IClosableView)_page).CloseViewAsync(isAnimated);

    public override void Finish()
    {
        base.Finish();

        // Called right after base.Finish so that the exit transition is suppressed as well.
        this.OverridePendingTransition(0, 0);
    }
}
