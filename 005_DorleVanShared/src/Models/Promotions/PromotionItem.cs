/*
 * Holds one promotion entry (a banner, edition or category promotion) that is read from JSON by
 * its snake_case keys and stored as a Realm object. While an item is unmanaged, each property
 * reads and writes its private backing field. Once the item belongs to a Realm, the properties go
 * through Realm storage by property name instead. When the item is added, RealmHelper.CopyToRealm
 * moves the field values into that storage and adds the linked Covers first. CanExecuteAction and
 * ExtractAppStoreUrlFromTarget read the Action and Target pair. CreateCopy, Equals and GetHashCode
 * treat items as values built from all seventeen stored properties.
 */
using System;
using Newtonsoft.Json;
using DorleVan.Shared.Models.Covers;
using PropertyChanged;
using Realms;
using Realms.Weaving;
using ValueTuple = System.ValueTuple;

namespace DorleVan.Shared.Models.Promotions;

/// <summary>
/// Preserve keeps members from being stripped by the linker, and Woven ties the class to its nested
/// RealmHelper, which Realm uses to create and fill instances.
/// </summary>
[Preserve(AllMembers = true)]
[Woven(typeof (RealmHelper))]
public sealed class PromotionItem : RealmObject, IRepositoryItem<long>, ICanBeCopied<PromotionItem>
{
    /// <summary>
    /// String values for promotion_type; nothing in this class compares PromotionType against them.
    /// </summary>
    public const string TypeBanner   = "banner";
    public const string TypeEdition  = "edition";
    public const string TypeCategory = "category";

    /// <summary>
    /// The seven Action strings that CanExecuteAction recognises; any other Action string makes it
    /// return false.
    /// </summary>
    public const string ActionGoToEdition             = "goto_edition";
    public const string ActionGoToView                = "goto_view";
    public const string ActionGoToArticleCategory     = "goto_article_category";
    public const string ActionGoToCoverCategory       = "goto_category";
    public const string ActionGoToKioskFileCategory   = "goto_download_category";
    public const string ActionGoToWebsite             = "goto_website";
    public const string ActionGoToAppStore            = "goto_appstore";

    /// <summary>
    /// Target strings that CanExecuteAction accepts, and only when Action is goto_view.
    /// </summary>
    public const string TargetLogin     = "login";
    public const string TargetVoucher   = "vouchers";
    public const string TargetPurchase  = "subscriptions";
    public const string TargetSharing   = "sharing";
    public const string TargetRating    = "rating";

    /// <summary>
    /// Backing fields hold the values only while the item is unmanaged; after it is added to a
    /// Realm, the getters ignore them, and CopyToRealm is the one place that reads them.
    /// </summary>
    private long   id;
    private long   profileId;
    private long   promotionCoverCategoryId;
    private long   promotionArticleCategoryId;
    private long   promotionKioskFileCategoryId;
    private int    position;
    private string trackingUrl;
    private string promotionType;
    private string action;
    private string target;
    private string bannerLandscape;
    private string bannerPortrait;
    private string bannerPhone;
    private Cover  sourceCover;
    private bool   isExternal;
    private Cover  destinationCover;
    /// <summary>
    /// Starts as true, so an item deserialized without visible_in_app counts as visible;
    /// CopyToRealm with skipDefaults writes it only when it is true.
    /// </summary>
    private bool   isVisible = true;

    /// <summary>
    /// Parameterless constructor used by RealmHelper.CreateInstance; Newtonsoft can fill the
    /// private setters because each property carries JsonProperty.
    /// </summary>
    [Preserve]
    public PromotionItem() { }

