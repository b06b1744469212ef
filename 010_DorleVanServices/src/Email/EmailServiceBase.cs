using DorleVan.Localization;
using DorleVan.Models.UserInteraction;
using DorleVan.Contracts.Services.Email;
using DorleVan.Contracts.Services.Scheduler;
using DorleVan.Contracts.Services.UserInteraction;
using Splat;
using System;
using System.Reactive.Concurrency;

namespace DorleVan.Services.Email
{
    /// <summary>
    /// Base class for the email services on the different Plattforms.
    /// </summary>
    public abstract class EmailServiceBase : IEmailService, IDisposable
    {
        /// <summary>
        /// The user interaction service.
        /// </summary>
        private readonly IUserInteractionService _userInteractionService;

        /// <summary>
        /// The scheduler for the main thread.
        /// </summary>
        private readonly IScheduler _mainScheduler;

        /// <summary>
        /// Initializes a new instance of the <see cref="EmailServiceBase"/> class.
        /// </summary>
        /// <param name="userInteractionService">The user interaction service.</param>
        /// <param name="mainScheduler">The main scheduler</param>
        public EmailServiceBase(IUserInteractionService userInteractionService = null, IScheduler mainScheduler = null)
        {
            // A null argument falls back to the service registered with Splat's Locator, so
            // callers may pass their own instances instead.
            this._userInteractionService = userInteractionService ?? Locator.Current.GetService<IUserInteractionService>();
            // A passed scheduler takes precedence; otherwise the registered ISchedulerService
            // supplies its MainScheduler.
            this._mainScheduler = mainScheduler ?? Locator.Current.GetService<ISchedulerService>().MainScheduler;
        }

        /// <summary>
        /// Checks if mail client installed.
        /// </summary>
        /// <returns><c>true</c>, if mail client is installed, <c>false</c> otherwise.</returns>
        protected abstract bool IsMailClientInstalled();

        /// <summary>
        /// Launches the email application on the specific platform.
        /// </summary>
        /// <param name="body">Body.</param>
        /// <param name="subject">Subject.</param>
        /// <param name="toMail">Receiver.</param>
        /// <param name="isHtml">Determines if the body is a HTML string.</param>
        protected abstract void LaunchEmailAppOnPlatform(string body = "", string subject = "", string toMail = null, bool isHtml = false);

        /// <summary>
        /// Launches the email app.
        /// </summary>
        /// <param name="body">Body.</param>
        /// <param name="subject">Subject.</param>
        /// <param name="toMail">Receiver.</param>
        /// <param name="isHtml">Determines if the body is a HTML string.</param>
        public void LaunchEmailApp(string body = "", string subject = "", string toMail = null, bool isHtml = false)
        {
            // The check and the launch both run later on the main scheduler, so this method
            // returns before the mail app opens or the notice shows, and both abstract hooks are
            // always invoked on that scheduler.
            _mainScheduler.Schedule(() =>
            {
                // Without a mail client the platform launch is never called; the reader only sees
                // the localized notice.
                if (!IsMailClientInstalled())
                {
                    ShowNoEmailClientErrorDialogAsync();
                    return;
                }
                // Arguments pass through unchanged, including the empty body and subject and the
                // null recipient defaults.
                LaunchEmailAppOnPlatform(body, subject, toMail, isHtml);
            });
        }

        /// <summary>
        /// Shows the no email client error dialog.
        /// </summary>
        private void ShowNoEmailClientErrorDialogAsync()
        {
            // Message and button text come from the localized string resources.
            var noEmailClientErrorMessage = new UserInfoBuilder()
                .WithMessage(Strings.toast_no_mail_configured)
                .WithDefaultButton(Strings.ok)
                .Build();
            _userInteractionService.ShowAsDialogAsync(noEmailClientErrorMessage);
        }

        /// <summary>
        /// Indicator whether the EmailService is disposed already
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Releases all resource used by the <see cref="DorleVan.Services.Email.EmailServiceBase"/> object.
        /// </summary>
        /// <remarks>Call <see cref="Dispose()"/> when you are finished using the
        /// <see cref="DorleVan.Services.Email.EmailServiceBase"/>. The
        /// <see cref="Dispose()"/> method leaves the <see cref="DorleVan.Services.Email.EmailServiceBase"/>
        /// in an unusable state. After calling <see cref="Dispose()"/>, you must
        /// release all references to the <see cref="DorleVan.Services.Email.EmailServiceBase"/>
        /// so the garbage collector can reclaim the memory that the
        /// <see cref="DorleVan.Services.Email.EmailServiceBase"/> was occupying.</remarks>
        public void Dispose()
        {
            Dispose(true);
            // Follows the standard dispose pattern by skipping finalization for this instance.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
            }
            // Set on every call, so calling Dispose more than once is harmless.
            _disposed = true;
        }
    }
}
