/*
 * Turns text-to-speech utterance callbacks into plain .NET events. The utterance id is dropped, so
 * subscribers cannot tell which utterance finished, failed or started.
 */
using System;
using Android.Speech.Tts;

namespace DorleVan.UI.Droid.ViewUtils
{
    public class EventUtteranceProgressListener : UtteranceProgressListener
    {
        public EventUtteranceProgressListener()
        {
        }

        public event EventHandler Done;
        public event EventHandler Error;
        public event EventHandler Start;

        public override void OnDone(string utteranceId)
        {
            // Handlers run on whatever thread the speech engine calls back on.
            Done?.Invoke(this, EventArgs.Empty);
        }

        public override void OnError(string utteranceId)
        {
            Error?.Invoke(this, EventArgs.Empty);
        }

        public override void OnStart(string utteranceId)
        {
            Start?.Invoke(this, EventArgs.Empty);
        }
    }
}
