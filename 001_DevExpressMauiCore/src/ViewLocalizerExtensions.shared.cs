/*
 * Markup extension base that returns a localized string for an enum Id. Subclasses register
 * defaults with AddString under keys of the form type name, dot, member, such as Caption.Title for
 * member Title of an enum Caption; lookup prefers Localizer.DXStringLoader and falls back to the
 * registered default.
 */
using System;
using System.Collections.Generic;
using Microsoft.Maui.Controls.Xaml;

namespace DevExpress.Maui.Core {
    public abstract class ViewLocalizerBase<TEnum> : IMarkupExtension<string> where TEnum : struct {
        class Info {
            public string? StringKey { get; set; }
            public string? Value { get; set; }
        }
        /// <summary>
        /// Static per closed generic type, so each TEnum has its own table; registering the same
        /// key twice throws from Dictionary.Add.
        /// </summary>
        static readonly Dictionary<TEnum, Info> Strings = new();
        static string EnumValueToKey(TEnum key) => $"{typeof(TEnum).Name}.{key}";
        protected static void AddString(TEnum key, string value) {
            string stringKey = EnumValueToKey(key);
            Strings.Add(key, new Info { StringKey = stringKey, Value = value });
        }
        protected static bool TryGetString(TEnum key, out string value) {
            // An unregistered Id throws instead of returning false.
            if(!Strings.TryGetValue(key, out var info))
                throw new InvalidOperationException();
            if(Localizer.DXStringLoader != null && Localizer.DXStringLoader.TryGetString(info.StringKey, out value))
                return true;
            value = info.Value;
            return true;
        }
        public TEnum Id { get; set; }
        string IMarkupExtension<string>.ProvideValue(IServiceProvider serviceProvider) {
            TryGetString(Id, out string value);
            return value;
        }
        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ((IMarkupExtension<string>)this).ProvideValue(serviceProvider);
    }
}
