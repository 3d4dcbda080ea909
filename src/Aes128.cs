/*
 * Wraps AES with a 128-bit key and block in CBC mode with PKCS7 padding, using the key and IV from
 * EncryptDefine, and returns null instead of throwing when a transform fails. AccountDB uses
 * Decrypt to recover its database password.
 */
using System.Security.Cryptography;

namespace LumitesterSC
{
    class Aes128
    {
        public byte[] AesIV { get; set; }
        public byte[] AesKey { get; set; }

        private AesCryptoServiceProvider mAes = new AesCryptoServiceProvider();
        public Aes128()
        {
            this.mAes.BlockSize = 128;
            this.mAes.KeySize = 128;
            this.mAes.Mode = CipherMode.CBC;
            this.mAes.Padding = PaddingMode.PKCS7;
            // Key and IV are public and are copied into the provider at the start of each Encrypt
            // or Decrypt, so changing them affects the next call.
            this.AesIV = EncryptDefine.IV;
            this.AesKey = EncryptDefine.KEY;
        }

        /// <summary>
        /// AES暗号化
        /// </summary>
        /// <param name="pValue">暗号化する文字列のバイト配列</param>
        /// <returns>暗号化された文字列のバイト配列</returns>
        public byte[] Encrypt(byte[] pValue)
        {
            byte[] ret = null;

            try
            {
                mAes.IV = AesIV;
                mAes.Key = AesKey;

                using (ICryptoTransform encryptor = mAes.CreateEncryptor())
                {
                    // PKCS7 pads to a 16-byte block boundary, so a 5-byte input gives 16 bytes and
                    // a 16-byte input gives 32.
                    ret = encryptor.TransformFinalBlock(pValue, 0, pValue.Length);
                }
            }
            catch
            {
                ret = null;
            }

            return ret;
        }

        /// <summary>
        /// AES複合化
        /// </summary>
        /// <param name="pValue">暗号化された文字列のバイト配列</param>
        /// <returns>復号された文字列のバイト配列</returns>
        public byte[] Decrypt(byte[] pValue)
        {
            byte[] ret = null;
            try
            {
                mAes.IV = AesIV;
                mAes.Key = AesKey;

                using (ICryptoTransform decryptor = mAes.CreateDecryptor())
                {
                    // A wrong key or IV, corrupted data or bad padding throws and becomes null; a
                    // null input also ends as null through the same catch.
                    ret = decryptor.TransformFinalBlock(pValue, 0, pValue.Length);
                }
            }
            catch
            {
                ret = null;
            }

            return ret;
        }

    }
}
