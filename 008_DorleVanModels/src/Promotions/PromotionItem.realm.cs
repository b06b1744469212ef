/*
 * Describes one promotion entry, stored in Realm with Id as primary key and mapped to JSON fields
 * by name. Every stored property reads and writes Realm storage while the object is managed. While
 * it is not, the property uses a private backing field and raises a property-changed notice. The
 * nested helper copies the backing fields into Realm, adding the two linked covers first.
 * CanExecuteAction checks Action and Target against the string constants to decide whether a
 * promotion can be acted on. Equality, hashing and CreateCopy all work over the same seventeen
 * values.
 */
using DorleVan.Models.Cart;
using DorleVan.Models.Covers;
using Realms;
using Realms.Weaving;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security;
using Newtonsoft.Json;

namespace DorleVan.Models.Promotions
{
    [Realms.Preserve(AllMembers = true)]
    [Woven(typeof(PromotionItem.RealmHelper))]
    public sealed class PromotionItem : RealmObject, IRepositoryItem<long>, System.ICanBeCopied<PromotionItem>
    {
        /// <summary>
        /// Backing value of Id while the item is not in a Realm.
        /// </summary>
        private long _id;

        /// <summary>
        /// Identifier of the promotion item
        /// </summary>
        [PrimaryKey]
        [JsonProperty("id")]
        [PropertyChanged.DoNotNotify]
        [Preserve]
        [WovenProperty]
        public long Id
        {
            get
            {
                // A managed object reads the stored column, so the backing field is ignored once
                // the item is in a Realm; the cast expects the stored value to be a long.
                if (this.IsManaged)
                {
                    return (long)this.GetValue("Id");
                }

                return this._id;
            }

            set
            {
                if (this.IsManaged)
                {
                    // The primary key is written with SetValueUnique, while every other property
                    // uses SetValue.
                    this.SetValueUnique("Id", value);
                }
                else
                {
                    this._id = value;
                    // The notice is raised by hand only in the unmanaged branch; DoNotNotify opts
                    // the property out of automatic notification so it is not raised twice.
                    this.RaisePropertyChanged("Id");
                }
            }
        }

        /// <summary>
        /// String values for PromotionType.
        /// </summary>
        public const string TypeBanner = "banner";
        public const string TypeEdition = "edition";
        public const string TypeCategory = "category";
        /// <summary>
        /// Values for Action; CanExecuteAction accepts exactly these seven, each with its own
        /// condition on Target or DestinationCover.
        /// </summary>
        public const string ActionGoToEdition = "goto_edition";
        public const string ActionGoToView = "goto_view";
        public const string ActionGoToArticleCategory = "goto_article_category";
        public const string ActionGoToCoverCategory = "goto_category";
        public const string ActionGoToKioskFileCategory = "goto_download_category";
        public const string ActionGoToWebsite = "goto_website";
        public const string ActionGoToAppStore = "goto_appstore";
        /// <summary>
        /// Target values that matter together with ActionGoToView; with that action, any other
        /// Target makes CanExecuteAction false.
        /// </summary>
        public const string TargetLogin = "login";
        public const string TargetVoucher = "vouchers";
        public const string TargetPurchase = "subscriptions";
        public const string TargetSharing = "sharing";
        public const string TargetRating = "rating";

        /// <summary>
        /// Backing fields hold the values of an unmanaged item; once the item is managed, the
        /// properties read Realm instead and these fields keep whatever they held before.
        /// </summary>
        private long _profileId;
        private long _promotionCoverCategoryId;
        private long _promotionArticleCategoryId;
        private long _promotionKioskFileCategoryId;
        private int _position;
        private string _trackingUrl;
        private string _promotionType;
        private string _action;
        private string _target;
        private string _bannerLandscape;
        private string _bannerPortrait;
        private string _bannerPhone;
        /// <summary>
        /// The two cover fields may hold covers that are not yet in any Realm; CopyToRealm adds
        /// them before linking.
        /// </summary>
        private Cover _sourceCover;
        private bool _isExternal;
        /// <summary>
        /// Starts true so that an item built with the parameterless constructor counts as visible
        /// unless something sets the value otherwise.
        /// </summary>
        private bool _isVisible = true;
        private Cover _destinationCover;

