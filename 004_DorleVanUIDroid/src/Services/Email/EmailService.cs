/*
 * Provides the Android side of the email service. It checks whether any installed app can handle a
 * send intent for HTML content, and opens a chooser with a mailto intent prefilled with recipient,
 * subject and body. A static helper starts a mailto intent directly from any context and also
 * passes CC addresses.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Plugin.CurrentActivity;
using DorleVan.Contracts.Services.UserInteraction;
using DorleVan.Services.Email;

namespace DorleVan.UI.Droid.Services.Email
{
    public class EmailService : EmailServiceBase
    {
        readonly ICurrentActivity _current;

        public EmailService(ICurrentActivity current, IUserInteractionService userInteractionService = null, IScheduler mainScheduler = null)
            : base(userInteractionService, mainScheduler)
        {
            _current = current;
        }

        protected override bool IsMailClientInstalled()
        {
            var intent = new Intent(Intent.ActionSend);
            intent.SetType("text/html");
            var pm = _current.Activity.PackageManager;
            // Flag 0 lists every activity matching the send action with text/html, so the result
            // is true when at least one app matches.
            var mailApps = pm.QueryIntentActivities(intent, 0);
            return mailApps.Count > 0;
        }

        protected override void LaunchEmailAppOnPlatform(string body = "", string subject = "", string toMail = null, bool isHtml = false)
        {
            // A null recipient becomes empty, so the mailto URI is still built and the recipient
            // field starts blank.
            var intent = new Intent(Intent.ActionSendto, Android.Net.Uri.FromParts("mailto", toMail ?? "", null));

            intent.PutExtra(Intent.ExtraSubject, subject);
            if (isHtml)
            {
                intent.PutExtra(Intent.ExtraText, body.ToHtmlFormattedText());
            }
            else
            {
                intent.PutExtra(Intent.ExtraText, body);
            }

            // NoHistory drops the launched activity once the user leaves it, and NewDocument opens
            // it as a separate task.
            intent.AddFlags(ActivityFlags.NoHistory | ActivityFlags.NewDocument);
            _current.Activity.StartActivity(Intent.CreateChooser(intent, "Share via"));
        }

        public static void SendMailToIntent(Context context, MailTo mailTo)
        {
            var intent = new Intent(Intent.ActionSendto, Android.Net.Uri.FromParts("mailto", mailTo.To ?? "", null));
            intent.PutExtra(Intent.ExtraEmail, new[] { mailTo.To });
            intent.PutExtra(Intent.ExtraSubject, mailTo.Subject);
            // Commas split without trimming, so "a@x, b@y" keeps the leading space on "b@y".
            intent.PutExtra(Intent.ExtraCc, mailTo.Cc?.Split(','));
            intent.PutExtra(Intent.ExtraText, mailTo.Body);
            // Unlike the instance method, no chooser is shown here.
            context.StartActivity(intent);
        }
    }
}
