// Stand-in for Android (Mono.Android): the Java.Lang.Invoke surface the app calls, running headless.
using System;

namespace Java.Lang.Invoke
{
	public interface ITypeDescriptor : Android.Runtime.IJavaObject
	{
	}
}
