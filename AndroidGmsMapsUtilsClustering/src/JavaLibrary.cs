using System.Runtime.CompilerServices;

namespace Android.Gms.Maps.Utils
{
	// Puts the Java side of the wrapped library (stubs/android-maps-utils, standing in for the jar) into the VM
	// before the binding's first FindClass; a library's module initializer is what runs first (hence CA2255 off).
	static class JavaLibrary
	{
#pragma warning disable CA2255
		[ModuleInitializer]
		internal static void Register () => global::Android.Headless.Jvm.Register (typeof (global::Android.Gms.Maps.Utils.UI.IconGenerator).Assembly);
#pragma warning restore CA2255
	}
}