    /// <summary>
    /// Assigns through the properties, so on this new, unmanaged instance every value lands in its
    /// backing field and raises PropertyChanged; CreateCopy depends on this.
    /// </summary>
    public PromotionItem(
            long       id                          = 0,
            long       profileId                   = 0,
            long       promotionCoverCategoryId    = 0,
            long       promotionArticleCategoryId  = 0,
            long       promotionKioskFileCategoryId = 0,
            int        position                    = 0,
            string     trackingUrl                 = null,
            string     promotionType               = null,
            string     action                      = null,
            string     target                      = null,
            string     bannerLandscape             = null,
            string     bannerPortrait              = null,
            string     bannerPhone                 = null,
            bool       isExternal                  = false,
            bool       isVisible                   = true,
            Cover      sourceCover                 = null,
            Cover      destinationCover            = null)
    {
        this.Id                          = id;
        this.ProfileId                   = profileId;
        this.PromotionCoverCategoryId    = promotionCoverCategoryId;
        this.PromotionArticleCategoryId  = promotionArticleCategoryId;
        this.PromotionKioskFileCategoryId = promotionKioskFileCategoryId;
        this.Position                    = position;
        this.TrackingUrl                 = trackingUrl;
        this.PromotionType               = promotionType;
        this.Action                      = action;
        this.Target                      = target;
        this.BannerLandscape             = bannerLandscape;
        this.BannerPortrait              = bannerPortrait;
        this.BannerPhone                 = bannerPhone;
        this.IsExternal                  = isExternal;
        this.IsVisible                   = isVisible;
        this.SourceCover                 = sourceCover;
        this.DestinationCover            = destinationCover;
    }

    /// <summary>
    /// Primary key: its managed setter uses SetValueUnique rather than SetValue, and it is the
    /// value TryGetPrimaryKeyValue reports when Realm adds or updates the item.
    /// </summary>
    [PrimaryKey]
    [JsonProperty("id")]
    [DoNotNotify]
    [Preserve]
    [WovenProperty]
    public long Id {
        // Same pattern as every stored property: unmanaged reads the field, managed reads Realm
        // storage by a name string that must match the property name exactly. DoNotNotify keeps
        // the PropertyChanged weaver from adding its own notification, so only the explicit
        // RaisePropertyChanged in the unmanaged branch notifies.
        get => IsManaged ? (long)GetValue("Id") : this.id;
        set {
            if (!IsManaged)
            {
                id = value;
                RaisePropertyChanged();
            }
            else
            {
                SetValueUnique("Id", value);
            }
        }
    }

    [JsonProperty("profile_id")]
    [DoNotNotify]
    [Preserve]
    [WovenProperty]
    public long ProfileId {
        // Unlike Id, this setter and all those below are private, so values come only from JSON,
        // the constructor or CopyToRealm.
        get => IsManaged ? (long)GetValue("ProfileId") : this.profileId;
        private set {
            if (!IsManaged)
            {
                profileId = value;
                RaisePropertyChanged();
            }
            else
            {
                SetValue("ProfileId", value);
            }
        }
    }

    [JsonProperty("promotion_issue_category_id", NullValueHandling = NullValueHandling.Include)]
    [DoNotNotify]
    [Preserve]
    [WovenProperty]
    public long PromotionCoverCategoryId {
        get => IsManaged ? (long)GetValue("PromotionCoverCategoryId") : this.promotionCoverCategoryId;
        private set {
            if (!IsManaged)
            {
                promotionCoverCategoryId = value;
                RaisePropertyChanged();
            }
            else
            {
                SetValue("PromotionCoverCategoryId", value);
            }
        }
    }

    [JsonProperty("promotion_article_category_id", NullValueHandling = NullValueHandling.Include)]
    [DoNotNotify]
    [Preserve]
    [WovenProperty]
    public long PromotionArticleCategoryId {
        get => IsManaged ? (long)GetValue("PromotionArticleCategoryId") : this.promotionArticleCategoryId;
        private set {
            if (!IsManaged)
            {
                promotionArticleCategoryId = value;
                RaisePropertyChanged();
            }
            else
            {
                SetValue("PromotionArticleCategoryId", value);
            }
        }
    }

    [JsonProperty("promotion_download_category_id", NullValueHandling = NullValueHandling.Include)]
    [DoNotNotify]
    [Preserve]
    [WovenProperty]
    public long PromotionKioskFileCategoryId {
        get => IsManaged ? (long)GetValue("PromotionKioskFileCategoryId") : this.promotionKioskFileCategoryId;
        private set {
            if (!IsManaged)
            {
                promotionKioskFileCategoryId = value;
                RaisePropertyChanged();
            }
            else
            {
                SetValue("PromotionKioskFileCategoryId", value);
            }
        }
    }

    [JsonProperty("position")]
    [DoNotNotify]
    [Preserve]
    [WovenProperty]
    public int Position {
        get => IsManaged ? (int)GetValue("Position") : this.position;
        private set {
            if (!IsManaged)
            {
                position = value;
                RaisePropertyChanged();
            }
            else
            {
                SetValue("Position", value);
            }
        }
    }

