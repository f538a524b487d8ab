/*
 * Wraps a platform AES instance and exposes it as an Aes, set to CBC mode with PKCS7 padding by
 * default. Each call that creates an encryptor or decryptor copies this object's Mode and Padding
 * onto the inner instance and hands it the key and IV passed in. Keys and IVs are generated with
 * RandomNumberGenerator, and disposing this object disposes the inner instance.
 */
using System.Security.Cryptography;

namespace Synotec.Mobile.Utils
{
    /// <summary>
    /// AES in CBC mode with PKCS7 padding, the format CryptoHelper's data is stored in.
    /// </summary>
    public sealed class FipsCompliantAesManaged : Aes
    {
        readonly Aes _aes = Aes.Create();

        public FipsCompliantAesManaged()
        {
            Mode = CipherMode.CBC;
            Padding = PaddingMode.PKCS7;
        }

        public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV) => Configure().CreateDecryptor(rgbKey, rgbIV);

        public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV) => Configure().CreateEncryptor(rgbKey, rgbIV);

        public override void GenerateIV() => IVValue = RandomNumberGenerator.GetBytes(BlockSize / 8);

        public override void GenerateKey() => KeyValue = RandomNumberGenerator.GetBytes(KeySize / 8);

        /// <summary>
        /// Only Mode and Padding are copied; a change made after one transform is created is seen
        /// by the next one.
        /// </summary>
        Aes Configure()
        {
            _aes.Mode = Mode;
            _aes.Padding = Padding;
            return _aes;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _aes.Dispose();
            base.Dispose(disposing);
        }
    }
}
