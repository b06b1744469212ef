// Stand-in for ReactiveUI.Fody.Helpers' ToPropertyEx (package not served): each value is written into the
// [ObservableAsProperty] auto-property's compiler backing field and announced with RaisePropertyChanged.
using System.Linq.Expressions;
using System.Reactive.Concurrency;
using System.Reflection;

namespace ReactiveUI.Fody.Helpers
{
    public static class ObservableAsPropertyExtensions
    {
        public static ObservableAsPropertyHelper<TRet> ToPropertyEx<TObj, TRet>(
            this IObservable<TRet> item,
            TObj source,
            Expression<Func<TObj, TRet>> property,
            TRet initialValue = default,
            bool deferSubscription = false,
            IScheduler scheduler = null)
            where TObj : ReactiveObject
        {
            var body = property.Body is UnaryExpression { NodeType: ExpressionType.Convert } convert ? convert.Operand : property.Body;
            var propertyInfo = (body as MemberExpression)?.Member as PropertyInfo
                               ?? throw new ArgumentException("Expected a property access, e.g. x => x.Property", nameof(property));
            var name = propertyInfo.Name;
            var backingField = propertyInfo.DeclaringType!.GetField($"<{name}>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic)
                               ?? throw new ArgumentException($"{propertyInfo.DeclaringType}.{name} is not an auto-property", nameof(property));

            return new ObservableAsPropertyHelper<TRet>(
                item,
                value =>
                {
                    backingField.SetValue(source, value);
                    source.RaisePropertyChanged(name);
                },
                _ => source.RaisePropertyChanging(name),
                initialValue,
                deferSubscription,
                scheduler);
        }

        /// <summary>
        /// Source-first form of ToPropertyEx: <c>this.ToPropertyEx(observable, x => x.Property)</c>.
        /// </summary>
        public static ObservableAsPropertyHelper<TRet> ToPropertyEx<TObj, TRet>(
            this TObj source,
            IObservable<TRet> item,
            Expression<Func<TObj, TRet>> property,
            TRet initialValue = default,
            IScheduler scheduler = null)
            where TObj : ReactiveObject =>
            item.ToPropertyEx(source, property, initialValue, scheduler: scheduler);
    }
}
