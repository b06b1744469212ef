/*
 * Holds app-wide settings as a Realm object that is also filled from JSON, with each JSON key
 * mapped onto a private setter. During parsing, the "_links" and "_embedded" objects pass through
 * setters that copy this object's Id onto them, and OnDeserialized copies it onto the embedded
 * object again once parsing has finished. CreateCopy builds a new instance through the full
 * constructor, giving it fresh topic settings and language lists, while Equals and GetHashCode
 * compare instances by value.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Newtonsoft.Json;

using DorleVan.Shared.Models.Categories.Topics;
using DorleVan.Shared.Models.Settings;

using Realms;

namespace DorleVan.Models.Settings
{
	[Preserve(AllMembers = true)]
	public sealed class AppSettings : RealmObject, ICanBeCopied<AppSettings>
	{
		/// <summary>
		/// Realm needs a public parameterless constructor to create stored objects; the public
		/// setters are private, so values arrive only through JSON, Realm or the other constructor.
		/// </summary>
		[Preserve]
		public AppSettings()
		{
		}

		/// <summary>
		/// The default coverRatio of 0.7407407 is used whenever a caller leaves that argument out.
		/// </summary>
		public AppSettings(long id = 0, string title = null, bool useCategorizedSubscriptions = false, string widgetIconShowMode = null, string cdnUrl = null, bool isOnlineSearchEnabled = false, bool isPdfEnabled = false, bool isTTSEnabled = false, bool isPdfShareViaEmailEnabled = false, DateTimeOffset earliestPublishDate = default, bool useUncutCovers = false, float coverRatio = 0.7407407f, TORDENIAEndpoints tordeniaEndpoints = null, TopicSettings topicSettings = null, IList<string> contentLanguages = null)
		{
			Id = id;
			Title = title;
			UseCategorizedSubscriptions = useCategorizedSubscriptions;
			WidgetIconShowMode = widgetIconShowMode;
			CdnUrl = cdnUrl;
			IsOnlineSearchEnabled = isOnlineSearchEnabled;
			IsPdfEnabled = isPdfEnabled;
			IsTTSEnabled = isTTSEnabled;
			IsPdfShareViaEmailEnabled = isPdfShareViaEmailEnabled;
			EarliestPublishDate = earliestPublishDate;
			UseUncutCovers = useUncutCovers;
			CoverRatio = coverRatio;
			// Id is assigned above before this line, so the setter copies the new Id, not 0, onto
			// the endpoints.
			TORDENIAEndpoints = tordeniaEndpoints;
			TopicSettings = topicSettings;
			// A null list becomes an empty list, so CreateCopy can pass ContentLanguages to the
			// List constructor, which throws on null.
			ContentLanguages = contentLanguages ?? new List<string>();
		}

		/// <summary>
		/// As the Realm primary key, Id decides which stored row this object is, and it is the
		/// value copied onto the endpoint and embedded objects.
		/// </summary>
		[PrimaryKey]
		[JsonProperty("id")]
		[Preserve]
		public long Id { get; private set; }

		[JsonProperty("title")]
		[Preserve]
		public string Title { get; private set; }

		[JsonProperty("use_category_subscriptions")]
		[Preserve]
		public bool UseCategorizedSubscriptions { get; private set; }

		[JsonProperty("hotzones_icon")]
		[Preserve]
		public string WidgetIconShowMode { get; private set; }

		[JsonProperty("cdn")]
		[Preserve]
		public string CdnUrl { get; private set; }

		[JsonProperty("online_search_enabled")]
		[Preserve]
		public bool IsOnlineSearchEnabled { get; private set; }

		[JsonProperty("pdf_enabled")]
		[Preserve]
		public bool IsPdfEnabled { get; private set; }

		/// <summary>
		/// MapTo gives the stored Realm column a different name from the property, so renaming the
		/// property does not change the schema.
		/// </summary>
		[MapTo("IsTTSTextWidgetEnabled")]
		[JsonProperty("tts_text_widget_enabled")]
		[Preserve]
		public bool IsTTSEnabled { get; private set; }

		[JsonProperty("pdf_share_via_email_enabled")]
		[Preserve]
		public bool IsPdfShareViaEmailEnabled { get; private set; }

		[JsonProperty("earliest_published_at")]
		[Preserve]
		public DateTimeOffset EarliestPublishDate { get; private set; }

		[JsonProperty("use_uncut_covers")]
		[Preserve]
		public bool UseUncutCovers { get; private set; }

		[JsonProperty("cover_ratio")]
		[Preserve]
		public float CoverRatio { get; private set; }

		[JsonProperty("topics_setting")]
		[Preserve]
		public TopicSettings TopicSettings { get; private set; }

		[JsonProperty("supported_article_languages")]
		[Preserve]
		public IList<string> ContentLanguages { get; }

		/// <summary>
		/// Ignored keeps this out of Realm, so it lives only on the in-memory instance.
		/// </summary>
		[Ignored, JsonProperty("_links")]
		public TORDENIAEndpoints TORDENIAEndpoints
		{
			get => _tordeniaEndpoints;
			private set
			{
				// A null value is dropped and any earlier endpoints stay; the Id copied is
				// whatever this object holds at the moment of assignment.
				if (value is TORDENIAEndpoints tordeniaEndpoints)
				{
					_tordeniaEndpoints = tordeniaEndpoints;
					_tordeniaEndpoints.Id = Id;
				}
			}
		}

		/// <summary>
		/// Private and used only by JSON parsing, this property writes into Embedded_, which is the
		/// stored backing property.
		/// </summary>
		[JsonProperty("_embedded")]
		AppSettingsEmbedded Embedded
		{
			get => Embedded_;
			set
			{
				if (value is AppSettingsEmbedded embedded)
				{
					Embedded_ = embedded;
					Embedded_.Id = Id;
				}
			}
		}

		TORDENIAEndpoints _tordeniaEndpoints;

		/// <summary>
		/// JsonIgnore stops the backing property from being written or read as a second JSON key
		/// next to "_embedded".
		/// </summary>
		[JsonIgnore, Preserve]
		AppSettingsEmbedded Embedded_ { get; set; }

		/// <summary>
		/// Newtonsoft calls this after all properties are set, so Id is final here even if
		/// "_embedded" came before "id" in the JSON.
		/// </summary>
		[OnDeserialized]
		void OnDeserialized(StreamingContext context)
		{
			if (Embedded_ != null)
				Embedded_.Id = Id;
		}

		public override string ToString() =>
			$"[AppSettings: Id={Id}, CdnUrl={CdnUrl}]";

		/// <summary>
		/// The endpoints are shared by reference, while topic settings and the language list are
		/// new objects.
		/// </summary>
		public AppSettings CreateCopy() =>
			new AppSettings(Id, Title, UseCategorizedSubscriptions, WidgetIconShowMode, CdnUrl, IsOnlineSearchEnabled, IsPdfEnabled, IsTTSEnabled, IsPdfShareViaEmailEnabled, EarliestPublishDate, UseUncutCovers, CoverRatio, TORDENIAEndpoints, TopicSettings?.CreateCopy(), new List<string>(ContentLanguages));

		#region Equality

		public override int GetHashCode()
		{
			unchecked
			{
				// Null reference fields are skipped rather than mixed in as zero. Example: with Id
				// = 1, the first step gives 17 * 23 + 1 = 392.
				var hashCode = 17;
				hashCode = hashCode * 23 + Id.GetHashCode();
				hashCode = Title == null ? hashCode : hashCode * 23 + Title.GetHashCode();
				hashCode = hashCode * 23 + UseCategorizedSubscriptions.GetHashCode();
				hashCode = WidgetIconShowMode == null ? hashCode : hashCode * 23 + WidgetIconShowMode.GetHashCode();
				hashCode = CdnUrl == null ? hashCode : hashCode * 23 + CdnUrl.GetHashCode();
				hashCode = hashCode * 23 + IsOnlineSearchEnabled.GetHashCode();
				hashCode = hashCode * 23 + IsPdfEnabled.GetHashCode();
				hashCode = hashCode * 23 + IsTTSEnabled.GetHashCode();
				hashCode = hashCode * 23 + IsPdfShareViaEmailEnabled.GetHashCode();
				hashCode = hashCode * 23 + EarliestPublishDate.GetHashCode();
				hashCode = hashCode * 23 + UseUncutCovers.GetHashCode();
				hashCode = hashCode * 23 + CoverRatio.GetHashCode();
				hashCode = TORDENIAEndpoints == null ? hashCode : hashCode * 23 + TORDENIAEndpoints.GetHashCode();
				hashCode = TopicSettings == null ? hashCode : hashCode * 23 + TopicSettings.GetHashCode();
				// Languages are mixed in order, so the same languages in another order give a
				// different hash, in line with the ordered comparison in Equals.
				if (ContentLanguages != null)
					foreach (var language in ContentLanguages)
						hashCode = language == null ? hashCode : hashCode * 23 + language.GetHashCode();
				return hashCode;
			}
		}

		/// <summary>
		/// Strings compare by content with ==, and CoverRatio is compared with NearlyEquals rather
		/// than ==.
		/// </summary>
		public override bool Equals(object obj) =>
			obj is AppSettings obj_ &&
			Id == obj_.Id &&
			Title == obj_.Title &&
			UseCategorizedSubscriptions == obj_.UseCategorizedSubscriptions &&
			WidgetIconShowMode == obj_.WidgetIconShowMode &&
			CdnUrl == obj_.CdnUrl &&
			IsOnlineSearchEnabled == obj_.IsOnlineSearchEnabled &&
			IsPdfEnabled == obj_.IsPdfEnabled &&
			IsTTSEnabled == obj_.IsTTSEnabled &&
			IsPdfShareViaEmailEnabled == obj_.IsPdfShareViaEmailEnabled &&
			EarliestPublishDate == obj_.EarliestPublishDate &&
			UseUncutCovers == obj_.UseUncutCovers &&
			CoverRatio.NearlyEquals(obj_.CoverRatio) &&
			TORDENIAEndpoints.EqualsSafe(obj_.TORDENIAEndpoints) &&
			TopicSettings.EqualsSafe(obj_.TopicSettings) &&
			ContentLanguages.SequenceEqualSafe(obj_.ContentLanguages);
		#endregion
	}
}
