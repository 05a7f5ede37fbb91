/*
 * Encrypts a string to Base64 and back with AES in CBC mode with PKCS7 padding. Encrypt and
 * Decrypt build identical cipher settings, including the same 16-byte IV, so text decrypts only
 * with the key string it was encrypted with. Both return null when the stream work fails.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;



namespace HAUtility.Encryption
{
    public class AES256Cipher
    {
        #region 공개 메서드
        /// <summary>
        /// AES 암호화
        /// </summary>
        /// <param name="Input"></param>
        /// <param name="key">256비트 </param>
        /// <returns></returns>
        public static string Encrypt(string Input, string key)
        {
            //AES 암호화 모드 설정
            RijndaelManaged crypt = new RijndaelManaged();
            crypt.KeySize = 256;
            crypt.BlockSize = 128;
            crypt.Mode = CipherMode.CBC;
            crypt.Padding = PaddingMode.PKCS7;

            //키 값 설정
            crypt.IV = new byte[16];
            // The key string's UTF-8 bytes are the raw key and must number 16, 24 or 32. Any other
            // length makes this setter throw, and because this is outside the try the exception
            // reaches the caller instead of a null result.
            crypt.Key = Encoding.UTF8.GetBytes(key);

            //암호화 객체 생성
            ICryptoTransform encryptor = crypt.CreateEncryptor(crypt.Key, crypt.IV);

            try
            {
                byte[] xBuff = null;

                using (MemoryStream ms = new MemoryStream())
                {
                    // The CryptoStream must be disposed before ms.ToArray, because disposing
                    // writes the final padded block. Example: 5 input bytes pad to one 16-byte
                    // block, which becomes 24 Base64 characters.
                    using (CryptoStream cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                    {
                        byte[] xXml = Encoding.UTF8.GetBytes(Input);
                        cs.Write(xXml, 0, xXml.Length);
                    }

                    xBuff = ms.ToArray();
                }

                return Convert.ToBase64String(xBuff);
            }
            catch(Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// AES 복호화
        /// </summary>
        /// <param name="Input"></param>
        /// <param name="key">256비트</param>
        /// <returns></returns>
        public static string Decrypt(string Input, string key)
        {
            RijndaelManaged crypt = new RijndaelManaged();
            crypt.KeySize = 256;
            crypt.BlockSize = 128;
            crypt.Mode = CipherMode.CBC;
            crypt.Padding = PaddingMode.PKCS7;

            //키 값 설정
            crypt.IV = new byte[16];
            crypt.Key = Encoding.UTF8.GetBytes(key);

            ICryptoTransform encryptor = crypt.CreateDecryptor();

            try
            {
                byte[] xBuff = null;
                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                    {
                        // Malformed Base64 throws inside the try, and so does a wrong key, which
                        // usually leaves invalid padding when the stream is disposed; in both
                        // cases Decrypt returns null.
                        var xXml = Convert.FromBase64String(Input);
                        cs.Write(xXml, 0, xXml.Length);
                    }
                    xBuff = ms.ToArray();
                }

                return Encoding.UTF8.GetString(xBuff);
            }
            catch(Exception)
            {
                return null;
            }
        }
        #endregion
    }
}
