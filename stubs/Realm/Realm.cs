// Replacement of the Realm database (Realms): a stand-in written from the project's callers. It keeps the objects
// in memory and, on every commit that changes them, in a JSON file at the configuration's path.
using System.Collections;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Realms.Exceptions;

namespace Realms
{
    public class RealmConfiguration
    {
        /// <summary>A relative or missing path is taken in the personal folder (the home folder where no such folder exists), as "default.realm".</summary>
        public RealmConfiguration(string optionalPath = null) =>
            DatabasePath = Path.Combine(PersonalFolder, optionalPath ?? "default.realm");

        static string PersonalFolder => Environment.GetFolderPath(Environment.SpecialFolder.Personal) is { Length: > 0 } personal
            ? personal : Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

        public string DatabasePath { get; }

        public ulong SchemaVersion { get; set; }
    }

    public sealed class Transaction : IDisposable
    {
        private Realm _realm;

        internal Transaction(Realm realm) => _realm = realm;

        public void Commit() => End(true);

        /// <summary>Without Commit the changes made since BeginWrite are rolled back.</summary>
        public void Dispose() => End(false);

        private void End(bool commit)
        {
            var realm = _realm;
            _realm = null;
            realm?.EndWrite(commit);
        }
    }

    public sealed class Realm : IDisposable
    {
        private static readonly Dictionary<string, Realm> Open = new();
        private static readonly HashSet<INotifier> Listening = new(ReferenceEqualityComparer.Instance);

        internal readonly object Sync = new();
        private readonly string _path;
        private readonly ulong _schemaVersion;
        private readonly Dictionary<Type, List<Row>> _tables = new();
        private readonly Dictionary<(Type, object), Row> _keys = new();
        private readonly Dictionary<RealmObjectBase, RealmObjectBase> _copying = new(ReferenceEqualityComparer.Instance);
        private readonly SemaphoreSlim _writeLock = new(1, 1);
        private Dictionary<long, string> _saved = new();
        private long _nextOid = 1;
        private int _writer, _depth;

        /// <summary>Bumped by every change, so query results know when to evaluate again.</summary>
        internal long Mutations;

        /// <summary>Raised after a commit that changed what is stored.</summary>
        public event EventHandler RealmChanged;

        private Realm(RealmConfiguration config)
        {
            _path = Path.GetFullPath(config.DatabasePath);
            _schemaVersion = config.SchemaVersion;
            // The schemaVersion written to the file is never read back, and no migration runs;
            // real Realm checks the schema version on open and can require a migration.
            if (File.Exists(_path)) Load();
        }

        /// <summary>One instance per file (null: the default configuration); after Dispose the next call loads the file again.</summary>
        public static Realm GetInstance(RealmConfiguration config)
        {
            config ??= new RealmConfiguration();
            lock (Open)
            {
                var path = Path.GetFullPath(config.DatabasePath);
                // One instance per full path is shared by every caller and every thread, with no
                // thread check; real Realm gives thread-confined instances and throws when one is
                // used from another thread.
                if (!Open.TryGetValue(path, out var realm)) Open[path] = realm = new Realm(config);
                return realm;
            }
        }

        /// <summary>
        /// Dispose only drops the instance from the per-path table and leaves it usable, whereas a
        /// disposed real Realm throws when used.
        /// </summary>
        public void Dispose()
        {
            lock (Open)
                if (Open.TryGetValue(_path, out var realm) && realm == this) Open.Remove(_path);
        }

        internal bool IsInTransaction => _writer == Environment.CurrentManagedThreadId;

        public Transaction BeginWrite()
        {
            if (IsInTransaction) throw new RealmException("The Realm is already in a write transaction.");
            _writeLock.Wait();
            _writer = Environment.CurrentManagedThreadId;
            return new Transaction(this);
        }

        public void Write(Action action)
        {
            using var transaction = BeginWrite();
            action();
            transaction.Commit();
        }

