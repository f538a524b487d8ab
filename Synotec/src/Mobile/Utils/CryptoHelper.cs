/*
 * Encrypts and decrypts strings and files with the FipsCompliantAesManaged cipher, using a key
 * derived from a pass key with Rfc2898DeriveBytes. Strings use the IV derived alongside the key
 * and travel as Base64 of UTF-16 bytes. Files carry their own IV in a length-prefixed header,
 * which EncryptTextFile writes and DecryptTextFile reads back through ReadByteArray. The byte-file
 * methods Base64-encode the content before using the text-file ones, so output from
 * EncryptBytesFile must be read with DecryptBytesFile.
 */
using Synotec.Common.Utils;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Synotec.Mobile.Utils
{
    public class CryptoHelper
    {
        /// <summary>
        /// These fields are public, so callers can read or replace them. Every encrypt and decrypt
        /// method throws if the key has been set to null.
        /// </summary>
        public byte[] CachedAesKey = null;
        public byte[] CachedAesIV = null;
        private byte[] Salt = Encoding.UTF8.GetBytes("SALT_PLACEHOLDER");
        private const int KEY_LENGTH = 256;

        /// <summary>
        /// The same pass key and salt always give the same key and IV, using 1000 iterations.
        /// Successive GetBytes calls continue one derived stream: the first 32 bytes (256/8) become
        /// the key and the next 16 (256/16) become the IV. When salt has no value, the default Salt
        /// is kept.
        /// </summary>
        public CryptoHelper(string passKey, string salt = null)
        {
            if (salt.HasValue())
                Salt = Encoding.UTF8.GetBytes(salt);
            Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(passKey, Salt, 1000);
            CachedAesKey = key.GetBytes(KEY_LENGTH / 8);
            CachedAesIV = key.GetBytes(KEY_LENGTH / 16);
        }

        public string DecryptString(string encryptedText)
        {
            // Reverses EncryptString: it decodes the Base64, decrypts with the cached key and IV,
            // and reads the bytes as UTF-16. Input without a value returns null instead of
            // throwing.
            if (!encryptedText.HasValue())
                return null;
            if (CachedAesKey == null)
                throw new Exception("CryptoHelper must be initialised before use");
            using (var aesAlg = new FipsCompliantAesManaged())
            {
                aesAlg.Key = CachedAesKey;
                aesAlg.IV = CachedAesIV;

                using (MemoryStream decryptStream = new MemoryStream())
                {
                    using (var decryptor = new CryptoStream(decryptStream, aesAlg.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        byte[] enrptBytes = Convert.FromBase64String(encryptedText);
                        decryptor.Write(enrptBytes, 0, enrptBytes.Length);
                        // Processes the last block and its padding before the buffer is read.
                        // Without this call the final block would be missing from the output.
                        decryptor.FlushFinalBlock();
                        byte[] clearBytes = decryptStream.ToArray();
                        return Encoding.Unicode.GetString(clearBytes, 0, clearBytes.Length);
                    }
                }
            }
        }

        public string EncryptString(string plainText)
        {
            // Input without a value gives null, not an encrypted empty string.
            if (!plainText.HasValue())
                return null;
            if (CachedAesKey == null)
                throw new Exception("CryptoHelper must be initialised before use");
            using (var aesAlg = new FipsCompliantAesManaged())
            {
                aesAlg.Key = CachedAesKey;
                aesAlg.IV = CachedAesIV;

                using (MemoryStream encryptStream = new MemoryStream())
                {
                    using (var decryptor = new CryptoStream(encryptStream, aesAlg.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        byte[] plainBytes = Encoding.Unicode.GetBytes(plainText);
                        decryptor.Write(plainBytes, 0, plainBytes.Length);
                        decryptor.FlushFinalBlock();
                        return Convert.ToBase64String(encryptStream.ToArray());
                    }
                }
            }
        }

        public string DecryptTextFile(FileStream encryptedStream)
        {
            if (CachedAesKey == null)
                throw new Exception("CryptoHelper must be initialised before use");
            using (var aesAlg = new FipsCompliantAesManaged())
            {
                string output = null;
                aesAlg.Key = CachedAesKey;
                // The IV comes from the file header, not from CachedAesIV. Reading it moves the
                // stream to the start of the ciphertext.
                aesAlg.IV = ReadByteArray(encryptedStream);

                using (var decryptor = new CryptoStream(encryptedStream, aesAlg.CreateDecryptor(), CryptoStreamMode.Read))
                {
                    using (var streamReader = new StreamReader(decryptor, Encoding.Unicode))
                    {
                        output = streamReader.ReadToEnd();
                        streamReader.Close();       // Also closes the CryptoStream
                        decryptor.Close();          // Also closes the filestream
                    }
                }
                return output;
            }
        }

        public byte[] DecryptBytesFile(FileStream encryptedStream)
        {
            // Content without a value comes back as null rather than an empty array.
            var base64Content = DecryptTextFile(encryptedStream);
            if (!base64Content.HasValue())
                return null;
            return Convert.FromBase64String(base64Content);
        }

        public void EncryptTextFile(string plainText, FileStream outputStream)
        {
            if (CachedAesKey == null)
                throw new Exception("CryptoHelper must be initialised before use");
            using (var aesAlg = new FipsCompliantAesManaged())
            {
                aesAlg.Key = CachedAesKey;
                // The header is a 4-byte IV length from BitConverter in machine byte order, then
                // the IV, then the ciphertext. Only the key is assigned above, so the IV is
                // whatever the new cipher instance holds.
                outputStream.Write(BitConverter.GetBytes(aesAlg.IV.Length), 0, 4);
                outputStream.Write(aesAlg.IV, 0, aesAlg.IV.Length);

                using (var encryptor = new CryptoStream(outputStream, aesAlg.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    byte[] plainBytes = Encoding.Unicode.GetBytes(plainText);
                    encryptor.Write(plainBytes, 0, plainBytes.Length);
                    encryptor.FlushFinalBlock();
                    // Closing the CryptoStream also closes outputStream, so the caller cannot
                    // write to it afterwards.
                    encryptor.Close();
                }
                return;
            }
        }

        public void EncryptBytesFile(byte[] plainBytes, FileStream outputStream)
        {
            var encodedContent = Convert.ToBase64String(plainBytes);
            EncryptTextFile(encodedContent, outputStream);
            return;
        }

        private byte[] ReadByteArray(Stream s)
        {
            byte[] rawLength = new byte[4];
            if (s.Read(rawLength, 0, rawLength.Length) != rawLength.Length)
            {
                throw new SystemException("Stream did not contain properly formatted byte array");
            }

            // The first four bytes give the buffer size, e.g. 16 for a 16-byte IV, and that many
            // following bytes are returned.
            byte[] buffer = new byte[BitConverter.ToInt32(rawLength, 0)];
            if (s.Read(buffer, 0, buffer.Length) != buffer.Length)
            {
                throw new SystemException("Did not read byte array properly");
            }

            return buffer;
        }
    }
}
