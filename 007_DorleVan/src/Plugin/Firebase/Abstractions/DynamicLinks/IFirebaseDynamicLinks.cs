using System;
using Plugin.Firebase.Abstractions.DynamicLinks.EventArgs;

namespace Plugin.Firebase.Abstractions.DynamicLinks
{
    public interface IFirebaseDynamicLinks : IDisposable
    {
        /// <summary>
        /// Get the current dynamic link
        /// </summary>
        /// <returns>The current dynamic link</returns>
        string GetDynamicLink();

        /// <summary>
        /// Starts a new link through a builder. GetDynamicLink only reads the current one.
        /// </summary>
        IDynamicLinkBuilder CreateDynamicLink();

        /// <summary>
        /// Received carries the link string. Failed carries only a message.
        /// </summary>
        event EventHandler<DynamicLinkReceivedEventArgs> DynamicLinkReceived;
        event EventHandler<DynamicLinkFailedEventArgs> DynamicLinkFailed;
    }
}
