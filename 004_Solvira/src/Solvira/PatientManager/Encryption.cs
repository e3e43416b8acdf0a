using System;
using System.Security.Cryptography;
using System.Text;

namespace Solvira.PatientManager
{
    /// <summary>
    /// Encrypts the data files and the patient-manager messages: AES-256 in CBC mode with PKCS7
    /// padding, over the UTF-8 text. The output is Base64 of a random 16-byte IV followed by the
    /// cipher text. The key is the SHA-256 of KeyPhrase, which the patient manager shares.
    /// </summary>
    public static class Encryption
    {
        const string KeyPhrase = "Solvira.PatientManager.Encryption";
        static readonly byte[] Key = SHA256.HashData(Encoding.UTF8.GetBytes(KeyPhrase));

        public static string Encrypt(string text)
        {
            using var aes = Aes.Create();
            aes.Key = Key;
            aes.GenerateIV();
            var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV);
            var output = new byte[aes.IV.Length + cipher.Length];
            aes.IV.CopyTo(output, 0);
            cipher.CopyTo(output, aes.IV.Length);
            return Convert.ToBase64String(output);
        }

        public static string Decrypt(string text)
        {
            var input = Convert.FromBase64String(text.Trim());
            using var aes = Aes.Create();
            aes.Key = Key;
            return Encoding.UTF8.GetString(aes.DecryptCbc(input.AsSpan(16), input.AsSpan(0, 16)));
        }
    }
}
