// Replacement of the Realm database (Realms): a stand-in written from the project's callers. What is stored of each model type.
using System.Collections;
using System.Collections.Concurrent;
using System.Reflection;
using Realms.Weaving;

namespace Realms
{
    /// <summary>One stored object. Woven ("row-backed") types keep their values in Values, shared by every
    /// instance that was added under the same primary key; plain types keep them in Owner's fields.</summary>
    internal sealed class Row
    {
        internal long Oid;
        internal Model Model;
        internal RealmObjectBase Owner;
        internal bool Removed;
        internal readonly Dictionary<string, object> Values = new();
    }

    internal sealed class Column
    {
        internal string Name;
        internal PropertyInfo Prop;
        internal FieldInfo Field; // the auto-property's backing field (plain types)
        internal Type Item;       // element type of an IList<T> column
    }

    internal sealed class Model
    {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly ConcurrentDictionary<Type, Model> Cache = new();

        internal readonly Type Type;
        internal readonly string TypeName;
        internal readonly IRealmObjectHelper Helper;
        internal readonly bool RowBacked;
        internal readonly Column Key;
        internal readonly List<Column> Columns = new();
        internal readonly Dictionary<string, Column> ByName = new();
        internal readonly List<FieldInfo> ListFields = new();

        internal static Model Of(Type type) => Cache.GetOrAdd(type, t => new Model(t));

        private Model(Type type)
        {
            Type = type;
            TypeName = $"{type.FullName}, {type.Assembly.GetName().Name}";
            var woven = type.GetCustomAttribute<WovenAttribute>();
            if (woven != null) Helper = (IRealmObjectHelper)Activator.CreateInstance(woven.HelperType, true);
            var props = new List<(PropertyInfo Prop, FieldInfo Field)>();
            for (var t = type; t != null && t != typeof(RealmObject) && t != typeof(RealmObjectBase); t = t.BaseType)
            {
                foreach (var p in t.GetProperties(Members))
                    if (p.GetMethod != null && p.GetIndexParameters().Length == 0 && p.GetCustomAttribute<IgnoredAttribute>() == null)
                        props.Add((p, t.GetField($"<{p.Name}>k__BackingField", Members)));
                ListFields.AddRange(t.GetFields(Members).Where(f => typeof(IEnumerable).IsAssignableFrom(f.FieldType) && f.FieldType != typeof(string)));
            }

            // Woven code (IsManaged ? GetValue(..) : field) has no auto-properties to store.
            RowBacked = Helper != null || props.All(x => x.Field == null);
            foreach (var (p, f) in props)
            {
                var item = ListItemType(p.PropertyType);
                if ((f != null) == RowBacked || p.SetMethod == null && item == null) continue;
                var c = new Column { Name = p.GetCustomAttribute<MapToAttribute>()?.Mapping ?? p.Name, Prop = p, Field = f, Item = item };
                if (!ByName.TryAdd(c.Name, c)) continue;
                Columns.Add(c);
                if (p.GetCustomAttribute<PrimaryKeyAttribute>() != null) Key = c;
            }
        }

        internal static Type ListItemType(Type t) =>
            t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IList<>) ? t.GetGenericArguments()[0] : null;

        internal static IList NewList(Type item, Realm realm) => realm == null
            ? (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(item))
            : (IList)Activator.CreateInstance(typeof(RealmList<>).MakeGenericType(item), realm);

        /// <summary>Get-only lists of unmanaged plain objects start empty, so JSON can fill them.</summary>
        internal void FillLists(RealmObjectBase obj)
        {
            if (RowBacked) return;
            foreach (var c in Columns)
                if (c.Item != null && c.Prop.SetMethod == null && c.Field.GetValue(obj) == null)
                    c.Field.SetValue(obj, NewList(c.Item, null));
        }

        internal string PropertyName(string column) => ByName.TryGetValue(column, out var c) ? c.Prop.Name : column;

        internal object Default(string column) =>
            ByName.TryGetValue(column, out var c) && c.Prop.PropertyType.IsValueType ? Activator.CreateInstance(c.Prop.PropertyType) : null;

        /// <summary>The primary key of an object that is not yet managed, or null.</summary>
        internal object KeyOf(RealmObjectBase obj)
        {
            if (Helper != null) return Helper.TryGetPrimaryKeyValue(obj, out var value) ? value : null;
            return Key?.Prop.GetValue(obj);
        }

        internal object KeyOf(Row row) =>
            RowBacked ? row.Values.GetValueOrDefault(Key?.Name ?? "Id") : Key?.Field.GetValue(row.Owner);

        /// <summary>The stored cells of a row: column name and value.</summary>
        internal IEnumerable<(string Name, object Value)> Cells(Row row) => RowBacked
            ? row.Values.Select(x => (x.Key, x.Value)).ToList()
            : Columns.Select(c => (c.Name, c.Field.GetValue(row.Owner))).ToList();

        internal void SetCell(Row row, string name, object value)
        {
            if (RowBacked) row.Values[name] = value;
            else ByName[name].Field.SetValue(row.Owner, value);
        }
    }
}
