// Replacement of the Realm database (Realms): a stand-in written from the project's callers. Object base, attributes, weaving protocol, exceptions.
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Realms.Exceptions;

namespace Realms
{
    public interface IRealmObjectBase
    {
        Realm Realm { get; }
        bool IsManaged { get; }
    }

    /// <summary>Base of every stored model. Managed objects of woven types keep their values in a shared row
    /// (GetValue/SetValue); plain auto-property objects are themselves the stored instance.</summary>
    public abstract class RealmObjectBase : IRealmObjectBase, INotifyPropertyChanged
    {
        internal Realm _realm;
        internal Row _row;

        /// <summary>
        /// Every construction fills the type's lists through Model, even for unmanaged objects.
        /// </summary>
        protected RealmObjectBase() => Model.Of(GetType()).FillLists(this);

        public Realm Realm => _realm;
        public bool IsManaged => _realm != null;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        internal void NotifyChanged(string propertyName) => RaisePropertyChanged(propertyName);

        protected object GetValue(string propertyName) => _realm.Read(this, propertyName);

        protected void SetValue(string propertyName, object value)
        {
            _realm.Write(this, propertyName, value, false);
            var name = _row.Model.PropertyName(propertyName);
            RaisePropertyChanged(name);
            if (_row.Owner != this) _row.Owner.NotifyChanged(name);
        }

        protected void SetValueUnique(string propertyName, object value) => _realm.Write(this, propertyName, value, true);

        protected IList<T> GetListValue<T>(string propertyName) => IsManaged ? _realm.GetList<T>(this, propertyName) : new List<T>();
    }

    public class RealmObject : RealmObjectBase
    {
    }

    /// <summary>
    /// Empty in this stub; the Realm library's ManagedAccessor carries the accessor members that
    /// managed objects use.
    /// </summary>
    public abstract class ManagedAccessor
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class PrimaryKeyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class IgnoredAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
    public sealed class MapToAttribute : Attribute
    {
        public MapToAttribute(string mapping) => Mapping = mapping;

        public string Mapping { get; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers;
        public bool Conditional;

        public PreserveAttribute(bool allMembers = false, bool conditional = false)
        {
            AllMembers = allMembers;
            Conditional = conditional;
        }
    }

    /// <summary>Names the helper whose CopyToRealm and TryGetPrimaryKeyValue Add uses for this type.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class WovenAttribute : Attribute
    {
        public WovenAttribute(Type helperType) => HelperType = helperType;

        public Type HelperType { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class WovenPropertyAttribute : Attribute
    {
    }
}

namespace Realms.Weaving
{
    public interface IRealmObjectHelper
    {
        IRealmObjectBase CreateInstance();
        ManagedAccessor CreateAccessor();
        void CopyToRealm(IRealmObjectBase instance, bool update, bool skipDefaults);
        bool TryGetPrimaryKeyValue(IRealmObjectBase instance, out object value);
    }
}

namespace Realms.Exceptions
{
    public class RealmException : Exception
    {
        public RealmException(string message) : base(message)
        {
        }
    }

    public class RealmInvalidObjectException : RealmException
    {
        public RealmInvalidObjectException(string message) : base(message)
        {
        }
    }
}

// Namespaces the project imports without using a type from them.
namespace Realms.Dynamic
{
    internal static class Placeholder
    {
    }
}

namespace Realms.Schema
{
    internal static class Placeholder
    {
    }
}

namespace Realms.Sync
{
    internal static class Placeholder
    {
    }
}