        /// <summary>Queries are live and commits notify at once, so there is nothing left to catch up with.</summary>
        public bool Refresh() => true;

        internal void EndWrite(bool commit)
        {
            var changed = false;
            var cells = new List<(RealmObjectBase Owner, string Property)>();
            var types = new HashSet<string>();
            try
            {
                lock (Sync)
                {
                    if (commit) changed = Save(cells, types);
                    else Rollback();
                }
            }
            finally
            {
                _writer = 0;
                _writeLock.Release();
            }

            // Realm-wide and collection listeners run here, synchronously on the committing
            // thread, once the write lock is released; real Realm delivers its notifications later
            // through the thread's synchronization context.
            if (changed) Notify(types);
            foreach (var (owner, property) in cells) owner.NotifyChanged(property);
        }

        public IQueryable<T> All<T>() where T : RealmObjectBase => new RealmQuery<T>(this, null);

        /// <summary>
        /// A null key finds nothing here, because a row whose primary key is null is never put in
        /// the key index, and a second such object can be added without an error; real Realm allows
        /// a null primary key on nullable key types, finds that object and rejects a duplicate.
        /// </summary>
        public T Find<T>(long? primaryKey) where T : RealmObjectBase => FindRow(typeof(T), primaryKey)?.Owner as T;

        public T Find<T>(string primaryKey) where T : RealmObjectBase => FindRow(typeof(T), primaryKey)?.Owner as T;

        /// <summary>Stores obj with what it links to; with update an object with the same primary key takes the new
        /// values. Returns the managed object.</summary>
        public T Add<T>(T obj, bool update = false) where T : RealmObjectBase
        {
            lock (Sync)
            {
                RequireWrite();
                return (T)AddCore(obj, update);
            }
        }

        public void Remove(RealmObjectBase obj)
        {
            lock (Sync)
            {
                RequireWrite();
                // An object this realm does not manage is matched to a stored row by its primary
                // key, and that row is removed; real Realm throws for an object it does not
                // manage.
                var row = obj._realm == this ? obj._row : FindRow(obj.GetType(), Model.Of(obj.GetType()).KeyOf(obj));
                if (row == null) throw new RealmException("Only objects managed by this realm can be removed.");
                row.Removed = true;
                Mutations++;
            }
        }

        public void RemoveAll<T>() where T : RealmObjectBase
        {
            lock (Sync)
            {
                RequireWrite();
                foreach (var row in Table(typeof(T))) row.Removed = true;
                Mutations++;
            }
        }

        internal List<T> Snapshot<T>()
        {
            lock (Sync) return Table(typeof(T)).Where(r => !r.Removed).Select(r => (T)(object)r.Owner).ToList();
        }

        internal static void Track(INotifier collection, bool listening)
        {
            lock (Listening)
                if (listening) Listening.Add(collection);
                else Listening.Remove(collection);
        }

        internal object Read(RealmObjectBase obj, string column)
        {
            lock (Sync)
            {
                var row = Valid(obj);
                return row.Values.TryGetValue(column, out var value) ? value : row.Model.Default(column);
            }
        }

        internal void Write(RealmObjectBase obj, string column, object value, bool unique)
        {
            lock (Sync)
            {
                RequireWrite();
                var row = Valid(obj);
                if (unique && row.Values.TryGetValue(column, out var old) && !Equals(old, value))
                    throw new RealmException("The primary key of a managed object cannot be changed.");
                row.Values[column] = value is RealmObjectBase link ? AddCore(link, true) : value;
                Mutations++;
            }
        }

        internal IList<T> GetList<T>(RealmObjectBase obj, string column)
        {
            lock (Sync)
            {
                var row = Valid(obj);
                if (!row.Values.TryGetValue(column, out var list) || list == null) row.Values[column] = list = new RealmList<T>(this);
                return (IList<T>)list;
            }
        }

