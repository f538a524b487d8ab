/*
 * Stores named strings as secret-key entries in a Java KeyStore, which is kept in the private app
 * file "EDATA". The constructor loads that file under a static lock and falls back to an empty
 * store when the file does not exist. Each set or delete rewrites the whole file. Strings are
 * stored as UTF-8 bytes in a "RAW" SecretKey wrapper and are read back by decoding those bytes.
 */
using System;
using System.IO;
using System.Text;
using Android.Content;
using Android.Runtime;
using Java.IO;
using Java.Security;
using Javax.Crypto;

namespace Synotec.Droid.Abstraction
{

	public class KeyStoreManager
	{
		/// <summary>
		/// The same password protects the key store file and every entry in it.
		/// </summary>
		static readonly char[] Password = "KEYSTORE_PASSWORD_PLACEHOLDER".ToCharArray();

		KeyStore ks;
		KeyStore.PasswordProtection prot;

		/// <summary>
		/// Shared by all instances, so reads and writes of the file are serialized; the in-memory
		/// store itself is not locked.
		/// </summary>
		static readonly Object fileLock = new Object();
		static readonly string FileName = "EDATA";
		/// <summary>
		/// JNI method id that is looked up on the first empty load and cached for the rest of the
		/// process.
		/// </summary>
		static IntPtr id_load_Ljava_io_InputStream_arrayC;

		public KeyStoreManager(Context context)
		{

			ks = KeyStore.GetInstance(KeyStore.DefaultType);
			prot = new KeyStore.PasswordProtection(Password);
			try
			{

				lock (fileLock)
				{

					using (System.IO.Stream stored = context.OpenFileInput(FileName))
					{
						ks.Load(stored, Password);
					}
				}
			}
			catch (Exception ex)
			{

				// Any other exception is swallowed, which leaves the store unloaded, so later
				// calls on it throw. The Device callers catch those errors.
				if (ex is System.IO.FileNotFoundException || ex is Java.IO.FileNotFoundException)
				{

					LoadEmptyKeyStore(Password);
				}
			}
		}


		/// <summary>
		/// Scans the aliases one by one for an exact match. It returns null when none matches or
		/// when the entry is not a secret-key entry.
		/// </summary>
		public string GetSecretForName(string keyName)
		{

			var enumAliases = ks.Aliases();
			while (enumAliases.HasMoreElements)
			{

				var alias = enumAliases.NextElement().ToString();

				if (Equals(alias, keyName))
				{

					var entry = ks.GetEntry(alias, prot) as KeyStore.SecretKeyEntry;
					if (entry != null)
					{

						var secured = entry.SecretKey.GetEncoded();
						return Encoding.UTF8.GetString(secured);
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Replaces any entry with the same name and then rewrites the file. A null plain value
		/// throws in the SecretKey constructor before anything is stored.
		/// </summary>
		public void SetSecretForName(string keyName, string plain, Context context)
		{

			KeyStore.SecretKeyEntry entry = new KeyStore.SecretKeyEntry(new SecretKey(plain));
			ks.SetEntry(keyName, entry, prot);
			Save(context);
		}

		public void Delete(string keyName, Context context)
		{

			ks.DeleteEntry(keyName);
			Save(context);
		}

		void Save(Context context)
		{
			lock (fileLock)
			{

				using (System.IO.Stream output = context.OpenFileOutput(FileName, FileCreationMode.Private))
				{
					ks.Store(output, Password);
				}
			}
		}

		void LoadEmptyKeyStore(char[] password)
		{ // it is identical to ks.load(NULL, password), but passing NULL directly does not work because of ambiguity between InputStream and char[] override. More precisely, Dalvik cannot resolve the method.

			if (id_load_Ljava_io_InputStream_arrayC == IntPtr.Zero)
				id_load_Ljava_io_InputStream_arrayC = JNIEnv.GetMethodID(ks.Class.Handle, "load", "(Ljava/io/InputStream;[C)V");
			var ptr_null = IntPtr.Zero;
			// The managed password is copied into a new Java char array, and a zero pointer is
			// passed as the stream argument.
			var native_password = JNIEnv.NewArray(password);
			JNIEnv.CallVoidMethod(ks.Handle, id_load_Ljava_io_InputStream_arrayC, new JValue(ptr_null), new JValue(native_password));
			JNIEnv.DeleteLocalRef(ptr_null);
			if (password != null)
			{
				JNIEnv.CopyArray(native_password, password);
				JNIEnv.DeleteLocalRef(native_password);
			}
		}

		// this is a mapping of our stored string to a suitable Java wrapper object
		class SecretKey : Java.Lang.Object, ISecretKey
		{

			/// <summary>
			/// GetEncoded returns this same array, not a copy.
			/// </summary>
			byte[] bytes;

			public SecretKey(string value)
			{

				bytes = Encoding.UTF8.GetBytes(value);
			}

			public byte[] GetEncoded()
			{

				return bytes;
			}

			public string Algorithm => "RAW";

			public string Format => "RAW";
		}
	}
}