    [JsonProperty("tracking_url")]
    [DoNotNotify]
    [Preserve]
    [WovenProperty]
    public string TrackingUrl {
        get => IsManaged ? (string)GetValue("TrackingUrl") : this.trackingUrl;
        private set {
            if (!IsManaged)
            {
                trackingUrl = value;
                RaisePropertyChanged();
            }
            else
            {
                SetValue("TrackingUrl", value);
            }
        }
    }

    [JsonProperty("promotion_type")]
    [DoNotNotify]
    [Preserve]
    [WovenProperty]
    public string PromotionType {
        get => IsManaged ? (string)GetValue("PromotionType") : this.promotionType;
        private set {
            if (!IsManaged)
            {
                promotionType = value;
                RaisePropertyChanged();
            }
            else
            {
                SetValue("PromotionType", value);
            }
        }
    }

    [JsonProperty("action")]
    [DoNotNotify]
    [Preserve]
    [WovenProperty]
    public string Action {
        get => IsManaged ? (string)GetValue("Action") : this.action;
        private set {
            if (!IsManaged)
            {
                action = value;
                RaisePropertyChanged();
            }
            else
            {
                SetValue("Action", value);
            }
        }
    }

    [JsonProperty("target")]
    [DoNotNotify]
    [Preserve]
    [WovenProperty]
    public string Target {
        get => IsManaged ? (string)GetValue("Target") : this.target;
        private set {
            if (!IsManaged)
            {
                target = value;
                RaisePropertyChanged();
            }
            else
            {
                SetValue("Target", value);
            }
        }
    }

    [JsonProperty("banner_landscape")]
    [DoNotNotify]
    [Preserve]
    [WovenProperty]
    public string BannerLandscape {
        get => IsManaged ? (string)GetValue("BannerLandscape") : this.bannerLandscape;
        private set {
            if (!IsManaged)
            {
                bannerLandscape = value;
                RaisePropertyChanged();
            }
            else
            {
                SetValue("BannerLandscape", value);
            }
        }
    }

    [JsonProperty("banner_portrait")]
    [DoNotNotify]
    [Preserve]
    [WovenProperty]
    public string BannerPortrait {
        get => IsManaged ? (string)GetValue("BannerPortrait") : this.bannerPortrait;
        private set {
            if (!IsManaged)
            {
                bannerPortrait = value;
                RaisePropertyChanged();
            }
            else
            {
                SetValue("BannerPortrait", value);
            }
        }
    }

    [JsonProperty("banner_phone")]
    [DoNotNotify]
    [Preserve]
    [WovenProperty]
    public string BannerPhone {
        get => IsManaged ? (string)GetValue("BannerPhone") : this.bannerPhone;
        private set {
            if (!IsManaged)
            {
                bannerPhone = value;
                RaisePropertyChanged();
            }
            else
            {
                SetValue("BannerPhone", value);
            }
        }
    }
    
    /// <summary>
    /// Link to another Realm object, so the managed value is cast through RealmObjectBase in both
    /// directions.
    /// </summary>
    [JsonProperty("source")]
    [DoNotNotify]
    [Preserve]
    [WovenProperty]
    public Cover SourceCover {
        get => IsManaged ? (Cover)(RealmObjectBase)GetValue("SourceCover") : this.sourceCover;
        private set {
            if (!IsManaged)
            {
                sourceCover = value;
                RaisePropertyChanged();
            }
            else
            {
                SetValue("SourceCover", (RealmObjectBase)value);
            }
        }
    }

    [JsonProperty("external")]
    [DoNotNotify]
    [Preserve]
    [WovenProperty]
    public bool IsExternal {
        get => IsManaged ? (bool)GetValue("IsExternal") : this.isExternal;
        private set {
            if (!IsManaged)
            {
                isExternal = value;
                RaisePropertyChanged();
            }
            else
            {
                SetValue("IsExternal", value);
            }
        }
    }
    
    [JsonProperty("visible_in_app")]
    [DoNotNotify]
    [Preserve]
    [WovenProperty]
    public bool IsVisible {
        get => IsManaged ? (bool)GetValue("IsVisible") : this.isVisible;
        private set {
            if (!IsManaged)
            {
                isVisible = value;
                RaisePropertyChanged();
            }
            else
            {
                SetValue("IsVisible", value);
            }
        }
    }
    
