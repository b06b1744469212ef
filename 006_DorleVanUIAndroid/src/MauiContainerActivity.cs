using System;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using Android.OS;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using Genesis.Logging;
using DorleVan.Shared.Views.Base;
using DorleVan.UI.Android.ViewUtils;
using DorleVan.UI.Resources;
using ReactiveUI;

namespace DorleVan.UI.Android
{
	/// <summary>
	/// Is to be used when you want to have a regular xml based native layout with MAUI views inside.
	/// This is a simpler implementation than using a MAUI-acitivity running inside an Android Activity <see cref="MauiAppCompatActivity"/>,
	/// which still tend to control what layout params are being used etc.
	/// </summary>
	public abstract class MauiContainerActivity<TViewModel> : AppCompatActivity, IClosableView where TViewModel : class, IDisposable, IReactiveObject, IActivatableViewModel
	{
		#region Fields

		/// <summary>
		/// Set in OnCreate. It stays null if CreateMauiView throws, and CloseViewAsync and the back
		/// button depend on it.
		/// </summary>
		private ContentViewBase<TViewModel> _mauiView;

		#endregion

		#region Constructors

		protected MauiContainerActivity()
		{
		}

		protected MauiContainerActivity(IntPtr handle, global::Android.Runtime.JniHandleOwnership ownership) : base(handle, ownership)
		{
		}

		protected abstract ContentViewBase<TViewModel> CreateMauiView();

		protected override void OnCreate(Bundle savedInstanceState)
		{
			// This runs before base.OnCreate and before any content is set.
			this.OptOutOfEdgeToEdgeEnforcement();

			base.OnCreate(savedInstanceState);

			InitIntentExtras();

			SetStatusAndNavigationBarColor();

			SetContentView(Resource.Layout.maui_container_fragment);

			TryAddMauiView();
		}

		private void InitIntentExtras()
		{
			if (Intent?.Extras != null)
			{
				// Defaults to false when the intent has no extras or lacks the key.
				AnimatesFlip = Intent.GetBooleanExtra("intent_key_animates_flip", false);
			}
		}

		protected virtual void SetStatusAndNavigationBarColor()
		{
			this.SetStatusAndNavigationBarColor(ColorsDictionary.StatusBar);
		}

		private void TryAddMauiView()
		{
			try
			{
				AddMauiView();
			}
			catch (Exception ex)
			{
				// A failure here is only logged. The activity then shows the empty container
				// layout.
				LoggerService.Current.GetLogger("MauiContainerActivity").Warn(ex, "Exception caught when replacing fragment: ");
			}
		}

		private void AddMauiView()
		{
			_mauiView = CreateMauiView();

			// If the layout has no such frame, the view is created but never shown.
			FindViewById<FrameLayout>(Resource.Id.maui_container_frame)?.AddView(_mauiView.ToPlatform(this));
		}

		#endregion

		#region Public API

		protected bool AnimatesFlip { get; private set; }

		protected void FinishAnimated(bool isAnimated)
		{
			if (!isAnimated)
			{
				// Passing zero for both animations turns off the transition for this finish.
				OverridePendingTransition(0,0);
			}
			
			Finish();
		}

		public Task CloseViewAsync(bool isAnimated = true)
		{
			return _mauiView.CloseViewAsync(isAnimated);
		}

		public override void OnBackPressed()
		{
			// Back closes through the view, as its close button does, so that the view can clean up
			// (e.g. a text carousel forgets its page, and the next one opens at its own item).
			CloseViewAsync().Ignore();
		}

		#endregion
	}
}