        #pragma warning disable 414, 169, 649
        [Preserve]
        public PromotionItem()
        #pragma warning restore 414, 169, 649
        {
        }

        /// <summary>
        /// Every value goes through its property setter, so on a new unmanaged instance each value
        /// lands in its backing field and raises a change notice. With no arguments the result has
        /// Id 0, all numbers 0, all strings and covers null, IsExternal false and IsVisible true.
        /// </summary>
        public PromotionItem(long id = 0, long profileId = 0, long promotionCoverCategoryId = 0, long promotionArticleCategoryId = 0, long promotionKioskFileCategoryId = 0, int position = 0, string trackingUrl = null, string promotionType = null, string action = null, string target = null, string bannerLandscape = null, string bannerPortrait = null, string bannerPhone = null, bool isExternal = false, bool isVisible = true, Cover sourceCover = null, Cover destinationCover = null)
        {
            Id = id;
            ProfileId = profileId;
            PromotionCoverCategoryId = promotionCoverCategoryId;
            PromotionArticleCategoryId = promotionArticleCategoryId;
            PromotionKioskFileCategoryId = promotionKioskFileCategoryId;
            Position = position;
            TrackingUrl = trackingUrl;
            PromotionType = promotionType;
            Action = action;
            Target = target;
            BannerLandscape = bannerLandscape;
            BannerPortrait = bannerPortrait;
            BannerPhone = bannerPhone;
            IsExternal = isExternal;
            IsVisible = isVisible;
            SourceCover = sourceCover;
            DestinationCover = destinationCover;
        }

        /// <summary>
        /// Produces a detached copy: numbers and flags are copied, the same string references are
        /// passed on, and each cover is copied through its own CreateCopy, so a null cover stays
        /// null.
        /// </summary>
        public PromotionItem CreateCopy() => new PromotionItem(Id, ProfileId, PromotionCoverCategoryId, PromotionArticleCategoryId, PromotionKioskFileCategoryId, Position, TrackingUrl, PromotionType, Action, Target, BannerLandscape, BannerPortrait, BannerPhone, IsExternal, IsVisible, SourceCover?.CreateCopy(), DestinationCover?.CreateCopy());

        /// <summary>
        /// Hashes the same seventeen values that Equals compares, so two equal items produce the
        /// same hash; covers contribute through their own GetHashCode.
        /// </summary>
        public override int GetHashCode() =>
            (Id, ProfileId, PromotionCoverCategoryId, PromotionArticleCategoryId, PromotionKioskFileCategoryId, Position, TrackingUrl, PromotionType, Action, Target, BannerLandscape, BannerPortrait, BannerPhone, IsExternal, IsVisible, SourceCover, DestinationCover).GetHashCode();

        /// <summary>
        /// Compares value by value through a tuple, which uses each element type's default
        /// equality: ordinal for strings and the Cover type's own Equals for the covers. Anything
        /// that is not a PromotionItem, including null, is unequal.
        /// </summary>
        public override bool Equals(object obj) =>
            obj is PromotionItem other &&
            (Id, ProfileId, PromotionCoverCategoryId, PromotionArticleCategoryId, PromotionKioskFileCategoryId, Position, TrackingUrl, PromotionType, Action, Target, BannerLandscape, BannerPortrait, BannerPhone, IsExternal, IsVisible, SourceCover, DestinationCover)
                .Equals((other.Id, other.ProfileId, other.PromotionCoverCategoryId, other.PromotionArticleCategoryId, other.PromotionKioskFileCategoryId, other.Position, other.TrackingUrl, other.PromotionType, other.Action, other.Target, other.BannerLandscape, other.BannerPortrait, other.BannerPhone, other.IsExternal, other.IsVisible, other.SourceCover, other.DestinationCover));