    /// <summary>
    /// Read from the JSON key open; CanExecuteAction requires it for goto_edition.
    /// </summary>
    [JsonProperty("open")]
    [DoNotNotify]
    [Preserve]
    [WovenProperty]
    public Cover DestinationCover {
        get => IsManaged ? (Cover)(RealmObjectBase)GetValue("DestinationCover") : this.destinationCover;
        private set {
            if (!IsManaged)
            {
                destinationCover = value;
                RaisePropertyChanged();
            }
            else
            {
                SetValue("DestinationCover", (RealmObjectBase)value);
            }
        }
    }

    /// <summary>
    /// Decides whether the Action and Target pair can be acted on. Examples: goto_article_category
    /// with Target "42" gives true, and with "abc" gives false; goto_view with "login" gives true,
    /// and with "settings" gives false; goto_website gives true whatever the Target is. A null or
    /// unknown Action matches nothing and gives false.
    /// </summary>
    public bool CanExecuteAction {
        get {
            // && binds tighter than ||, so each line is one action paired with its requirement: an
            // edition needs a DestinationCover, and the three category actions need a Target that
            // parses as a long.
            var canExecute = Action == ActionGoToEdition       && DestinationCover != null
                          || Action == ActionGoToArticleCategory && long.TryParse(Target, out _)
                          || Action == ActionGoToCoverCategory   && long.TryParse(Target, out _)
                          || Action == ActionGoToKioskFileCategory && long.TryParse(Target, out _);

            // Website and app store actions pass without looking at Target;
            // ExtractAppStoreUrlFromTarget later needs a '|'-separated Target.
            if (!canExecute) canExecute = Action is ActionGoToWebsite or ActionGoToAppStore;

            // Constant pattern matching, so a null Target matches none of the five values and
            // gives false.
            if (!canExecute) canExecute = Action == ActionGoToView
                                       && Target is TargetLogin
                                                 or TargetVoucher
                                                 or TargetPurchase
                                                 or TargetSharing
                                                 or TargetRating;

            return canExecute;
        }
    }

    /// <summary>
    /// Realm uses this helper to instantiate the class and to move unmanaged field values into
    /// storage when the item is added.
    /// </summary>
    class RealmHelper : IRealmObjectHelper
    {
        [Preserve]
        public RealmHelper() { }

        public IRealmObjectBase CreateInstance() => new PromotionItem();

        public ManagedAccessor CreateAccessor() => null;
        
        [Preserve]
        public void CopyToRealm(IRealmObjectBase instance, bool update, bool skipDefaults)
        {
            var typedInstance = (PromotionItem)instance;

            if (!skipDefaults || typedInstance.profileId != 0) typedInstance.ProfileId = typedInstance.profileId;
            if (!skipDefaults || typedInstance.promotionCoverCategoryId != 0) typedInstance.PromotionCoverCategoryId = typedInstance.promotionCoverCategoryId;
            if (!skipDefaults || typedInstance.promotionArticleCategoryId != 0) typedInstance.PromotionArticleCategoryId = typedInstance.promotionArticleCategoryId;
            if (!skipDefaults || typedInstance.promotionKioskFileCategoryId != 0) typedInstance.PromotionKioskFileCategoryId = typedInstance.promotionKioskFileCategoryId;
            if (!skipDefaults || typedInstance.position != 0) typedInstance.Position = typedInstance.position;
            if (!skipDefaults || typedInstance.trackingUrl != null) typedInstance.TrackingUrl = typedInstance.trackingUrl;
            if (!skipDefaults || typedInstance.promotionType != null) typedInstance.PromotionType = typedInstance.promotionType;
            if (!skipDefaults || typedInstance.action != null) typedInstance.Action = typedInstance.action;
            if (!skipDefaults || typedInstance.target != null) typedInstance.Target = typedInstance.target;
            if (!skipDefaults || typedInstance.bannerLandscape != null) typedInstance.BannerLandscape = typedInstance.bannerLandscape;
            if (!skipDefaults || typedInstance.bannerPortrait != null) typedInstance.BannerPortrait = typedInstance.bannerPortrait;
            if (!skipDefaults || typedInstance.bannerPhone != null) typedInstance.BannerPhone = typedInstance.bannerPhone;
            // Each Cover is added to the same Realm first, with the same update flag, so the link
            // points at a managed object. The link is then assigned even when the field is null,
            // which sets the stored link to null regardless of skipDefaults. Id is not written
            // here; the primary key comes from TryGetPrimaryKeyValue.
            if (typedInstance.sourceCover != null) typedInstance.Realm.Add(typedInstance.sourceCover, update);
            typedInstance.SourceCover = typedInstance.sourceCover;
            if (!skipDefaults || typedInstance.isExternal) typedInstance.IsExternal = typedInstance.isExternal;
            if (!skipDefaults || typedInstance.isVisible) typedInstance.IsVisible = typedInstance.isVisible;
            if (typedInstance.destinationCover != null) typedInstance.Realm.Add(typedInstance.destinationCover, update);
            typedInstance.DestinationCover = typedInstance.destinationCover;
        }

