/*
 * Declares a disposable settings contract exposing build, branding, profile and topic settings as
 * read-only properties, plus two analytics flags.
 */
using System;
using System.Reactive;
using DorleVan.Models.Categories.Topics;
using DorleVan.Models.Settings;

namespace DorleVan.Contracts.Repositories
{
    public interface IAppSettingsRepository : IDisposable
    {
        /// <summary>
        /// Emits Unit, so callers learn only completion or failure of the profile update, not the
        /// new settings.
        /// </summary>
        IObservable<Unit> UpdateProfileSettings();

        BuildSettings BuildSettings { get; }

        BrandingSettings BrandingSettings { get; }

        ProfileSettings ProfileSettings { get; }

        TopicSettings TopicSettings { get; }

        bool IsAnalyticsEnabled { get; }

        bool ShowsAnalyticsSwitch { get; }
    }
}
