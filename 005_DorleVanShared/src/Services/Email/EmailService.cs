/*
 * Opens the platform email composer through MAUI's Email API and shows a default error dialog when
 * composing fails. Plain and HTML variants build an EmailMessage, and each accepts recipients
 * either as one comma-separated string or as an array. The string form is split into the array
 * form, which ends in the shared ComposeAsync. Mailto URLs are parsed into a message and take the
 * same path.
 */
using Microsoft.Maui.ApplicationModel.Communication;
using DorleVan.Shared.Services.UserInteraction;
using DorleVan.Utility;

namespace DorleVan.Shared.Services.Email;

public sealed class EmailService : IEmailService {
  private readonly IUserInteractionService _userInteractionService;

  public EmailService(IUserInteractionService userInteractionService) {
    _userInteractionService = userInteractionService;
  }

  public Task ComposeAsync(EmailMessage message) {
    // The task is returned rather than awaited. The catch therefore handles exceptions raised
    // while starting the compose call, and the caller awaits the returned task.
    try {
      return Microsoft.Maui.ApplicationModel.Communication.Email.ComposeAsync(message);
    }
    catch (Exception ex) {
      return _userInteractionService.ShowErrorDialogAsync(Translations.error_default, ex);
    }
  }

  public Task ComposePlainAsync(string? subject = null, string? body = null, string? to = null)
    => ComposePlainAsync(subject, body, ExtractTos(to));

  /// <summary>
  /// Removes every space and then splits on commas, so "x, y" becomes ["x","y"]. A null input stays
  /// null, which leaves To unset.
  /// </summary>
  private static string[]? ExtractTos(string? to)
    => to?.Replace(" ", "").Split(',');

  public Task ComposePlainAsync(string? subject = null, string? body = null, params string[]? to) 
    => ComposeAsync(new EmailMessage {
      Subject = subject,
      Body = body,
      BodyFormat = EmailBodyFormat.PlainText,
      To = to?.ToList()
    });
  
  public Task ComposeHtmlAsync(string? subject = null, string? body = null, string? to = null)
    => ComposeHtmlAsync(subject, body, ExtractTos(to));

  public Task ComposeHtmlAsync(string? subject = null, string? body = null, params string[]? to) 
    => ComposeAsync(new EmailMessage {
      Subject = subject,
      Body = body,
      BodyFormat = EmailBodyFormat.Html,
      To = to?.ToList()
    });

  public Task ComposeViaMailtoUrlAsync(string mailtoUrl) {
    try {
      // Exceptions from MailtoParser.Parse are caught here as well and shown as the same default
      // error.
      return ComposeAsync(MailtoParser.Parse(mailtoUrl));
    }
    catch (Exception ex) {
      return _userInteractionService.ShowErrorDialogAsync(Translations.error_default, ex);
    }
  }
}
