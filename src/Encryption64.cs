using System;
using System.Security.Cryptography;
using System.Text;

    // Decrypts the IDs that the order pages put into the query string: DES, Base64 text.
    public class Encryption64
    {
        public string Decrypt(string stringToDecrypt, string sEncryptionKey)
        {
            try
            {
                byte[] key = Encoding.UTF8.GetBytes(sEncryptionKey.Substring(0, 8));
                byte[] input = Convert.FromBase64String(stringToDecrypt.Replace(" ", "+"));
                using (DES des = DES.Create())
                {
                    return Encoding.UTF8.GetString(des.CreateDecryptor(key, key).TransformFinalBlock(input, 0, input.Length));
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
