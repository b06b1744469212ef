// Stand-in for DevExpress.Maui.Core's markup-extension bases: value conversion to the target type, and a dynamic base that pushes new values to its target.
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace DevExpress.Maui.Core.Internal {
    public abstract class MarkupExtensionBase : IMarkupExtension {
        /// <summary>
        /// Marks a value that was not given; Convert passes it through unchanged.
        /// </summary>
        public static readonly object Unset = new();

        public abstract object ProvideValue(IServiceProvider serviceProvider);

        /// <summary>
        /// Through the converter when one is given, else as is when it already fits, else from a
        /// string (or other value) by the type's TypeConverter, else by Convert.ChangeType.
        /// </summary>
        protected static object Convert(object value, Type type, IValueConverter converter, object parameter) {
            if(value == Unset)
                return Unset;
            if(converter != null)
                return converter.Convert(value, type, parameter, CultureInfo.CurrentUICulture);
            if(value == null || type.IsInstanceOfType(value))
                return value;
            var targetType = Nullable.GetUnderlyingType(type) ?? type;
            var typeConverter = TypeDescriptor.GetConverter(targetType);
            if(typeConverter.CanConvertFrom(value.GetType()))
                return typeConverter.ConvertFrom(null, CultureInfo.InvariantCulture, value);
            return System.Convert.ChangeType(value, targetType, CultureInfo.InvariantCulture);
        }

        internal static (BindableProperty property, PropertyInfo propertyInfo, object target) GetTarget(IServiceProvider serviceProvider) {
            var provideValueTarget = serviceProvider?.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget
                ?? throw new ArgumentException("serviceProvider does not provide valid IProvideValueTarget service.");
            return provideValueTarget.TargetObject is Setter setter
                ? (setter.Property, null, null)
                : (provideValueTarget.TargetProperty as BindableProperty, provideValueTarget.TargetProperty as PropertyInfo, provideValueTarget.TargetObject);
        }
    }

    /// <summary>
    /// Gives the current value and, while the target object lives, sets it again on every
    /// UpdateValue. A style Setter gets the value once and no updates.
    /// </summary>
    public abstract class DynamicMarkupExtensionBase : MarkupExtensionBase {
        WeakReference<object> target;
        BindableProperty targetProperty;
        PropertyInfo targetPropertyInfo;

        protected abstract object GetValue();
        protected abstract void Subscribe();
        protected abstract void Unsubscribe();
        protected abstract void OnBeforeProvideValue(Type propType);

        public override object ProvideValue(IServiceProvider serviceProvider) {
            var (property, propertyInfo, targetObject) = GetTarget(serviceProvider);
            var propType = property?.ReturnType ?? propertyInfo?.PropertyType
                ?? throw new InvalidOperationException("Cannot determine property type.");
            OnBeforeProvideValue(propType);
            if(targetObject != null && target == null) {
                target = new WeakReference<object>(targetObject);
                targetProperty = property;
                targetPropertyInfo = propertyInfo;
                Subscribe();
            }
            return GetValue();
        }

        /// <summary>
        /// Sets the current value on the target; once the target is gone it unsubscribes instead.
        /// </summary>
        protected void UpdateValue() {
            if(target == null)
                return;
            if(!target.TryGetTarget(out var targetObject)) {
                target = null;
                Unsubscribe();
                return;
            }
            var value = GetValue();
            if(targetProperty != null && targetObject is BindableObject bindable)
                bindable.SetValue(targetProperty, value);
            else
                targetPropertyInfo?.SetValue(targetObject, value);
        }
    }
}
