/*
 * Base reactive page that resolves its view model from Splat's locator and releases it when the
 * page loses its parent. ClosePageAsync clears Parent, which makes OnParentSet deactivate and
 * dispose the view model. It then runs the close callback supplied by the constructor. The back
 * button and close handler both start this close without awaiting it.
 */
using System;
using System.Threading.Tasks;
using DorleVan.UI.Views.Utils;
using ReactiveUI;
using ReactiveUI.XamForms;
using Splat;
using Xamarin.Forms;

namespace DorleVan.UI.Views.Base
{
    public class ContentPageBase<TViewModel> : ReactiveContentPage<TViewModel>, IClosablePage where TViewModel : class, IReactiveObject, IDisposable, IActivatableViewModel
    {
        private readonly Action<bool> _closeAction;

        protected ContentPageBase(Action<bool> closeAction = null)
        {
            _closeAction = closeAction;
        }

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
                // Deactivation runs before Dispose so that activation cleanups still see a live
                // view model.
                ViewModel?.Activator.Deactivate(false);
                ViewModel?.Dispose();
            }
        }

        protected override bool OnBackButtonPressed()
        {
            ClosePageAsync().Ignore();
            // The close is only started here, and the base result decides whether the back press
            // is handled.
            return base.OnBackButtonPressed();
        }

        protected void OnCloseClicked(object sender, EventArgs e)
        {
            ClosePageAsync().Ignore();
        }

        public virtual Task ClosePageAsync(bool isAnimated = true)
        {
            // Setting Parent before running the close callback ensures the view model is torn down
            // first.
            Parent = null;
            _closeAction(isAnimated);

            if (!isAnimated)
            {
                return Task.CompletedTask;
            }

            // When animated, the returned task completes after 150 ms, giving callers a point to
            // wait for the transition.
            return Task.Delay(150);
        }
    }
}