        /// <summary>
        /// Shows only four values; for example Id 5, Position 2, Target login and Action goto_view
        /// give [PromotionItem: Id=5, Position=2, Target=login, Action=goto_view].
        /// </summary>
        public override string ToString() => $"[{nameof(PromotionItem)}: {nameof(Id)}={Id}, {nameof(Position)}={Position}, {nameof(Target)}={Target}, {nameof(Action)}={Action}]";

        /// <summary>
        /// Returns the segment after the first '|' in Target, up to the next '|' if there is one: a
        /// Target of a|b gives b, and a|b|c also gives b.
        /// </summary>
        public string ExtractAppStoreUrlFromTarget()
        {
            try
            {
                // With no '|' the index 1 is out of range, and a null Target fails on Split; both
                // cases land in the catch.
                return Target.Split('|')[1];
            }
            catch (Exception ex)
            {
                // The new exception's message carries the Target text and the message of the
                // caught exception.
                throw new Exception("Couldn't extract app store url from target " + Target + ": " + ex.Message);
            }
        }

        [JsonProperty("profile_id")]
        [PropertyChanged.DoNotNotify]
        [Preserve]
        [WovenProperty]
        public long ProfileId
        {
            get
            {
                if (this.IsManaged)
                {
                    return (long)this.GetValue("ProfileId");
                }

                return this._profileId;
            }

            // Though private, this setter can be assigned by Newtonsoft because the property
            // carries JsonProperty, and the Realm helper below assigns it while copying.
            private set
            {
                if (this.IsManaged)
                {
                    this.SetValue("ProfileId", value);
                }
                else
                {
                    this._profileId = value;
                    this.RaisePropertyChanged("ProfileId");
                }
            }
        }

        /// <summary>
        /// NullValueHandling.Ignore skips a JSON null here, leaving the value at 0 instead of
        /// failing to store null in a long; the next two category ids behave the same way.
        /// </summary>
        [JsonProperty("promotion_issue_category_id", NullValueHandling = NullValueHandling.Ignore)]
        [PropertyChanged.DoNotNotify]
        [Preserve]
        [WovenProperty]
        public long PromotionCoverCategoryId
        {
            get
            {
                if (this.IsManaged)
                {
                    return (long)this.GetValue("PromotionCoverCategoryId");
                }

                return this._promotionCoverCategoryId;
            }

            private set
            {
                if (this.IsManaged)
                {
                    this.SetValue("PromotionCoverCategoryId", value);
                }
                else
                {
                    this._promotionCoverCategoryId = value;
                    this.RaisePropertyChanged("PromotionCoverCategoryId");
                }
            }
        }

        [JsonProperty("promotion_article_category_id", NullValueHandling = NullValueHandling.Ignore)]
        [PropertyChanged.DoNotNotify]
        [Preserve]
        [WovenProperty]
        public long PromotionArticleCategoryId
        {
            get
            {
                if (this.IsManaged)
                {
                    return (long)this.GetValue("PromotionArticleCategoryId");
                }

                return this._promotionArticleCategoryId;
            }

            private set
            {
                if (this.IsManaged)
                {
                    this.SetValue("PromotionArticleCategoryId", value);
                }
                else
                {
                    this._promotionArticleCategoryId = value;
                    this.RaisePropertyChanged("PromotionArticleCategoryId");
                }
            }
        }

        /// <summary>
        /// Read from the JSON field promotion_download_category_id, although the property name
        /// differs.
        /// </summary>
        [JsonProperty("promotion_download_category_id", NullValueHandling = NullValueHandling.Ignore)]
        [PropertyChanged.DoNotNotify]
        [Preserve]
        [WovenProperty]
        public long PromotionKioskFileCategoryId
        {
            get
            {
                if (this.IsManaged)
                {
                    return (long)this.GetValue("PromotionKioskFileCategoryId");
                }

                return this._promotionKioskFileCategoryId;
            }

            private set
            {
                if (this.IsManaged)
                {
                    this.SetValue("PromotionKioskFileCategoryId", value);
                }
                else
                {
                    this._promotionKioskFileCategoryId = value;
                    this.RaisePropertyChanged("PromotionKioskFileCategoryId");
                }
            }
        }

