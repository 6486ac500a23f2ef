/*
 * Encrypts and decrypts strings with Rijndael in CBC mode, with ISO 10126 padding, a key given as
 * a hex string and an IV supplied by the caller. Plaintext is UTF-8 encoded before encryption, and
 * ciphertext travels as Base64 text. Null or whitespace-only input returns an empty string in both
 * directions, without touching the cipher.
 */
namespace BrataRen.Framework.Services.Analytics.Lib.File
{
    using System;
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;
    
    public class Crypter
    {
        private RijndaelManaged _aes;
        
        public Crypter(string i_key, byte[] i_iv)
        {
            _aes = new RijndaelManaged();
            _aes.Mode = CipherMode.CBC;
            // ISO 10126 fills the padding with random bytes, so the final ciphertext block can
            // differ between two encryptions of the same text, even with a fixed key and IV.
            _aes.Padding = PaddingMode.ISO10126;
            // The decoded key must be 16, 24 or 32 bytes (32, 48 or 64 hex characters), or the Key
            // setter throws.
            _aes.Key = fromHexString(i_key);
            // The IV must match the 128-bit block size, so it must be 16 bytes.
            _aes.IV = i_iv;
        }

        public string encrypt(string i_value)
        {
            string result = string.Empty;
            
            if (i_value != null && i_value.Trim() != string.Empty)
            {
                var encryptor = _aes.CreateEncryptor();
                
                // Turns the text into a byte array
                var textBytes = System.Text.Encoding.UTF8.GetBytes(i_value);

                // Encrypt the bytes
                var encryptedBytes = encryptor.TransformFinalBlock(textBytes, 0, textBytes.Length);
                
                result = Convert.ToBase64String(encryptedBytes);
            }
            
            return result;
        }
        
        public string decrypt(string i_value)
        {
            string result = string.Empty;
            
            if (i_value != null && i_value.Trim() != string.Empty)
            {
                // Create a decryptor
                var decryptor = _aes.CreateDecryptor();

                // Convert our encrypted text from a base 64 string to an byte array
                var encryptedBytes = Convert.FromBase64CharArray(i_value.ToCharArray(), 0, i_value.Length);
                
                // Decrypt the bytes to a string.
                var decryptedBytes = decryptor.TransformFinalBlock(encryptedBytes, 0, encryptedBytes.Length);

                // Convert the decrypted bytes to a string.
                result = System.Text.Encoding.UTF8.GetString(decryptedBytes);
            }
            
            return result;
        }
        
        /// <summary>
        /// Turns each pair of hex characters into one byte, for example "1F" into 0x1F (31). An
        /// odd-length string reads past the last character and throws IndexOutOfRangeException.
        /// </summary>
        private byte[] fromHexString(string i_hexString)
        {
            if (i_hexString == null || i_hexString.Trim() == string.Empty)
                return new byte[0];
            
            var data = new byte[i_hexString.Length / 2];
            char[] hexaChars = i_hexString.ToCharArray();
            for (int i = 0; i < hexaChars.Length; i += 2)
            {
                data[i / 2] = (byte)Convert.ToInt32(Convert.ToString(hexaChars[i]) + hexaChars[i + 1], 16);
            }
            
            return data;
        }
    }
}
