using AndroidX.Fragment.App;
using System.Reactive.Disposables;
using Android.OS;
using Android.Views;
using Android.Widget;
using DorleVan.Shared.Views.Base;

namespace DorleVan.UI.Android
{
	/// <summary>
	/// Is to be used when you want to have a regular xml based native layout with MAUI views inside.
	/// This is a simpler implementation than using a MAUI-acitivity running inside an Android Activity <see cref="MauiAppCompatActivity"/>,
	/// which still tend to control what layout params are being used etc.
	/// </summary>
	public class MauiContainerFragment : Fragment
	{
		#region Fields

		/// <summary>
		/// Not saved in the fragment state. A fragment recreated by the system has no view and
		/// shows an empty frame.
		/// </summary>
		private View _mauiView;

		#endregion

		#region Constructors

		public MauiContainerFragment() 
		{
		}

		public MauiContainerFragment(System.IntPtr handle, global::Android.Runtime.JniHandleOwnership ownership) : base(handle, ownership)
		{
		}

		#endregion

		#region Public API

		public static MauiContainerFragment InstantiateDefault(global::Android.Content.Context context, View mauiView)
		{
			// Instantiate goes through the no-argument constructor, so the view is assigned
			// afterwards.
			var fragment = (MauiContainerFragment)Instantiate(context, Java.Lang.Class.FromType(typeof(MauiContainerFragment)).Name);
			fragment._mauiView = mauiView;
			return fragment;
		}

		#endregion

		#region Override Methods

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var root = new FrameLayout(container.Context);

			if (_mauiView != null)
			{
				(_mauiView.Parent as ViewGroup)?.RemoveView(_mauiView);
				root.AddView(_mauiView);
			}

			return root;
		}

		protected override void Dispose (bool disposing)
		{
			base.Dispose (disposing);

			// The fragment disposes the view it was given.
			_mauiView?.Dispose();
		}

		#endregion
	}
}
