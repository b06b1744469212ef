/*
 * Dynamic markup extension that yields the Portrait or Landscape value for the current
 * orientation. OnBeforeProvideValue converts both to the target type into private fields, GetValue
 * lets ON.Orientation choose between them, and an orientation-change subscription re-runs
 * UpdateValue.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace DevExpress.Maui.Core {
    public class OnOrientationExtension : Internal.DynamicMarkupExtensionBase {
        public Object? Landscape { get; set; } = Unset;
        public Object? Portrait { get; set; } = Unset;
        public IValueConverter? Converter { get; set; }
        public object? ConverterParameter { get; set; }
        object? landscape;
        object? portrait;
        IDisposable? orientationSubscription;
        protected override object? GetValue() {
            return ON.Orientation(portrait, landscape);
        }
        /// <summary>
        /// The returned handle is kept so Unsubscribe can dispose it; before Subscribe runs it is
        /// null and Unsubscribe does nothing.
        /// </summary>
        protected override void Subscribe() => orientationSubscription = ON.OrientationChanged(this, OnOrientationChanged);
        protected override void Unsubscribe() => orientationSubscription?.Dispose();
        protected override void OnBeforeProvideValue(Type propType) {
            landscape = Convert(Landscape, propType, Converter, ConverterParameter);
            portrait = Convert(Portrait, propType, Converter, ConverterParameter);
        }
        void OnOrientationChanged(object? sender) => UpdateValue();
    }
}