        internal RealmObjectBase AddCore(RealmObjectBase obj, bool update)
        {
            ArgumentNullException.ThrowIfNull(obj);
            if (obj._realm == this) return obj._row.Removed ? throw new RealmInvalidObjectException("The object has been removed from the realm.") : obj;
            if (_copying.TryGetValue(obj, out var copiedInto)) return copiedInto;
            var model = Model.Of(obj.GetType());
            var key = model.KeyOf(obj);
            var existing = FindRow(model.Type, key);
            if (existing != null && !update)
                throw new RealmException($"An object of type {model.Type.Name} with primary key {key} already exists.");
            _depth++;
            Mutations++;
            try
            {
                return model.RowBacked ? AddRow(obj, model, key, existing, update) : AddPlain(obj, model, key, existing, update);
            }
            finally
            {
                if (--_depth == 0) _copying.Clear();
            }
        }

        /// <summary>A woven object joins the row of its key (or a new one), then its values move into that row.</summary>
        private RealmObjectBase AddRow(RealmObjectBase obj, Model model, object key, Row existing, bool update)
        {
            var values = model.Helper == null ? model.Columns.Where(c => c != model.Key).Select(c => (c, c.Prop.GetValue(obj))).ToList() : null;
            var row = existing ?? NewRow(obj, model, key);
            if (existing == null && key != null) row.Values[model.Key?.Name ?? "Id"] = key;
            obj._realm = this;
            obj._row = row;
            if (model.Helper != null)
            {
                model.Helper.CopyToRealm(obj, update, false);
                return obj;
            }

            foreach (var (column, value) in values)
            {
                if (column.Item == null)
                {
                    column.Prop.SetValue(obj, value);
                    continue;
                }

                // The getter caches the unmanaged list in a field: clear it so the getter gives the managed list.
                foreach (var field in model.ListFields)
                    if (ReferenceEquals(field.GetValue(obj), value)) field.SetValue(obj, null);
                CollectionExtensions.Populate((IEnumerable)value, (IList)column.Prop.GetValue(obj), update);
            }

            return obj;
        }

        /// <summary>A plain object is stored itself; with an existing key its values are copied into the stored one.</summary>
        private RealmObjectBase AddPlain(RealmObjectBase obj, Model model, object key, Row existing, bool update)
        {
            var target = existing?.Owner ?? obj;
            if (existing == null) NewRow(obj, model, key);
            else _copying[obj] = target;
            foreach (var column in model.Columns)
            {
                var value = column.Field.GetValue(obj);
                if (column.Item != null)
                {
                    var items = (value as IEnumerable)?.Cast<object>().Select(x => x is RealmObjectBase o ? AddCore(o, update) : x).ToList();
                    var list = (IList)column.Field.GetValue(target);
                    if (list == null) column.Field.SetValue(target, list = Model.NewList(column.Item, null));
                    list.Clear();
                    items?.ForEach(x => list.Add(x));
                    continue;
                }

                if (value is RealmObjectBase link) value = AddCore(link, update);
                var old = column.Field.GetValue(target);
                column.Field.SetValue(target, value);
                if (target != obj && !Equals(old, value)) target.NotifyChanged(column.Prop.Name);
            }

            return target;
        }

        private Row NewRow(RealmObjectBase obj, Model model, object key)
        {
            var row = new Row { Oid = _nextOid++, Model = model, Owner = obj };
            obj._realm = this;
            obj._row = row;
            Table(model.Type).Add(row);
            if (key != null) _keys[(model.Type, Norm(key))] = row;
            return row;
        }

        private Row FindRow(Type type, object key)
        {
            if (key == null) return null;
            lock (Sync) return _keys.TryGetValue((type, Norm(key)), out var row) && !row.Removed ? row : null;
        }

        private static object Norm(object key) => key is int i ? (long)i : key;

        private List<Row> Table(Type type)
        {
            if (!_tables.TryGetValue(type, out var table)) _tables[type] = table = new List<Row>();
            return table;
        }

