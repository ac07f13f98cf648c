using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace EldaTo
{
    /// <summary>
    /// Symmetric encryption of the stored passwords (servers in the options database, the
    /// credentials file of F_ModificaLoc). AES-256-CBC with a key derived from the key string
    /// (PBKDF2) and a random IV written before the ciphertext; the result is base64.
    /// Decrypt undoes Encrypt. An empty text stays empty, and a text that is not one of ours
    /// (a password stored in plain by an older version) is returned as it is.
    /// </summary>
    public class C_Crypta
    {
        private static readonly byte[] Salt = Encoding.ASCII.GetBytes("GardeLin.C_Crypta");
        private const int Iterations = 1000;

        private static byte[] Chiave(string key)
        {
            using (var kdf = new Rfc2898DeriveBytes(key ?? "", Salt, Iterations))
            {
                return kdf.GetBytes(32);
            }
        }

        public string Encrypt(string text, string key)
        {
            if (string.IsNullOrEmpty(text))
                return "";
            using (var aes = Aes.Create())
            {
                aes.Key = Chiave(key);
                aes.GenerateIV();
                using (var ms = new MemoryStream())
                {
                    ms.Write(aes.IV, 0, aes.IV.Length);
                    using (var cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        byte[] b = Encoding.UTF8.GetBytes(text);
                        cs.Write(b, 0, b.Length);
                    }
                    return Convert.ToBase64String(ms.ToArray());
                }
            }
        }

        public string Decrypt(string text, string key)
        {
            if (string.IsNullOrEmpty(text))
                return "";
            byte[] all;
            try
            {
                all = Convert.FromBase64String(text);
            }
            catch (FormatException)
            {
                return text;
            }
            if (all.Length < 32 || all.Length % 16 != 0)
                return text;
            try
            {
                using (var aes = Aes.Create())
                {
                    aes.Key = Chiave(key);
                    byte[] iv = new byte[16];
                    Array.Copy(all, iv, 16);
                    aes.IV = iv;
                    using (var dec = aes.CreateDecryptor())
                    {
                        byte[] plain = dec.TransformFinalBlock(all, 16, all.Length - 16);
                        return Encoding.UTF8.GetString(plain);
                    }
                }
            }
            catch (CryptographicException)
            {
                return text;
            }
        }
    }
}
