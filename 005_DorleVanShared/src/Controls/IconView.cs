/*
 * Shows an SVG icon from the Icons folder, tinted one solid colour and sized as a square. Setting
 * Icon resolves a path and loads the image. Setting TintColor replaces the tint transformation and
 * reloads the image so the new colour shows. IconSize writes both the width and the height
 * request.
 */
using System;
using FFImageLoading.Maui;
using FFImageLoading.Transformations;

namespace DorleVan.Shared.Controls
{
    public class IconView : SvgCachedImage
    {
        /// <summary>
        /// A name such as "close" becomes "Icons/close.svg"; a null or empty name is ignored and
        /// the current image stays.
        /// </summary>
        public static readonly BindableProperty IconProperty = BindableProperty.Create(nameof(Icon), typeof(string), typeof(string), "", BindingMode.TwoWay,
                                                                                        propertyChanged: (bindable, oldValue, newValue) =>
                                                                                        {
                                                                                            IconView iconView = (IconView)bindable;
                                                                                            if (newValue is string iconName && !string.IsNullOrEmpty(iconName))
                                                                                            {
                                                                                                iconView.TrySetSource($"Icons/{iconName}.svg");
                                                                                            }
                                                                                        });

        /// <summary>
        /// The callback routes changes made by bindings through the TintColor setter, since only
        /// that setter calls ApplyColor.
        /// </summary>
        public static readonly BindableProperty TintColorProperty = BindableProperty.Create(nameof(TintColor), typeof(Color), typeof(Color), Colors.Black,
                                                                                            BindingMode.TwoWay,
                                                                                            propertyChanged: (bindable, oldValue, newValue) =>
                                                                                            {
                                                                                                IconView iconView = (IconView)bindable;
                                                                                                iconView.TintColor = (Color)newValue;
                                                                                            });

        /// <summary>
        /// Width and height both take the value, so the icon box is square.
        /// </summary>
        public static readonly BindableProperty IconSizeProperty = BindableProperty.Create(nameof(IconSize), typeof(double), typeof(double), 20.0, BindingMode.TwoWay,
                                                                                           propertyChanged: (bindable, oldValue, newValue) =>
                                                                                           {
                                                                                               IconView iconView = (IconView)bindable;
                                                                                               iconView.WidthRequest  = (double)newValue;
                                                                                               iconView.HeightRequest = (double)newValue;
                                                                                           });
        public IconView()
        {
        }

        /// <summary>
        /// Any exception from assigning Source is caught and discarded, so a change of icon name
        /// does not throw to the caller.
        /// </summary>
        private void TrySetSource(string source)
        {
            try
            {
                Source = source;
            }
            catch (Exception)
            {
            }
        }

        public string Icon
        {
            get => (string)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public Color TintColor
        {
            get => (Color)GetValue(TintColorProperty);
            set
            {
                SetValue(TintColorProperty, value);
                ApplyColor(value);
            }
        }

        /// <summary>
        /// Converts the colour channels from the 0 to 1 range to integers from 0 to 255 by
        /// truncation; for example, a red of 0.5 gives 127. TryRemoveFirst is given a predicate
        /// matching TintTransformation before the new tint is added with EnableSolidColor set.
        /// ReloadImage then redraws the image with the updated transformations.
        /// </summary>
        private void ApplyColor(Color color)
        {
            Transformations.TryRemoveFirst(x => x is TintTransformation);
            Transformations.Add(new TintTransformation((int)(color.Red * 255), (int)(color.Green * 255), (int)(color.Blue * 255), (int)(color.Alpha * 255))
                                {
                                    EnableSolidColor = true
                                });
            ReloadImage();
        }

        public double IconSize
        {
            get => (double)GetValue(IconSizeProperty);
            set => SetValue(IconSizeProperty, value);
        }
    }
}
