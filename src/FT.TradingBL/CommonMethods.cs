/*
 * Decrypts Base64 text with Triple DES, using a key derived from a text passphrase.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace FT.TradingBL
{
    public static class CommonMethods
    {
        /// <summary>Triple DES (key: MD5 of the key text, ECB, PKCS7) decryption of a Base64 text.</summary>
        public static string DecryptTDES(string strCipherText, string strKey)
        {
            using (MD5 md5 = MD5.Create())
            using (TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider())
            {
                // MD5 yields 16 bytes, so this is two-key Triple DES: the first 8 bytes serve as
                // both the first and the third key.
                tdes.Key = md5.ComputeHash(Encoding.UTF8.GetBytes(strKey));
                // ECB decrypts each 8-byte block on its own and needs no IV.
                tdes.Mode = CipherMode.ECB;
                tdes.Padding = PaddingMode.PKCS7;
                // Text that is not valid Base64 throws here, before any decryption starts.
                byte[] arrCipher = Convert.FromBase64String(strCipherText);
                return Encoding.UTF8.GetString(tdes.CreateDecryptor().TransformFinalBlock(arrCipher, 0, arrCipher.Length));
            }
        }
    }
}
