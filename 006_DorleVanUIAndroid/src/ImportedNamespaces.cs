// Namespaces that files of this part import but whose types they take from elsewhere; declared
// here so that the imports resolve.
namespace DorleVan.Shared.Api { }
namespace DorleVan.Shared.Constants { }
namespace DorleVan.Shared.Services.Network { }
namespace DorleVan.Shared.Services.ReactiveUI.Extensions { }
namespace DorleVan.Shared.Utility { }
namespace DorleVan.Shared.Utils.Extensions { }
namespace DorleVan.Shared.Utils.Localization { }
namespace DorleVan.Shared.ViewModels.Base { }
namespace DorleVan.Shared.ViewModels.Common { }
namespace DorleVan.UI.Android.CollectionViews { }
namespace DorleVan.UI.Android.Extensions { }
namespace DorleVan.UI.Android.Fragments.ContentFeed { }
namespace DorleVan.UI.Android.Protocols { }
namespace DorleVan.UI.Android.Utils { }
namespace DorleVan.UI.Extensions { }
namespace DorleVan.UI.Services { }
namespace FFImageLoading.Extensions { }
namespace DorleVan.Shared.Extensions.Device { }
