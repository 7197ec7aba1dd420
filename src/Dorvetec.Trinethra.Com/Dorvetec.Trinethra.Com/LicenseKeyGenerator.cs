using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Dorvetec.Trinethra.Loging;

namespace Dorvetec.Trinethra.Com
{
    /// <summary>
    /// Encrypts and decrypts the protected settings (connection string, flags) and decrypts licence files.
    /// AES-256-CBC; the key is derived from a pass phrase, the IV leads the base64 text. Licence texts have a
    /// key derivation of their own (salt and rounds), which nothing here encrypts with: licences are made by the issuer.
    /// </summary>
    public static class LicenseKeyGenerator
    {
        private const string SettingsPassPhrase = "Dorvetec.Trinethra.Settings";
        private static readonly byte[] Salt = Encoding.UTF8.GetBytes("Trinethra.Salt.v1");
        private static readonly byte[] LicenseSalt = Encoding.UTF8.GetBytes("Trinethra.License.v1");
        private const int Rounds = 10000;
        private const int LicenseRounds = 20000;

        public static string Encrypt(string plainText)
        {
            return Encrypt(plainText, SettingsPassPhrase);
        }

        public static string Decrypt(string cipherText)
        {
            return Decrypt(cipherText, SettingsPassPhrase, Salt, Rounds);
        }

        /// <summary>
        /// Decrypts a licence file's text with the activation code it was issued for.
        /// </summary>
        public static string DecryptLicenseText(string licenseText, string activationCode)
        {
            return Decrypt(licenseText.Trim(), activationCode, LicenseSalt, LicenseRounds);
        }

        private static string Encrypt(string plainText, string passPhrase)
        {
            using (var aes = CreateAes(passPhrase, Salt, Rounds))
            {
                aes.GenerateIV();
                using (var ms = new MemoryStream())
                {
                    ms.Write(aes.IV, 0, aes.IV.Length);
                    using (var cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        var bytes = Encoding.UTF8.GetBytes(plainText);
                        cs.Write(bytes, 0, bytes.Length);
                    }
                    return Convert.ToBase64String(ms.ToArray());
                }
            }
        }

        private static string Decrypt(string cipherText, string passPhrase, byte[] salt, int rounds)
        {
            var data = Convert.FromBase64String(cipherText);
            using (var aes = CreateAes(passPhrase, salt, rounds))
            {
                var iv = new byte[16];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (var ms = new MemoryStream(data, iv.Length, data.Length - iv.Length))
                using (var cs = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Read))
                using (var reader = new StreamReader(cs, Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        private static Aes CreateAes(string passPhrase, byte[] salt, int rounds)
        {
            var aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            using (var kdf = new Rfc2898DeriveBytes(passPhrase ?? "", salt, rounds))
            {
                aes.Key = kdf.GetBytes(32);
            }
            return aes;
        }
    }
}
