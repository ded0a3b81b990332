using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using App.Strings;
using RegistryStorage;

#pragma warning disable CA1031

namespace deeplink_launcher.crypto
{
    /// <summary>
    /// Static helpers for AES-256 in CBC mode with PKCS7 padding and for plain Base64 text. Every
    /// method logs and returns an empty string on failure instead of throwing, so a caller cannot
    /// tell empty input from an error.
    /// </summary>
    public sealed class Crypto
    {
        private static readonly string _keyAES256string = StringPool.Text96();
        public static readonly string _iv = StringPool.Text97();

        /// <summary>
        /// Encrypts the UTF-8 bytes of the text and returns the ciphertext as Base64.
        /// </summary>
        public static string AESEncrypt256(string plain_text)
        {
            try
            {
                // create RijndaelManaged object to perform encryption.
                RijndaelManaged rm = new RijndaelManaged();

                // Let rm know which AES type key & iv we want to use
                rm.KeySize = 256;
                //Set the working block size.
                rm.BlockSize = 128;

                rm.Mode = CipherMode.CBC;
                rm.Padding = PaddingMode.PKCS7;
 
                // key and iv have to be converted to byte arrays
                rm.Key = Encoding.UTF8.GetBytes(_keyAES256string);
                // The IV text must encode to exactly 16 UTF-8 bytes to match the 128-bit block,
                // and the key text to 32 bytes for KeySize 256. Any other length throws, and the
                // method returns an empty string.
                rm.IV = Encoding.UTF8.GetBytes(_iv);
 
                // Create a memory stream to write encrypted data to.
                using (MemoryStream encryption_stream = new MemoryStream())
                {
                    // Create a CryptoStream object to perform encryption on the data passed in, and write the results to the MemoryStream object. 
                    using (CryptoStream crypto_stream = new CryptoStream(encryption_stream, rm.CreateEncryptor(), CryptoStreamMode.Write, true))
                    {
                        // Write the data to the crypto stream. 
                        byte[] plain_bytes = Encoding.UTF8.GetBytes(plain_text);
                        // The CryptoStream must be disposed before ToArray below, because disposal
                        // writes the final padded block. leaveOpen true keeps the MemoryStream
                        // usable after that.
                        crypto_stream.Write(plain_bytes, 0, plain_bytes.Length);
                    }
 
                    // We set return value to the encrypted data in Base64_string form.
                    return Convert.ToBase64String(encryption_stream.ToArray());
                }
            }
            catch (Exception ex)
            {
                Logger2.LogError(StringPool.Text92() + ex.Message);
                return string.Empty;
            }
        }
 
        /// <summary>
        /// Reverses AESEncrypt256 with the same key, IV, mode and padding. Input that is not
        /// Base64, or fails the padding check, yields an empty string.
        /// </summary>
        public static string AESDecrypt256(string cipher_text)
        {
            try
            {
                // create RijndaelManaged object to perform decryption.
                var rm = new RijndaelManaged();

                // Let rm know which AES type key & iv we want to use                
                rm.KeySize = 256;
                //Set the working block size.
                rm.BlockSize = 128;

                rm.Mode = CipherMode.CBC;
                rm.Padding = PaddingMode.PKCS7;
 
                // key and iv have to be converted to byte arrays
                rm.Key = Encoding.UTF8.GetBytes(_keyAES256string);
                rm.IV = Encoding.UTF8.GetBytes(_iv);
 
                // Create a memory stream object with the data to decrypt.
                using (MemoryStream encryption_stream = new MemoryStream(Convert.FromBase64String(cipher_text)))
                {
                    // Create a CryptoStream object to perform decryption on the data contained in the memory stream. 
                    using (var crypto_stream = new CryptoStream(encryption_stream, rm.CreateDecryptor(), CryptoStreamMode.Read, true))
                    {
                        // Plaintext is never longer than its ciphertext, so a buffer of the
                        // ciphertext length is big enough. Unused bytes at the end stay zero.
                        byte[] decrypted_text_bytes = new byte[encryption_stream.Length];

                        // Read may return fewer bytes than asked for, so it is called until it
                        // returns none.
                        int read_total = 0;
                        int read_count;

                        while ((read_count = crypto_stream.Read(decrypted_text_bytes, read_total, decrypted_text_bytes.Length - read_total)) > 0)
                        {
                            read_total += read_count;
                        }

                        // Trailing zero bytes decode to '\0' and are trimmed. Plaintext that
                        // itself ends in '\0' loses those characters too.
                        return (Encoding.UTF8.GetString(decrypted_text_bytes).TrimEnd(new char[] { '\0' }));
                    }
                }
            }
            catch (Exception ex)
            {
                Logger2.LogError(StringPool.Text93() + ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns an empty string for null or empty input without encoding anything.
        /// </summary>
        public static string Base64Encoding(string value)
        {
            try
            {
                if (string.IsNullOrEmpty(value)) return string.Empty;
                return Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
            }
            catch (Exception ex)
            {
                Logger2.LogError(StringPool.Text94() + ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Decodes Base64 to UTF-8 text. Null, empty or malformed input returns an empty string.
        /// </summary>
        public static string Base64Decoding(string base64EncodeText)
        {
            try
            {
                if (string.IsNullOrEmpty(base64EncodeText)) return string.Empty;
                var byte64 = Convert.FromBase64String(base64EncodeText);
                return Encoding.UTF8.GetString(byte64);
            }
            catch (Exception ex)
            {
                Logger2.LogError(StringPool.Text95() + ex.Message);
                return string.Empty;
            }
        }
    }
}
