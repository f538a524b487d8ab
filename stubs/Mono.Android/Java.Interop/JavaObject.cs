// Stand-in for the Xamarin runtime (Java.Interop): the base of every Java peer.
using System;

namespace Java.Interop
{
	public class JavaObject : IDisposable
	{
		public void Dispose ()
		{
			Dispose (true);
		}

		protected virtual void Dispose (bool disposing)
		{
		}
	}
}
