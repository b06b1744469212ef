/*
 * Holds four integer counts read from JSON, one each for phone and tablet in portrait and
 * landscape, in an object that works both unmanaged and inside a Realm. Each property keeps its
 * value in a backing field with a change notification while unmanaged and uses Realm's GetValue
 * and SetValue once managed. Setters are private, so values arrive through JSON deserialization or
 * CreateCopy, and Equals and GetHashCode work on the same four values.
 */
using System;
using Newtonsoft.Json;
using Realms;

namespace DorleVan.Models.Categories.Topics
{
    [Preserve(AllMembers = true)]
    public sealed class TopicsPerPage : RealmObject, ICanBeCopied<TopicsPerPage>
    {
        /// <summary>
        /// Parameterless constructor kept by Preserve; all four counts start at zero.
        /// </summary>
        [Preserve] public TopicsPerPage()
        {
        }

        /// <summary>
        /// Copies the four counts into a new unmanaged instance; the object initializer may use the
        /// private setters because it runs inside the class, and reading through the getters makes
        /// a copy of a managed object hold its stored values.
        /// </summary>
        public TopicsPerPage CreateCopy()
        {
            return new TopicsPerPage
            {
                PhonePortrait = PhonePortrait,
                PhoneLandscape = PhoneLandscape,
                TabletPortrait = TabletPortrait,
                TabletLandscape = TabletLandscape
            };
        }

        #region Generated Object Members

        /// <summary>
        /// Hashes the same four values that Equals compares, so equal instances produce equal
        /// hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return (PhonePortrait, PhoneLandscape, TabletPortrait, TabletLandscape).GetHashCode();
        }

        /// <summary>
        /// Null or another type fails the pattern match; otherwise each count must match its
        /// counterpart in the same position, so swapping the phone portrait and phone landscape
        /// values makes two instances unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is TopicsPerPage x &&
                   (PhonePortrait, PhoneLandscape, TabletPortrait, TabletLandscape)
                   .Equals((x.PhonePortrait, x.PhoneLandscape, x.TabletPortrait, x.TabletLandscape));
        }

        public override string ToString()
        {
            return $"[{nameof (TopicsPerPage)}: " +
                   $"{nameof (PhonePortrait)}={PhonePortrait}, " +
                   $"{nameof (PhoneLandscape)}={PhoneLandscape}, " +
                   $"{nameof (TabletPortrait)}={TabletPortrait}, " +
                   $"{nameof (TabletLandscape)}={TabletLandscape}]";
        }

        #endregion

        #region Backing Fields

        /// <summary>
        /// Used only while the object is unmanaged; a managed object reads and writes the Realm
        /// instead.
        /// </summary>
        private int _PhonePortrait;
        private int _PhoneLandscape;
        private int _TabletPortrait;
        private int _TabletLandscape;

        #endregion

        #region Properties

        [JsonProperty("phone_portrait")]
        public int PhonePortrait
        {
            // Every property below uses this pattern: the Realm value when managed, the backing
            // field otherwise, with the unmanaged setter also raising PropertyChanged.
            get => IsManaged ? (int) GetValue(nameof (PhonePortrait)) : _PhonePortrait;
            private set
            {
                if (IsManaged)
                    SetValue(nameof (PhonePortrait), value);
                else
                {
                    _PhonePortrait = value;
                    RaisePropertyChanged(nameof (PhonePortrait));
                }
            }
        }

        [JsonProperty("phone_landscape")]
        public int PhoneLandscape
        {
            get => IsManaged ? (int) GetValue(nameof (PhoneLandscape)) : _PhoneLandscape;
            private set
            {
                if (IsManaged)
                    SetValue(nameof (PhoneLandscape), value);
                else
                {
                    _PhoneLandscape = value;
                    RaisePropertyChanged(nameof (PhoneLandscape));
                }
            }
        }

        [JsonProperty("tablet_portrait")]
        public int TabletPortrait
        {
            get => IsManaged ? (int) GetValue(nameof (TabletPortrait)) : _TabletPortrait;
            private set
            {
                if (IsManaged)
                    SetValue(nameof (TabletPortrait), value);
                else
                {
                    _TabletPortrait = value;
                    RaisePropertyChanged(nameof (TabletPortrait));
                }
            }
        }

        [JsonProperty("tablet_landscape")]
        public int TabletLandscape
        {
            get => IsManaged ? (int) GetValue(nameof (TabletLandscape)) : _TabletLandscape;
            private set
            {
                if (IsManaged)
                    SetValue(nameof (TabletLandscape), value);
                else
                {
                    _TabletLandscape = value;
                    RaisePropertyChanged(nameof (TabletLandscape));
                }
            }
        }

        #endregion
    }
}
