/*
 * Shows a transparent screen hosting a MAUI page that lists selection actions passed in an int
 * array extra. When the user picks one, the page calls back with its number, which becomes the
 * activity result code, and the activity finishes. Zero-length transitions on start and pause make
 * the screen appear and leave without animation.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using AndroidX.AppCompat.App;
using Microsoft.Maui.Controls.Compatibility.Platform.Android;
using DorleVan.Shared.Models;
using DorleVan.Shared.Views;
using DorleVan.UI.Android.ViewUtils;
using DorleVan.UI.Resources;
using System.Linq;

namespace DorleVan.UI.Android
{
    [Activity(Label = "SelectionModeChooseActionActivity", Theme = "@style/Base.Theme.Transparent")]
    public sealed class SelectionModeChooseActionActivity : AppCompatActivity
    {
        public const string IntentKeySelectionActions = "intent_key_selection_actions";
        
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            UiUtils.SetStatusAndNavigationBarColor(this, ColorsDictionary.StatusBar);
            SetContentView(Resource.Layout.layout_maui_fragment);
            AddMauiView();
        }

        private void AddMauiView()
        {   
            // The actions extra must be present; each int is cast to SelectionMode in order.
            var page = new SelectionModeChooseActionPage(
                Intent.GetIntArrayExtra(IntentKeySelectionActions)!.Select(x => (SelectionMode)x),
                FinishWithSelectedAction
            );
            
            FindViewById<FrameLayout>(Resource.Id.layoutMaui)?
                .AddView(page.ToPlatform(this));
        }

        private void FinishWithSelectedAction(int selectedAction)
        {
            // The selected action's number is reused as the result code, so the caller reads it
            // back from resultCode in its activity-result handler.
            SetResult((Result)selectedAction);
            Finish();
        }

        protected override void OnStart()
        {
            base.OnStart();
            // Passing 0 for both animations turns the transition off.
            OverridePendingTransition(0, 0);
        }

        protected override void OnPause()
        {
            base.OnPause();
            OverridePendingTransition(0, 0);
        }
    }
}
