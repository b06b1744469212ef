/*
 * Holds a push notification's body, title and string data map, falling back to the data entries
 * when body or title was not given directly.
 */
using System.Collections.Generic;
using System.Linq;

namespace Plugin.Firebase.Abstractions.CloudMessaging
{
    public sealed class FCMNotification
    {
        #region Private fields

        private readonly string _body;
        private readonly string _title;

        #endregion

        /// <summary>
        /// Returns a fresh instance with null body, title and data, so Body and Title both read as
        /// an empty string.
        /// </summary>
        public static FCMNotification Empty()
        {
            return new FCMNotification();
        }

        public FCMNotification(string body = null, string title = null, IDictionary<string, string> data = null)
        {
            _body = body;
            _title = title;
            Data = data;
        }

        public override string ToString()
        {
            // Prints Data as key:value pairs joined by commas, or as nothing when Data is null.
            return $"[FCMNotification: Body={Body}, Title={Title}, Data={(Data == null ? "" : string.Join(", ", Data.Select(kvp => kvp.Key + ":" + kvp.Value)))}]";
        }

        /// <summary>
        /// An explicit body wins, even an empty one; only null falls through to Data["body"], and a
        /// missing map or key yields "". Example: body null with Data {body:Hi} gives Hi.
        /// </summary>
        public string Body => _body ?? (Data == null || !Data.ContainsKey("body") ? "" : Data["body"]);
        public string Title => _title ?? (Data == null || !Data.ContainsKey("title") ? "" : Data["title"]);
        public IDictionary<string, string> Data { get; }
    }
}
