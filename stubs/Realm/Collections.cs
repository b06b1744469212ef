// Replacement of the Realm database (Realms): a stand-in written from the project's callers. Live queries,
// managed lists and the collections that notify after commits.
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq.Expressions;

namespace Realms
{
    /// <summary>Results of a query or a model's list that raise CollectionChanged (Reset) after each commit
    /// that changed the stored data (a query: objects of its class or of the classes it links to). The object is also an IList&lt;T&gt; (the sender of the event).</summary>
    public interface IRealmCollection<T> : IReadOnlyList<T>, INotifyCollectionChanged
    {
    }

    public static class CollectionExtensions
    {
        public static IRealmCollection<T> AsRealmCollection<T>(this IQueryable<T> query) =>
            query as IRealmCollection<T> ?? new RealmCollection<T>(query as RealmQuery<T> ?? throw new ArgumentException("Not a query of a realm.", nameof(query)), null);

        public static IRealmCollection<T> AsRealmCollection<T>(this IList<T> list) =>
            list as IRealmCollection<T> ?? new RealmCollection<T>(null, list ?? throw new ArgumentNullException(nameof(list)));

        /// <summary>Makes target hold the items of source (none when null), adding objects to the target's realm.</summary>
        public static void PopulateCollection<T>(this IList<T> source, IList<T> target, bool update, bool skipDefaults) =>
            Populate(source, (IList)target, update);

        internal static void Populate(IEnumerable source, IList target, bool update)
        {
            var realm = (target as IRealmList)?.Realm;
            var items = source?.Cast<object>().ToList() ?? new List<object>();
            target.Clear();
            foreach (var item in items) target.Add(item is RealmObjectBase o && realm != null ? realm.AddCore(o, update) : item);
        }
    }

    internal interface INotifier
    {
        void Reset();

        bool Watches(ICollection<string> types);
    }

    internal interface IRealmList
    {
        Realm Realm { get; }
    }

    /// <summary>A list held by a managed woven object; objects put into it are added to the realm.</summary>
    internal sealed class RealmList<T> : Collection<T>, IRealmList
    {
        public RealmList(Realm realm) => Realm = realm;

        public Realm Realm { get; }

        protected override void InsertItem(int index, T item) => base.InsertItem(index, Adopt(item));

        protected override void SetItem(int index, T item) => base.SetItem(index, Adopt(item));

        private T Adopt(T item) => item is RealmObjectBase o && !o.IsManaged ? (T)(object)Realm.Add(o, true) : item;
    }

    internal sealed class RealmCollection<T> : IRealmCollection<T>, IList<T>, INotifier
    {
        private readonly RealmQuery<T> _query;
        private readonly IList<T> _list;
        private List<T> _results;
        private long _resultsAt;

        private NotifyCollectionChangedEventHandler _changed;

        public RealmCollection(RealmQuery<T> query, IList<T> list)
        {
            _query = query;
            _list = list;
        }

        /// <summary>While it has handlers the collection is held by the realm, as a notification token would be.</summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged
        {
            add
            {
                _changed += value;
                Realm.Track(this, true);
            }
            remove
            {
                _changed -= value;
                if (_changed == null) Realm.Track(this, false);
            }
        }

        private IList<T> Items
        {
            get
            {
                if (_list != null) return _list;
                var at = _query.Realm.Mutations;
                if (_results == null || _resultsAt != at) (_results, _resultsAt) = (_query.ToList(), at);
                return _results;
            }
        }

        private IList<T> Writable => _list ?? throw new NotSupportedException("Query results cannot be changed.");

        public bool Watches(ICollection<string> types) =>
            _list != null || types.Contains(Model.Of(typeof(T)).TypeName)
            || Model.Of(typeof(T)).Columns.Select(c => c.Item ?? c.Prop.PropertyType).Any(t => typeof(RealmObjectBase).IsAssignableFrom(t) && types.Contains(Model.Of(t).TypeName));

        public void Reset()
        {
            _results = null;
            _changed?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public T this[int index]
        {
            get => Items[index];
            set => Writable[index] = value;
        }

        public int Count => Items.Count;
        public bool IsReadOnly => _list == null || _list.IsReadOnly;
        public IEnumerator<T> GetEnumerator() => Items.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public int IndexOf(T item) => Items.IndexOf(item);
        public bool Contains(T item) => Items.Contains(item);
        public void CopyTo(T[] array, int arrayIndex) => Items.CopyTo(array, arrayIndex);
        public void Add(T item) => Writable.Add(item);
        public void Insert(int index, T item) => Writable.Insert(index, item);
        public bool Remove(T item) => Writable.Remove(item);
        public void RemoveAt(int index) => Writable.RemoveAt(index);
        public void Clear() => Writable.Clear();
    }

    /// <summary>A query over what the realm holds when it is enumerated (LINQ to objects on a snapshot).</summary>
    internal sealed class RealmQuery<T> : IOrderedQueryable<T>, IQueryProvider, IRoot
    {
        public RealmQuery(Realm realm, Expression expression)
        {
            Realm = realm;
            Expression = expression ?? Expression.Constant(this, typeof(IQueryable<T>));
        }

        public Realm Realm { get; }
        public Expression Expression { get; }
        public Type ElementType => typeof(T);
        public IQueryProvider Provider => this;

        public IEnumerator<T> GetEnumerator() =>
            (Bind(Expression) is var e && e is ConstantExpression c ? (IEnumerable<T>)c.Value : new EnumerableQuery<T>(e)).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public IQueryable CreateQuery(Expression expression) => throw new NotSupportedException();

        public IQueryable<TElement> CreateQuery<TElement>(Expression expression) => new RealmQuery<TElement>(Realm, expression);

        public object Execute(Expression expression) => Array.Empty<T>().AsQueryable().Provider.Execute(Bind(expression));

        public TResult Execute<TResult>(Expression expression) => Array.Empty<T>().AsQueryable().Provider.Execute<TResult>(Bind(expression));

        private static Expression Bind(Expression expression) => new Binder().Visit(expression);

        Expression IRoot.Snapshot() => Expression.Constant(Realm.Snapshot<T>().AsQueryable(), typeof(IQueryable<T>));
    }

    internal interface IRoot
    {
        Expression Snapshot();
    }

    /// <summary>Puts the current objects of the realm in place of each query root.</summary>
    internal sealed class Binder : ExpressionVisitor
    {
        protected override Expression VisitConstant(ConstantExpression node) =>
            node.Value is IRoot root && node.Value is IQueryable q && q.Expression == node ? root.Snapshot() : node;
    }
}
