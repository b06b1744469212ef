/*
 * Defines a sealed FirebaseException subtype for cloud messaging errors, built from a message
 * alone.
 */
using Plugin.Firebase.Abstractions.Common;

namespace Plugin.Firebase.CloudMessaging
{
    public sealed class FCMException : FirebaseException
    {
        public FCMException(string message) : base(message)
        {
        }
    }
}
