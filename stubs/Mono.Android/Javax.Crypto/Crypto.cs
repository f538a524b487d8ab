// Stand-in for Android (Mono.Android): the Javax.Crypto surface the app calls, running headless.
using System;

namespace Javax.Crypto
{
	public interface ISecretKey : Java.Security.IKey
	{
	}
}
