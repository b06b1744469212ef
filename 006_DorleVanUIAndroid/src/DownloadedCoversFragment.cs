/*
 * Lists downloaded covers, reusing CoversFragment's layout, grid, paging and bindings. It uses a
 * DownloadedCoversViewModel with no category id and its own empty-state text, and the
 * pull-to-refresh gesture is turned off.
 */
using System;
using System.Reactive.Disposables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Genesis.Logging;
using DorleVan.Shared.ViewModels;
using Java.Lang;
using Context = Android.Content.Context;

namespace DorleVan.UI.Android
{

    public class DownloadedCoversFragment : CoversFragment
	{

		/// <summary>
		/// Hides the base factory. It builds this subclass by name through the protected overload,
		/// so the arguments bundle stays empty and no category id is set.
		/// </summary>
		new public static DownloadedCoversFragment InstantiateDefault(Context context)
		{

			return (DownloadedCoversFragment) InstantiateDefault(context, Class.FromType(typeof(DownloadedCoversFragment)).Name);
		}

		public DownloadedCoversFragment()
		{
		}
	
		public DownloadedCoversFragment(IntPtr handle, JniHandleOwnership ownership) : base(handle, ownership)
		{
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{

			View view = base.OnCreateView(inflater, container, savedInstanceState);

			// Replaces the default empty-state text. Disabling the layout stops the swipe gesture,
			// which is the trigger for the base class's FetchTORDENIADataCommand binding.
			NoCoversAvailableLabel.Text    = DorleVan.Shared.Translations.no_downloaded_covers_available;
			RefreshLayout.Enabled          = false;

			return view;
		}

		protected override ICoversViewModel CreateViewModel()
		{

			using (LoggerService.Current.GetLogger(GetType()).Perf($"Create {typeof(DownloadedCoversViewModel).FullName}")) {
				
				return new DownloadedCoversViewModel();
			}
		}
	}
}
