// Namespaces that first-commit files import but whose types no file uses; declared empty so the
// using lines resolve.
namespace KazooAndroid.Base { }
namespace KazooAndroid.Caching { }
namespace KazooAndroid.Helpers { }
namespace KazooAndroid.ViewModels { }
namespace AndroidApp { }
namespace android.support.v4.view { }
namespace uk.co.peldevio.kazoo { }
namespace uk.co.peldevio.evtafen { }
namespace MvvmCross.Droid.Support.V7.AppCompat.Cirrious { }
namespace Kazoo.Core.Menu { }
namespace Kazoo.Core.Peldevio { }
namespace Kazoo.Core.Strings { }
namespace Kazoo.Core.ViewModels.Preset { }
namespace Kazoo.Core.ViewModels.Source { }

// Namespaces of Android and MvvmCross that first-commit files import but whose types no file uses,
// and that the stand-ins (stubs/) hold no type of.
namespace Android.App.Job { }
namespace Android.Database { }
namespace Android.InputMethodServices { }
namespace Android.Media { }
namespace Android.Widget.Gestures { }
namespace Javax.Net.Ssl { }
namespace MvvmCross.Localization { }
namespace MvvmCross.Plugins.Json { }
