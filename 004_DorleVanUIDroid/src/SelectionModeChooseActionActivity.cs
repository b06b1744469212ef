/*
 * Presents a transparent chooser of selection actions. The launching intent supplies the allowed
 * SelectionMode values as ints, and the page calls back with the chosen value. That value becomes
 * the activity result before the activity finishes, and transition animations are turned off on
 * start and pause.
 */
using Android.App;
using Android.OS;
using AndroidX.AppCompat.App;
using DorleVan.Models;
using DorleVan.UI.Droid.ViewUtils;
using DorleVan.UI.Resources;
using DorleVan.UI.Views;
using System.Linq;
using Xamarin.Forms.Platform.Android;
using static Android.Resource;

namespace DorleVan.UI.Droid
{
    [Activity(Label = "SelectionModeChooseActionActivity", Theme = "@style/Base.Theme.Transparent")]
    public sealed class SelectionModeChooseActionActivity : AppCompatActivity
    {
        #region Properties

        public const string IntentKeySelectionActions = "intent_key_selection_actions";
        #endregion

        #region Lifecycle

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            UiUtils.SetStatusAndNavigationBarColor(this, ColorsDictionary.StatusBar);
            SetContentView(Resource.Layout.blank_layout);

            ReplaceFragment();
        }

        private void ReplaceFragment()
        {
            // The int array extra must be present, because a null array makes Select throw; each
            // int is cast to SelectionMode lazily, only when the page enumerates the sequence.
            var view = new SelectionModeChooseActionPage(Intent.GetIntArrayExtra(IntentKeySelectionActions).Select(x => (SelectionMode)x), FinishWithSelectedAction)
                .CreateSupportFragment(this);
            var transaction = SupportFragmentManager.BeginTransaction();

            transaction.Replace(Resource.Id.overlay_frag, view, nameof(HelpOverlayCarouselPage));
            transaction.CommitAllowingStateLoss();
        }

        private void FinishWithSelectedAction(int selectedAction)
        {
            // The chosen int is returned as the result code, so a value of 2 reaches the caller's
            // OnActivityResult as code 2, while a value of 0 reads as Result.Canceled.
            SetResult((Result)selectedAction);
            Finish();
        }

        protected override void OnStart()
        {
            base.OnStart();
            OverridePendingTransition(0, 0);
        }

        protected override void OnPause()
        {
            base.OnPause();
            OverridePendingTransition(0, 0);
        }
        #endregion
    }
}
