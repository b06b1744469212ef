using DorleVan.Contracts.Services;
using DorleVan.Contracts.ViewModels;
using DorleVan.Services;
using DorleVan.UI.Utils;
using DorleVan.UI.Views.Base;
using System.Reactive;
using System.Reactive.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorleVan.UI.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ContentFeedPage : ContentPageBase<IContentFeedViewModel>
    {
	}
}