        [JsonProperty("position")]
        [PropertyChanged.DoNotNotify]
        [Preserve]
        [WovenProperty]
        public int Position
        {
            get
            {
                if (this.IsManaged)
                {
                    // Stored as an int, unlike the long ids above, so the cast must match that
                    // type.
                    return (int)this.GetValue("Position");
                }

                return this._position;
            }

            private set
            {
                if (this.IsManaged)
                {
                    this.SetValue("Position", value);
                }
                else
                {
                    this._position = value;
                    this.RaisePropertyChanged("Position");
                }
            }
        }

        [JsonProperty("tracking_url")]
        [PropertyChanged.DoNotNotify]
        [Preserve]
        [WovenProperty]
        public string TrackingUrl
        {
            get
            {
                if (this.IsManaged)
                {
                    return (string)this.GetValue("TrackingUrl");
                }

                return this._trackingUrl;
            }

            private set
            {
                if (this.IsManaged)
                {
                    this.SetValue("TrackingUrl", value);
                }
                else
                {
                    this._trackingUrl = value;
                    this.RaisePropertyChanged("TrackingUrl");
                }
            }
        }

        [JsonProperty("promotion_type")]
        [PropertyChanged.DoNotNotify]
        [Preserve]
        [WovenProperty]
        public string PromotionType
        {
            get
            {
                if (this.IsManaged)
                {
                    return (string)this.GetValue("PromotionType");
                }

                return this._promotionType;
            }

            private set
            {
                if (this.IsManaged)
                {
                    this.SetValue("PromotionType", value);
                }
                else
                {
                    this._promotionType = value;
                    this.RaisePropertyChanged("PromotionType");
                }
            }
        }

        [JsonProperty("action")]
        [PropertyChanged.DoNotNotify]
        [Preserve]
        [WovenProperty]
        public string Action
        {
            get
            {
                if (this.IsManaged)
                {
                    return (string)this.GetValue("Action");
                }

                return this._action;
            }

            private set
            {
                if (this.IsManaged)
                {
                    this.SetValue("Action", value);
                }
                else
                {
                    this._action = value;
                    this.RaisePropertyChanged("Action");
                }
            }
        }

        [JsonProperty("target")]
        [PropertyChanged.DoNotNotify]
        [Preserve]
        [WovenProperty]
        public string Target
        {
            get
            {
                if (this.IsManaged)
                {
                    return (string)this.GetValue("Target");
                }

                return this._target;
            }

            private set
            {
                if (this.IsManaged)
                {
                    this.SetValue("Target", value);
                }
                else
                {
                    this._target = value;
                    this.RaisePropertyChanged("Target");
                }
            }
        }

        [JsonProperty("banner_landscape")]
        [PropertyChanged.DoNotNotify]
        [Preserve]
        [WovenProperty]
        public string BannerLandscape
        {
            get
            {
                if (this.IsManaged)
                {
                    return (string)this.GetValue("BannerLandscape");
                }

                return this._bannerLandscape;
            }

            private set
            {
                if (this.IsManaged)
                {
                    this.SetValue("BannerLandscape", value);
                }
                else
                {
                    this._bannerLandscape = value;
                    this.RaisePropertyChanged("BannerLandscape");
                }
            }
        }

        [JsonProperty("banner_portrait")]
        [PropertyChanged.DoNotNotify]
        [Preserve]
        [WovenProperty]
        public string BannerPortrait
        {
            get
            {
                if (this.IsManaged)
                {
                    return (string)this.GetValue("BannerPortrait");
                }

                return this._bannerPortrait;
            }

            private set
            {
                if (this.IsManaged)
                {
                    this.SetValue("BannerPortrait", value);
                }
                else
                {
                    this._bannerPortrait = value;
                    this.RaisePropertyChanged("BannerPortrait");
                }
            }
        }

