/*
 * Turns a hex string back into text with RC4: the key schedules a 256-byte state, each output byte
 * is one parsed hex pair XORed with the next keystream byte, and the bytes are read as UTF-8.
 * EncKey is read from the EncKey app setting when an instance is created.
 */
using System;
using System.Configuration;
using System.Text;

    // Decrypts the billing key of BillingInfo.UserIDKey: RC4 of a hex text.
    public class EncryptionRC4
    {
        public string EncKey = ConfigurationManager.AppSettings["EncKey"];

        public string Decrypt(string hexText, string key)
        {
            byte[] k = Encoding.UTF8.GetBytes(key);
            byte[] s = new byte[256];
            for (int i = 0; i < 256; i++)
            {
                s[i] = (byte)i;
            }
            for (int i = 0, j = 0; i < 256; i++)
            {
                // An empty key throws DivideByZeroException here, because i % k.Length divides by
                // zero.
                j = (j + s[i] + k[i % k.Length]) % 256;
                byte t = s[i]; s[i] = s[j]; s[j] = t;
            }
            // Two hex digits make one byte, so "4a6b" gives 2 bytes and an odd length drops the
            // last digit.
            byte[] data = new byte[hexText.Length / 2];
            for (int n = 0, i = 0, j = 0; n < data.Length; n++)
            {
                i = (i + 1) % 256;
                j = (j + s[i]) % 256;
                byte t = s[i]; s[i] = s[j]; s[j] = t;
                data[n] = (byte)(Convert.ToByte(hexText.Substring(n * 2, 2), 16) ^ s[(s[i] + s[j]) % 256]);
            }
            return Encoding.UTF8.GetString(data);
        }
    }
