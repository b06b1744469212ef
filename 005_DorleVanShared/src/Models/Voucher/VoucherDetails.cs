/*
 * Immutable description of a voucher: its type, title, text and cover, each optional, with Unknown
 * or null as the defaults. Equality compares all four by value and uses Cover's own Equals for the
 * cover.
 */
using DorleVan.Shared.Models.Covers;

namespace DorleVan.Shared.Models.Voucher
{
    public sealed class VoucherDetails
    {
        public VoucherDetails(VoucherType type = VoucherType.Unknown, string title = null, string text = null, Cover cover = null)
        {
            Type = type;
            Title = title;
            Text = text;
            Cover = cover;
        }

        public override int GetHashCode() =>
            (Type, Title, Text, Cover).GetHashCode();

        /// <summary>
        /// Null or any other type yields false.
        /// </summary>
        public override bool Equals(object obj) =>
             obj is VoucherDetails details ? Equals(details) : false;

        private bool Equals(VoucherDetails other) =>
             (Type, Title, Text, Cover).Equals((other.Type, other.Title, other.Text, other.Cover));

        public VoucherType Type { get; }
        public string Title { get; }
        public string Text { get; }
        public Cover Cover { get; }
    }
}