        private IEnumerable<Row> Rows => _tables.Values.SelectMany(t => t).OrderBy(r => r.Oid);

        private void RequireWrite()
        {
            if (!IsInTransaction) throw new RealmException("Cannot modify managed objects outside of a write transaction.");
        }

        private static Row Valid(RealmObjectBase obj) =>
            obj._row.Removed ? throw new RealmInvalidObjectException("The object has been removed from the realm.") : obj._row;

        /// <summary>Adds objects that were linked after their holder was added, drops links to removed objects,
        /// and writes the file when anything stored has changed.</summary>
        private bool Save(List<(RealmObjectBase Owner, string Property)> cells, HashSet<string> types)
        {
            foreach (var row in Rows.Where(r => !r.Removed).ToList())
            foreach (var (name, value) in row.Model.Cells(row))
            {
                // The realm cannot see field writes on plain objects, so an object linked into one
                // after it was added becomes managed only here, at commit; real Realm manages a
                // linked object as soon as the property is set.
                if (value is RealmObjectBase o && (o._realm != this || o._row.Removed))
                    row.Model.SetCell(row, name, o.IsManaged ? null : AddCore(o, true));
                else if (value is IList list && value is not string)
                    for (var i = list.Count - 1; i >= 0; i--)
                        if (list[i] is RealmObjectBase x && (x._realm != this || x._row.Removed))
                        {
                            if (x.IsManaged) list.RemoveAt(i);
                            else list[i] = AddCore(x, true);
                        }
            }

            Compact();
            var now = Rows.ToDictionary(r => r.Oid, r => Serialize(r));
            if (now.Count == _saved.Count && now.All(x => _saved.TryGetValue(x.Key, out var s) && s == x.Value)) return false;
            // Plain objects raise nothing when a property is set: as Realm does for managed objects, the commit tells their listeners what changed.
            var rows = Rows.ToDictionary(r => r.Oid);
            foreach (var (oid, json) in now)
                if (!rows[oid].Model.RowBacked && _saved.TryGetValue(oid, out var old) && old != json && Parse(old) is var before)
                    cells.AddRange(Parse(json).Properties().Where(p => !JToken.DeepEquals(p.Value, before[p.Name])).Select(p => (rows[oid].Owner, rows[oid].Model.PropertyName(p.Name))));
            // The classes whose objects were added, changed or removed: only queries over them are told.
            types.UnionWith(now.Where(x => !_saved.TryGetValue(x.Key, out var s) || s != x.Value).Select(x => rows[x.Key].Model.TypeName));
            types.UnionWith(_saved.Where(x => !now.ContainsKey(x.Key)).Select(x => (string)Parse(x.Value)["$type"]));
            _saved = now;
            Mutations++;
            Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
            var tmp = _path + ".tmp";
            File.WriteAllText(tmp, $"{{\"schemaVersion\":{_schemaVersion},\"objects\":[\n{string.Join(",\n", now.Values)}\n]}}");
            File.Move(tmp, _path, true);
            return true;
        }

        /// <summary>Puts back what the last commit stored: new objects go, removed and changed ones return.</summary>
        private void Rollback()
        {
            var rows = Rows.ToDictionary(r => r.Oid);
            foreach (var row in rows.Values) row.Removed = !_saved.ContainsKey(row.Oid);
            foreach (var row in rows.Values.Where(r => !r.Removed))
                if (Serialize(row) is var now && now != _saved[row.Oid]) Apply(row, Parse(_saved[row.Oid]), rows);

            Compact();
            Mutations++;
        }

        private void Compact()
        {
            foreach (var table in _tables.Values) table.RemoveAll(r => r.Removed);
            _keys.Clear();
            foreach (var row in Rows)
                if (row.Model.KeyOf(row) is { } key) _keys[(row.Model.Type, Norm(key))] = row;
        }

