/*
 * Shows downloaded covers by reusing the covers fragment with different text, no refresh, and a
 * view model resolved from the service locator. The base builds the view, and this class then
 * adjusts the empty-state label and the refresh control before returning it.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Views;
using Genesis.Logging;
using DorleVan.Contracts.ViewModels;
using DorleVan.Localization;
using DorleVan.ViewModels;
using Splat;

namespace DorleVan.UI.Droid
{
	public class DownloadedCoversFragment : CoversFragment
	{
		public static DownloadedCoversFragment InstantiateDefault(Context context)
		{
			// Passes this type's Java class name so the base creates this subclass; the explicit
			// cast throws if it returns something else.
			return (DownloadedCoversFragment) CoversFragment.InstantiateDefault(context, Java.Lang.Class.FromType(typeof(DownloadedCoversFragment)).Name);
		}

		public DownloadedCoversFragment()
		{
		}

		public DownloadedCoversFragment(IntPtr handle, global::Android.Runtime.JniHandleOwnership ownership)
			: base(handle, ownership)
		{
		}
		
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = base.OnCreateView(inflater, container, savedInstanceState);

			// Runs after the base has built the view, so it overrides the base's empty-state text
			// with the downloaded-covers wording.
			NoCoversAvailableLabel.Text = Translations.no_downloaded_covers_available;
			// Turns off the inherited refresh layout for this list.
			RefreshLayout.Enabled = false;
			
			return view;
		}

		protected override ICoversViewModel CreateViewModel()
		{
			// The log label names the concrete DownloadedCoversViewModel, while the instance is
			// whatever Splat's locator has registered for IDownloadedCoversViewModel.
			using (LoggerService.Current.GetLogger(GetType()).Perf("Create " + typeof(DownloadedCoversViewModel).FullName))
			{
				return Locator.Current.GetService<IDownloadedCoversViewModel>();
			}
		}
	}
}
