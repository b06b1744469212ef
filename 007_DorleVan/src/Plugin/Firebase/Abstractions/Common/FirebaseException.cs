/*
 * Defines a base exception for Firebase errors that carries only a message.
 */
using System;

namespace Plugin.Firebase.Abstractions.Common
{
    public class FirebaseException : Exception
    {
        public FirebaseException(string message) : base(message)
        {
        }
    }
}