        [JsonProperty("banner_phone")]
        [PropertyChanged.DoNotNotify]
        [Preserve]
        [WovenProperty]
        public string BannerPhone
        {
            get
            {
                if (this.IsManaged)
                {
                    return (string)this.GetValue("BannerPhone");
                }

                return this._bannerPhone;
            }

            private set
            {
                if (this.IsManaged)
                {
                    this.SetValue("BannerPhone", value);
                }
                else
                {
                    this._bannerPhone = value;
                    this.RaisePropertyChanged("BannerPhone");
                }
            }
        }

        /// <summary>
        /// The cover linked to this item, read from the JSON field source and stored in Realm as a
        /// link to another object.
        /// </summary>
        [JsonProperty("source")]
        [PropertyChanged.DoNotNotify]
        [Preserve]
        [WovenProperty]
        public Cover SourceCover
        {
            get
            {
                if (this.IsManaged)
                {
                    return (Cover)this.GetValue("SourceCover");
                }

                return this._sourceCover;
            }

            private set
            {
                if (this.IsManaged)
                {
                    this.SetValue("SourceCover", value);
                }
                else
                {
                    this._sourceCover = value;
                    this.RaisePropertyChanged("SourceCover");
                }
            }
        }

        [JsonProperty("external")]
        [PropertyChanged.DoNotNotify]
        [Preserve]
        [WovenProperty]
        public bool IsExternal
        {
            get
            {
                if (this.IsManaged)
                {
                    return (bool)this.GetValue("IsExternal");
                }

                return this._isExternal;
            }

            private set
            {
                if (this.IsManaged)
                {
                    this.SetValue("IsExternal", value);
                }
                else
                {
                    this._isExternal = value;
                    this.RaisePropertyChanged("IsExternal");
                }
            }
        }

        /// <summary>
        /// Read from visible_in_app; when the key is absent, the true default from the field
        /// initializer remains.
        /// </summary>
        [JsonProperty("visible_in_app")]
        [PropertyChanged.DoNotNotify]
        [Preserve]
        [WovenProperty]
        public bool IsVisible
        {
            get
            {
                if (this.IsManaged)
                {
                    return (bool)this.GetValue("IsVisible");
                }

                return this._isVisible;
            }

            private set
            {
                if (this.IsManaged)
                {
                    this.SetValue("IsVisible", value);
                }
                else
                {
                    this._isVisible = value;
                    this.RaisePropertyChanged("IsVisible");
                }
            }
        }

        /// <summary>
        /// Cover object of the (sub)category that the promotion should open in app
        /// </summary>
        [JsonProperty("open")]
        [PropertyChanged.DoNotNotify]
        [Preserve]
        [WovenProperty]
        public Cover DestinationCover
        {
            get
            {
                if (this.IsManaged)
                {
                    return (Cover)this.GetValue("DestinationCover");
                }

                return this._destinationCover;
            }

            private set
            {
                if (this.IsManaged)
                {
                    this.SetValue("DestinationCover", value);
                }
                else
                {
                    this._destinationCover = value;
                    this.RaisePropertyChanged("DestinationCover");
                }
            }
        }

        /// <summary>
        /// Indicates whether the action can be executed or not
        /// </summary>
        public bool CanExecuteAction
        {
            // Each action has its own requirement. goto_edition needs a DestinationCover. The
            // three category actions need a Target that parses as a long: 42 passes and abc fails.
            // goto_website and goto_appstore pass whatever Target holds. goto_view needs one of
            // the five Target constants. A null or unlisted Action gives false.
            get
            {
                // String == is ordinal and case-sensitive, so GOTO_VIEW or Login does not match;
                // long.TryParse returns false for a null Target rather than throwing.
                if ((Action == ActionGoToEdition && DestinationCover != null) ||
                    (Action == ActionGoToArticleCategory && long.TryParse(Target, out _)) ||
                    (Action == ActionGoToCoverCategory && long.TryParse(Target, out _)) ||
                    (Action == ActionGoToKioskFileCategory && long.TryParse(Target, out _)) ||
                    (Action == ActionGoToWebsite || Action == ActionGoToAppStore) ||
                    (Action == ActionGoToView && (Target == TargetLogin || Target == TargetVoucher || Target == TargetPurchase || Target == TargetSharing || Target == TargetRating)))
                    return true;
                return false;
            }
        }

