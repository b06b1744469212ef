/*
 * Extends SmartTabLayout so that text color and all-caps settings reach every tab that is a
 * TextView, and can shrink the text of all such tabs together while any one of them wraps. The
 * screen density is read when the layout is built from a context, and is used to turn pixel text
 * sizes into dp. The shrink runs as posted callbacks that reduce every tab by 1 dp and then post a
 * new check of each tab. The _isShrinkPending flag makes sure only one shrink round is in flight
 * at a time.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using DorleVan.Shared.Repositories;
using Splat;
using System;

namespace Com.Ogaclejapan.Smarttablayout
{
    public class SmartTabLayoutPro : SmartTabLayout
    {
        /// <summary>
        /// Pixels per dp, taken from the display metrics. TextSize is reported in pixels, so it is
        /// divided by this value before being set back in dp, and multiplied by 10 to give the 10
        /// dp floor for shrinking.
        /// </summary>
        private readonly float _density;
        private readonly bool _isCustomFontEnabled;

        private bool _allCaps;
        /// <summary>
        /// Set while a shrink round waits for relayout. Checks that run in the meantime return at
        /// once, so one round shrinks each tab only once.
        /// </summary>
        private bool _isShrinkPending;
        protected SmartTabLayoutPro(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public SmartTabLayoutPro(Context context, IAttributeSet attr) : base(context, attr)
        {
            _density = context.Resources.DisplayMetrics.Density;
            _isCustomFontEnabled = Locator.Current.GetService<IAppSettingsRepository>()
                .BuildSettings.IsCustomFontEnabled;
        }

        public SmartTabLayoutPro(Context context, IAttributeSet attr, int defStyle) : base(context, attr, defStyle)
        {
            _density = context.Resources.DisplayMetrics.Density;
            _isCustomFontEnabled = Locator.Current.GetService<IAppSettingsRepository>()
                .BuildSettings.IsCustomFontEnabled;
        }

        private void ShrinkTextUntilSingleLine(TextView textView)
        {
            textView.Post(() =>
            {
                if (_isShrinkPending)
                {
                    return;
                }
                // Example with density 2: the floor is 20 px. A 28 px tab that wraps resets every
                // tab, so 28 / 2 - 1 = 13 dp, which is 26 px. Rounds stop once no tab wraps or the
                // text reaches 20 px or less.
                if (textView.LineCount > 1 && textView.TextSize > _density * 10)
                {
                    _isShrinkPending = true;
                    for (var i = 0; i < TabStrip.ChildCount; i++)
                    {
                        var tab = GetTabAt(i) as TextView;
                        if (tab != null)
                        {
                            // Setting textview paint.textSize directly messes with text style
                            // (byte 4 bits). We need to divide the scaled density(!!)
                            tab.SetTextSize(ComplexUnitType.Dip, tab.TextSize / _density - 1f);
                        }
                    }
                    // One check per tab is scheduled after relayout, and only the first that still
                    // wraps shrinks again, so shrinking repeats one dp per layout pass until it fits.
                    textView.Post(() =>
                    {
                        // The flag is cleared before the new checks run, so the first tab that
                        // still wraps can start the next round.
                        _isShrinkPending = false;
                        for (var i = 0; i < TabStrip.ChildCount; i++)
                        {
                            var tab = GetTabAt(i) as TextView;
                            if (tab != null)
                            {
                                ShrinkTextUntilSingleLine(tab);
                            }
                        }
                    });
                }
            });
        }

        public override void SetDefaultTabTextColor(int color)
        {
            base.SetDefaultTabTextColor(color);

            // Wraps the single color in a ColorStateList so the overload below applies it to the
            // tabs that already exist.
            SetDefaultTabTextColor(ColorStateList.ValueOf(new Android.Graphics.Color(color)));
        }

        public override void SetDefaultTabTextColor(ColorStateList colors)
        {
            base.SetDefaultTabTextColor(colors);

            // When TabStrip is null, the lifted comparison with null is false, so the loop is
            // skipped.
            for (var i = 0; i < TabStrip?.ChildCount; i++)
            {
                var tab = GetTabAt(i) as TextView;
                if (tab != null)
                {
                    tab.SetTextColor(colors);
                }
            }
        }

        public bool AllCaps
        {
            get => _allCaps;
            set
            {
                // Only the tabs present now are updated. The stored value is what the getter
                // returns.
                _allCaps = value;
                for (var i = 0; i < TabStrip?.ChildCount; i++)
                {
                    var tab = GetTabAt(i) as TextView;
                    if (tab != null)
                    {
                        tab.SetAllCaps(_allCaps);
                    }
                }
            }
        }
    }
}
