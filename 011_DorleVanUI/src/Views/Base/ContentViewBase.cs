/*
 * Base reactive content view that resolves its view model from Splat's locator when
 * InitializeViewModel runs. When the view is detached (its Parent becomes null), it deactivates
 * and then disposes that view model. Subclasses can override CreateViewModel.
 */
using System;
using ReactiveUI;
using ReactiveUI.XamForms;
using Splat;
using Xamarin.Forms;

namespace DorleVan.UI.Views.Base
{
    public class ContentViewBase<TViewModel> : ReactiveContentView<TViewModel> where TViewModel : class, IReactiveObject, IDisposable, IActivatableViewModel
    {
        protected void InitializeViewModel()
        {
            ViewModel = CreateViewModel();
        }

        protected virtual TViewModel CreateViewModel()
        {
            return Locator.Current.GetService<TViewModel>();
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();

            if (Parent == null)
            {
                ViewModel?.Activator.Deactivate(false);
                ViewModel?.Dispose();
            }
        }
    }
}
