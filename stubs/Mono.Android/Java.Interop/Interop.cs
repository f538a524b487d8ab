// Stand-in for Android (Mono.Android): the Java.Interop surface the app calls, running headless.
using System;

namespace Java.Interop
{
	public class JavaException : Exception
	{
		public JavaException () { }
		public JavaException (string message) : base (message) { }
	}

	[AttributeUsage (AttributeTargets.All)]
	public sealed class JavaTypeParametersAttribute : Attribute
	{
		public JavaTypeParametersAttribute (string[] typeParameters)
		{
			TypeParameters = typeParameters;
		}

		public string[] TypeParameters { get; }
	}
}
