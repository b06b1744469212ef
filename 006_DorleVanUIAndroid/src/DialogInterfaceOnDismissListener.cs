using Android.Content;
using Java.Lang;
using System;

namespace DorleVan.UI.Android
{
    /// <summary>
    /// Implementation to deal with Dismiss event from interface (<see cref="IDialogInterfaceOnDismissListener"/>).
    /// See: http://stackoverflow.com/questions/9273971/xamarin-android-what-is-equivalent-to-dialoginterface-click-delegate-when-imp
    ///
    /// Usage:
    /// alertDialog.SetOnDismissListener(
    ///    new DialogInterfaceOnDismissListener(
    ///        (dialog) =>
    ///        {
    ///            // your code
    ///        }));
    /// </summary>
    public sealed class DialogInterfaceOnDismissListener : Java.Lang.Object, IDialogInterfaceOnDismissListener
	{
        /// <summary>
        /// Wraps a delegate so a managed lambda can be passed where Android expects a Java dismiss
        /// listener; deriving from Java.Lang.Object supplies the JNI peer.
        /// </summary>
        private readonly Action<IDialogInterface> _action;

        public DialogInterfaceOnDismissListener(Action<IDialogInterface> action)
        {
            _action = action;
        }

        /// <summary>
        /// Invokes the delegate with the dismissed dialog; a null action passed to the constructor
        /// throws here.
        /// </summary>
        public void OnDismiss(IDialogInterface dialog)
        {
            _action(dialog);
        }
    }
}