        private void Load()
        {
            var doc = Parse(File.ReadAllText(_path));
            var rows = new Dictionary<long, Row>();
            var items = new List<(Row Row, JObject Json)>();
            foreach (JObject json in doc["objects"]!)
            {
                var type = Type.GetType((string)json["$type"]!);
                if (type == null) continue;
                var row = new Row { Oid = (long)json["$id"]!, Model = Model.Of(type), Owner = (RealmObjectBase)Activator.CreateInstance(type, true) };
                row.Owner._realm = this;
                row.Owner._row = row;
                rows[row.Oid] = row;
                items.Add((row, json));
                Table(type).Add(row);
            }

            foreach (var (row, json) in items) Apply(row, json, rows);
            _nextOid = rows.Keys.DefaultIfEmpty(0).Max() + 1;
            Compact();
            _saved = Rows.ToDictionary(r => r.Oid, r => Serialize(r));
        }

        private static JObject Parse(string json)
        {
            using var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None };
            return JObject.Load(reader);
        }

        private void Apply(Row row, JObject json, Dictionary<long, Row> rows)
        {
            var model = row.Model;
            if (model.RowBacked) row.Values.Clear();
            foreach (var cell in json.Properties().Where(p => !p.Name.StartsWith('$')))
            {
                if (model.ByName.TryGetValue(cell.Name, out var column))
                    model.SetCell(row, cell.Name, FromToken(cell.Value, column.Prop.PropertyType, rows, model.RowBacked));
                else if (model.RowBacked)
                    row.Values[cell.Name] = (cell.Value as JValue)?.Value;
            }
        }

        private object FromToken(JToken token, Type type, Dictionary<long, Row> rows, bool rowBacked)
        {
            if (token.Type == JTokenType.Null) return null;
            if (token is JObject link) return rows.TryGetValue((long)link["$ref"]!, out var row) && !row.Removed ? row.Owner : null;
            var item = Model.ListItemType(type);
            if (item == null) return token.ToObject(type);
            var list = Model.NewList(item, rowBacked ? this : null);
            foreach (var x in token)
                if (FromToken(x, item, rows, rowBacked) is var value && (value != null || !typeof(RealmObjectBase).IsAssignableFrom(item)))
                    list.Add(value);
            return list;
        }

        private static string Serialize(Row row)
        {
            var text = new StringWriter();
            using var writer = new JsonTextWriter(text);
            writer.WriteStartObject();
            writer.WritePropertyName("$type");
            writer.WriteValue(row.Model.TypeName);
            writer.WritePropertyName("$id");
            writer.WriteValue(row.Oid);
            foreach (var (name, value) in row.Model.Cells(row))
            {
                writer.WritePropertyName(name);
                WriteValue(writer, value);
            }

            writer.WriteEndObject();
            writer.Flush();
            return text.ToString();
        }

        private static void WriteValue(JsonWriter writer, object value)
        {
            switch (value)
            {
                case RealmObjectBase o when o._row is { Removed: false } row:
                    writer.WriteStartObject();
                    writer.WritePropertyName("$ref");
                    writer.WriteValue(row.Oid);
                    writer.WriteEndObject();
                    break;
                case null or RealmObjectBase:
                    writer.WriteNull();
                    break;
                case string or DateTimeOffset or DateTime or decimal:
                case var _ when value.GetType().IsPrimitive:
                    writer.WriteValue(value);
                    break;
                case IList list:
                    writer.WriteStartArray();
                    foreach (var item in list) WriteValue(writer, item);
                    writer.WriteEndArray();
                    break;
                default:
                    JToken.FromObject(value).WriteTo(writer);
                    break;
            }
        }

        private void Notify(HashSet<string> types)
        {
            RealmChanged?.Invoke(this, EventArgs.Empty);
            List<INotifier> live;
            lock (Listening) live = Listening.ToList();
            live.Where(c => c.Watches(types)).ToList().ForEach(c => c.Reset());
        }
    }
}
