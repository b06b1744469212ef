/*
 * Turns raw touch calls into events: whatever tracks touches must call the public OnTouch methods,
 * and a release less than 500 ms after the press counts as a tap.
 */
using System;
using System.Windows.Input;
namespace DorleVan.Shared.Controls
{
    public class TouchObservableView : View
    {
        private long _touchStartTime;

        public event EventHandler TouchBegan;

        public event EventHandler TouchEnd;

        public event EventHandler Click;
        
        public ICommand Command { private get; set; }

        public void OnTouchBegan()
        {
            TouchBegan?.Invoke(this, System.EventArgs.Empty);
            _touchStartTime = DateTimeOffset.Now.ToUnixTimeMilliseconds();
        }

        public void OnTouchEnd()
        {
            TouchEnd?.Invoke(this, System.EventArgs.Empty);

            // For example, a press at 1000 ms and a release at 1300 ms give 300, which is under
            // 500, so Click fires and the command runs if CanExecute(null) allows it.
            if (DateTimeOffset.Now.ToUnixTimeMilliseconds() - _touchStartTime < 500)
            {
                Click?.Invoke(this, System.EventArgs.Empty);
                if (Command?.CanExecute(null) ?? false)
                {
                    Command?.Execute(null);
                }
            }
        }

        /// <summary>
        /// A cancel ends the press but never counts as a tap.
        /// </summary>
        public void OnTouchCancel()
        {
            TouchEnd?.Invoke(this, System.EventArgs.Empty);
        }
    }
}