        /// <summary>
        /// Returns true for every item, so Realm always treats Id as this object's key.
        /// </summary>
        [Preserve]
        public bool TryGetPrimaryKeyValue(IRealmObjectBase instance, out object value)
        {
            var typedInstance = (PromotionItem)instance;
            value = typedInstance.Id;
            return true;
        }
    }

    /// <summary>
    /// Returns the second '|'-separated part of Target: "x|url" gives "url", and "a|b|c" gives "b".
    /// A Target without '|' (index out of range) or a null Target is rethrown as a plain Exception
    /// that carries Target and the original message but not the original exception.
    /// </summary>
    public string ExtractAppStoreUrlFromTarget()
    {
        try
        {
            return Target.Split('|')[1];
        }
        catch (Exception e)
        {
            throw new Exception("Couldn't extract app store url from target " + Target + ": " + e.Message);
        }
    }

    /// <summary>
    /// Reads through the properties, so it works on managed and unmanaged items alike and returns a
    /// new unmanaged item. Both Covers are copied with their own CreateCopy, so the result does not
    /// share Cover instances with the source.
    /// </summary>
    public PromotionItem CreateCopy() => new(
            id: Id,
            profileId: ProfileId,
            promotionCoverCategoryId: PromotionCoverCategoryId,
            promotionArticleCategoryId: PromotionArticleCategoryId,
            promotionKioskFileCategoryId: PromotionKioskFileCategoryId,
            position: Position,
            trackingUrl: TrackingUrl,
            promotionType: PromotionType,
            action: Action,
            target: Target,
            bannerLandscape: BannerLandscape,
            bannerPortrait: BannerPortrait,
            bannerPhone: BannerPhone,
            isExternal: IsExternal,
            isVisible: IsVisible,
            sourceCover: SourceCover?.CreateCopy(),
            destinationCover: DestinationCover?.CreateCopy());

    /// <summary>
    /// Hash and equality both build a value tuple from the same seventeen properties, and Covers
    /// are compared with their own Equals. A new stored property has to be added here, in Equals,
    /// in CreateCopy, in the constructor and in CopyToRealm to keep them consistent.
    /// </summary>
    public override int GetHashCode()   => (Id, ProfileId, PromotionCoverCategoryId, PromotionArticleCategoryId, PromotionKioskFileCategoryId, Position, TrackingUrl, PromotionType, Action, Target, BannerLandscape, BannerPortrait, BannerPhone, IsExternal, IsVisible, SourceCover, DestinationCover).GetHashCode();
    public override bool Equals(object obj) => obj is PromotionItem other && (Id, ProfileId, PromotionCoverCategoryId, PromotionArticleCategoryId, PromotionKioskFileCategoryId, Position, TrackingUrl, PromotionType, Action, Target, BannerLandscape, BannerPortrait, BannerPhone, IsExternal, IsVisible, SourceCover, DestinationCover).Equals((other.Id, other.ProfileId, other.PromotionCoverCategoryId, other.PromotionArticleCategoryId, other.PromotionKioskFileCategoryId, other.Position, other.TrackingUrl, other.PromotionType, other.Action, other.Target, other.BannerLandscape, other.BannerPortrait, other.BannerPhone, other.IsExternal, other.IsVisible, other.SourceCover, other.DestinationCover));
    /// <summary>
    /// Shows only Id, Position, Target and Action, so two items that are not equal can print the
    /// same text.
    /// </summary>
    public override string ToString()   => $"[{nameof (PromotionItem)}: {nameof (Id)}={Id}, {nameof (Position)}={Position}, {nameof (Target)}={Target}, {nameof (Action)}={Action}]";
}
