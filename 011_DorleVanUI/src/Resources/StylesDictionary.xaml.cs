/*
 * Exposes styles defined in the matching XAML as typed properties, and keeps a shared static
 * instance that is rebuilt from that XAML whenever colors change, so that the styles reflect the
 * current colors.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using DorleVan.UI.Controls;
using DorleVan.UI.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using static DorleVan.UI.Effects.ViewEffects;

namespace DorleVan.UI.Resources
{

    [Preserve(AllMembers = true)]
    [XamlFilePath("Resources/StylesDictionary.xaml")]
    public partial class StylesDictionary : ResourceDictionary
    {
        static StylesDictionary()
        {
            // StartWith emits once at once, so Instance is set when the type initializes rather
            // than staying null until the first color change.
            ColorsDictionary.ColorChangedSignals
                .StartWith(Unit.Default)
                .Subscribe(_ => Instance = new StylesDictionary());
        }

        public static StylesDictionary Instance {get; private set;}

        public StylesDictionary()
        {
            InitializeComponent();
        }


        public Style KioskText
        {
            get{ return (Style)this["styleKioskText"]; }
        }

        public Style ButtonPrimary
        {
            get{ return (Style)this["styleButtonPrimary"]; }
        }

        public Style ButtonSecondary
        {
            get{ return (Style)this["styleButtonSecondary"]; }
        }
    }
}
