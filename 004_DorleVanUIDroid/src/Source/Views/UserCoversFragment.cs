/*
 * Variant of CoversFragment for the user's own covers: it resolves its view model from the Splat
 * locator instead of constructing one, shows its own empty-state text and turns off
 * pull-to-refresh.
 */
using System;
using Android.OS;
using Android.Views;
using DorleVan.Contracts.ViewModels;
using DorleVan.Localization;
using Splat;

namespace DorleVan.UI.Droid.Source.Views
{
	public sealed class UserCoversFragment : CoversFragment
	{

		public static UserCoversFragment InstantiateDefault(Android.Content.Context context)
		{
			return CoversFragment.InstantiateDefault(context, Java.Lang.Class.FromType(typeof(UserCoversFragment)).Name) as UserCoversFragment;
		}

		public UserCoversFragment()
		{
		}

		public UserCoversFragment(IntPtr handle, Android.Runtime.JniHandleOwnership ownership) : base(handle, ownership)
		{
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var result = base.OnCreateView(inflater, container, savedInstanceState);

			NoCoversAvailableLabel.Text = Translations.no_user_covers_available;
			// Disabling the refresh layout removes the swipe-to-refresh gesture for this list.
			RefreshLayout.Enabled = false;

			return result;
		}

		protected override ICoversViewModel CreateViewModel()
		{
			using (Genesis.Logging.LoggerExtensions.Perf(Genesis.Logging.LoggerService.Current.GetLogger(GetType()), "Create " + typeof(UserCoversFragment).FullName))
			{
				// Splat's GetService returns null when no IUserCoversViewModel is registered.
				return Locator.Current.GetService<IUserCoversViewModel>();
			}
		}
	}
}