        [Preserve]
        private class RealmHelper : IRealmObjectHelper
        {
            [Preserve]
            public void CopyToRealm(IRealmObjectBase instance, bool update, bool skipDefaults)
            {
                // Each value is read from its backing field and passed back through its property
                // setter, which writes Realm storage when the instance is managed.
                var target = (PromotionItem)instance;



                // With skipDefaults set, only values that differ from their type default are
                // written: a Position of 0 is skipped and 3 is written. With skipDefaults clear,
                // every value in this sequence is written.
                if (!skipDefaults || target._profileId != default(long))
                {
                    target.ProfileId = target._profileId;
                }


                if (!skipDefaults || target._promotionCoverCategoryId != default(long))
                {
                    target.PromotionCoverCategoryId = target._promotionCoverCategoryId;
                }


                if (!skipDefaults || target._promotionArticleCategoryId != default(long))
                {
                    target.PromotionArticleCategoryId = target._promotionArticleCategoryId;
                }


                if (!skipDefaults || target._promotionKioskFileCategoryId != default(long))
                {
                    target.PromotionKioskFileCategoryId = target._promotionKioskFileCategoryId;
                }


                if (!skipDefaults || target._position != default(int))
                {
                    target.Position = target._position;
                }


                // For strings the default is null, so an empty string is still written when
                // skipDefaults is set.
                if (!skipDefaults || target._trackingUrl != default(string))
                {
                    target.TrackingUrl = target._trackingUrl;
                }


                if (!skipDefaults || target._promotionType != default(string))
                {
                    target.PromotionType = target._promotionType;
                }


                if (!skipDefaults || target._action != default(string))
                {
                    target.Action = target._action;
                }


                if (!skipDefaults || target._target != default(string))
                {
                    target.Target = target._target;
                }


                if (!skipDefaults || target._bannerLandscape != default(string))
                {
                    target.BannerLandscape = target._bannerLandscape;
                }


                if (!skipDefaults || target._bannerPortrait != default(string))
                {
                    target.BannerPortrait = target._bannerPortrait;
                }


                if (!skipDefaults || target._bannerPhone != default(string))
                {
                    target.BannerPhone = target._bannerPhone;
                }


                // Covers ignore skipDefaults: a non-null cover is first added to the same Realm,
                // passing the update flag through, and only then linked.
                if (target._sourceCover != null)
                {
                    target.Realm.Add(target._sourceCover, update);
                }

                // Assigned even when the cover is null, which stores an empty link.
                target.SourceCover = target._sourceCover;

                if (!skipDefaults || target._isExternal != default(bool))
                {
                    target.IsExternal = target._isExternal;
                }


                // Since default(bool) is false, with skipDefaults set a false IsVisible is not
                // written while true is.
                if (!skipDefaults || target._isVisible != default(bool))
                {
                    target.IsVisible = target._isVisible;
                }


                // Handled like SourceCover: added to the Realm first when present, then linked
                // whether or not it is null.
                if (target._destinationCover != null)
                {
                    target.Realm.Add(target._destinationCover, update);
                }

                target.DestinationCover = target._destinationCover;
            }

            [Preserve]
            public bool TryGetPrimaryKeyValue(IRealmObjectBase instance, out object value)
            {
                // Id serves as the key, so this reports success for every item, including one
                // whose Id is still 0.
                var managedObj = (PromotionItem)instance;
                value = managedObj.Id;
                return true;
            }

            [Preserve]
            public IRealmObjectBase CreateInstance()
            {
                // Uses the parameterless constructor, so the new instance starts with IsVisible
                // true and every other field at its default.
                return new PromotionItem();
            }

            [Realms.Preserve]
            public Realms.ManagedAccessor CreateAccessor()
            {
                // Returns null; no accessor object is supplied here.
                return null;
            }
        }
    }
}
