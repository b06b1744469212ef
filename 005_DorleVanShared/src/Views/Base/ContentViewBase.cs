/*
 * Base for reactive content views that close themselves in place. Its view model is resolved
 * through CreateViewModel, which uses Splat unless overridden. Closing runs the optional callback,
 * waits out an animation delay, hides the view and then cleans it up. Cleanup detaches the view
 * and disposes its view model, and an unload event triggers it only when the view is judged really
 * gone.
 */
using Splat;
using System;
using System.Linq;
using System.Threading.Tasks;
using DevExpress.Maui.Core.Internal;
using Genesis.Logging;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using DorleVan.Shared.ViewModels;
using ReactiveUI;
using ReactiveUI.Maui;

namespace DorleVan.Shared.Views.Base
{
    public class ContentViewBase<TViewModel> : ReactiveContentView<TViewModel>, IClosableView
        where TViewModel : class, IReactiveObject, IDisposable, IActivatableViewModel
    {
        private readonly Action<bool> _closeAction;

        protected ContentViewBase(Action<bool> closeAction = default)
        {
            _closeAction = closeAction;
        }

        /// <summary>
        /// Subclasses must call this, otherwise ViewModel stays unset.
        /// </summary>
        protected void InitializeViewModel()
        {
            ViewModel = CreateViewModel();
        }

        protected virtual TViewModel CreateViewModel()
        {
            return Splat.Locator.Current.GetService<TViewModel>();
        }
        
        protected void OnCloseClicked(object sender, EventArgs e)
        {
            // The returned task is passed to Ignore rather than awaited, so the click handler
            // returns at once.
            CloseViewAsync(true).Ignore();
        }
        
        public virtual async Task CloseViewAsync(bool isAnimated = true)
        {
            // The close action is optional, because the constructor's default is
            // null.
            _closeAction?.Invoke(isAnimated);
            if (isAnimated)
            {
                // Waits 500 ms on iOS and 200 ms elsewhere before hiding.
                var delayInMilliSeconds = DeviceInfo.Platform == DevicePlatform.iOS ? 500 : 200;
                await Task.Delay(delayInMilliSeconds);
            }
            IsVisible = false;
            TryCleanupView();
        }

        /// <summary>
        /// Exceptions are logged as warnings and not rethrown, so closing or unloading still
        /// finishes.
        /// </summary>
        private void TryCleanupView()
        {
            try
            {
                CleanupView();
            }
            catch (Exception e)
            {
                LoggerService.Current.GetLogger(GetType().Name).Warn(e, "Exception caught in CleanupView: ");
            }
        }
        
        protected virtual void CleanupView()
        {
            Parent = default;
            ViewModel?.Dispose();
        }

        protected void OnUnloaded(object sender, EventArgs e)
        {
            if (IsViewActuallyUnloaded())
            {
                TryCleanupView();
            }
        }

        private bool IsViewActuallyUnloaded()
        {
            var firstContentViewParent = this
                .GetParents()
                .LastOrDefault();
            // A null or Window parent counts as unloaded. Any other parent counts only if the last
            // element from GetParents is a hidden ContentView.
            if (Parent is not (null or Microsoft.Maui.Controls.Window))
            {
                return firstContentViewParent is ContentView { IsVisible: false };
            }
            return true;
        }
    }
}
