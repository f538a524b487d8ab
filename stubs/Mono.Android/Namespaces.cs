// Stand-in for the Android, AndroidX, Google Maps, SkiaSharp.Views.Android and ZXing.Mobile namespaces the app imports without using anything from them.
namespace Android.Animation { sealed class Namespace { } }
namespace Android.Net.Wifi { sealed class Namespace { } }
namespace Android.Telephony { sealed class Namespace { } }
namespace Android.Text.Style { sealed class Namespace { } }
namespace Android.Views.Animations { sealed class Namespace { } }
namespace AndroidX.AppCompat.Content.Res { sealed class Namespace { } }
namespace AndroidX.Core.Graphics.Drawable { sealed class Namespace { } }
namespace Google.Maps { sealed class Namespace { } }
namespace Java.Lang.Ref { sealed class Namespace { } }
namespace Java.Util.Zip { sealed class Namespace { } }
namespace SkiaSharp.Views.Android { sealed class Namespace { } }
namespace ZXing.Mobile { sealed class Namespace { } }
