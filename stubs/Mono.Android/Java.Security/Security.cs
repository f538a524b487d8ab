// Stand-in for Android (Mono.Android): the Java.Security surface the app calls: a key store held in memory and in the stream given to Store/Load.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Android.Runtime;

namespace Java.Security
{
	public interface IKey
	{
		string? Algorithm { get; }
		string? Format { get; }
		byte[]? GetEncoded ();
	}

	/// <summary>Secret-key entries by alias. Store writes them protected by the password (PBKDF2 + AES); Load reads them back.</summary>
	[Register ("java/security/KeyStore", DoNotGenerateAcw = true)]
	public class KeyStore : Java.Lang.Object
	{
		readonly Dictionary<string, SecretKeyEntry> _entries = new Dictionary<string, SecretKeyEntry> ();
		bool _loaded;

		KeyStore () { }

		public static string? DefaultType => "BKS";
		/// <summary>
		/// Any type name gives a new empty store here, while Java throws KeyStoreException for a
		/// type it does not support.
		/// </summary>
		public static Java.Security.KeyStore? GetInstance (string? type) => new KeyStore ();

		void EnsureLoaded ()
		{
			if (!_loaded)
				throw new KeyStoreException ("Uninitialized keystore");
		}

		public Java.Util.IEnumeration? Aliases ()
		{
			EnsureLoaded ();
			return new Java.Util.Enumeration (_entries.Keys.Select (k => (Java.Lang.Object) k).ToList ());
		}

		public void DeleteEntry (string? alias)
		{
			EnsureLoaded ();
			_entries.Remove (alias);
		}

		public Java.Security.KeyStore.IEntry? GetEntry (string? alias, Java.Security.KeyStore.IProtectionParameter? protParam)
		{
			EnsureLoaded ();
			return _entries.TryGetValue (alias, out var e) ? e : null;
		}

		/// <summary>
		/// The bytes read here and written by Store are this stub's own salted AES-CBC layout, not
		/// the BKS format that DefaultType names.
		/// </summary>
		[Register ("load", "(Ljava/io/InputStream;[C)V", "")]
		public void Load (System.IO.Stream? stream, char[]? password)
		{
			_entries.Clear ();
			if (stream != null) {
				var all = new MemoryStream ();
				stream.CopyTo (all);
				var bytes = all.ToArray ();
				if (bytes.Length < 32)
					throw new Java.IO.IOException ("Wrong version of key store.");
				using (var aes = Cipher (password, bytes.AsSpan (0, 16).ToArray ())) {
					byte [] plain;
					try {
						plain = aes.DecryptCbc (bytes.AsSpan (32), bytes.AsSpan (16, 16));
					} catch (CryptographicException) {
						throw new Java.IO.IOException ("KeyStore integrity check failed.");
					}
					var reader = new BinaryReader (new MemoryStream (plain), Encoding.UTF8);
					for (int n = reader.ReadInt32 (); n > 0; n--) {
						var alias = reader.ReadString ();
						var algorithm = reader.ReadString ();
						var encoded = reader.ReadBytes (reader.ReadInt32 ());
						_entries [alias] = new SecretKeyEntry (new StoredKey (algorithm, encoded));
					}
				}
			}
			_loaded = true;
		}

		public void SetEntry (string? alias, Java.Security.KeyStore.IEntry? entry, Java.Security.KeyStore.IProtectionParameter? protParam)
		{
			EnsureLoaded ();
			// Only a SecretKeyEntry is accepted here, while Java's KeyStore also takes private-key
			// and trusted-certificate entries.
			_entries [alias] = (SecretKeyEntry) entry;
		}

		public void Store (System.IO.Stream? stream, char[]? password)
		{
			EnsureLoaded ();
			var plain = new MemoryStream ();
			using (var w = new BinaryWriter (plain, Encoding.UTF8, true)) {
				w.Write (_entries.Count);
				foreach (var kv in _entries) {
					var key = kv.Value.SecretKey;
					var encoded = key.GetEncoded ();
					w.Write (kv.Key);
					w.Write (key.Algorithm ?? "");
					w.Write (encoded.Length);
					w.Write (encoded);
				}
			}
			var salt = RandomNumberGenerator.GetBytes (16);
			var iv = RandomNumberGenerator.GetBytes (16);
			using (var aes = Cipher (password, salt)) {
				stream.Write (salt);
				stream.Write (iv);
				stream.Write (aes.EncryptCbc (plain.ToArray (), iv));
			}
		}

		static Aes Cipher (char[] password, byte[] salt)
		{
			var aes = Aes.Create ();
			aes.Key = Rfc2898DeriveBytes.Pbkdf2 (Encoding.UTF8.GetBytes (password ?? new char [0]), salt, 10000, HashAlgorithmName.SHA256, 32);
			return aes;
		}

		sealed class StoredKey : Java.Lang.Object, Javax.Crypto.ISecretKey
		{
			readonly byte[] _encoded;

			internal StoredKey (string algorithm, byte[] encoded)
			{
				Algorithm = algorithm;
				_encoded = encoded;
			}

			public string Algorithm { get; }
			public string Format => "RAW";
			public byte[] GetEncoded () => (byte []) _encoded.Clone ();
		}

		public class PasswordProtection : Java.Lang.Object, Java.Security.KeyStore.IProtectionParameter
		{
			readonly char[] _password;

			public PasswordProtection (char[] password)
			{
				_password = (char []) password?.Clone ();
			}
		}

		public sealed class SecretKeyEntry : Java.Lang.Object, Java.Security.KeyStore.IEntry
		{
			public SecretKeyEntry (Javax.Crypto.ISecretKey? secretKey)
			{
				SecretKey = secretKey ?? throw new Java.Lang.NullPointerException ("invalid null input");
			}

			public Javax.Crypto.ISecretKey? SecretKey { get; }
		}

		public interface IEntry : Android.Runtime.IJavaObject
		{
		}

		public interface IProtectionParameter : Android.Runtime.IJavaObject
		{
		}
	}

	public class KeyStoreException : Java.Lang.Exception
	{
		public KeyStoreException (string message) : base (message) { }
	}
}
