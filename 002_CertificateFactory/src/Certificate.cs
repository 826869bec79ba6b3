/*
 * Wraps a string payload in AES encryption (CBC mode, PKCS7 padding), storing only the Base64
 * ciphertext and decrypting it whenever it is asked for. The constructor encrypts once through the
 * static Encrypt, and Decrypted calls the static Decrypt on each read. Both paths build their key
 * and IV from the same two class constants encoded as UTF-8, so they must stay identical.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace CertificateFactory
{
    public class Certificate
    {
        /// <summary>
        /// The key and IV bytes come from these strings through UTF-8, so changing either makes
        /// ciphertext produced earlier unreadable.
        /// </summary>
        private const string _key = "KEY-PLACEHOLDER-";
        private const string _iv = "1234567890123456";

        private string _encrypted;
        public string Encrypted
        {
            get { return _encrypted; }
        }

        public string Decrypted
        {
            // Decrypts again on every access; the plain text is never cached.
            get { return Decrypt(_encrypted); }
        }

        public Certificate(string payloadForCertification)
        {
            _encrypted = Encrypt(payloadForCertification);
        }

        public static string Decrypt(string encryptedString)
        {
            // Decrypts an encrypted string
            byte[] encryptedBytes = Convert.FromBase64String(encryptedString);

            using (AesManaged provider = new AesManaged() { Mode = CipherMode.CBC, Padding = PaddingMode.PKCS7 })
            {
                ICryptoTransform decryptor = provider.CreateDecryptor(Encoding.UTF8.GetBytes(_key), Encoding.UTF8.GetBytes(_iv));

                using (MemoryStream ms = new MemoryStream(encryptedBytes))
                {
                    using (CryptoStream cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader sr = new StreamReader(cs))
                        {
                            // Reading to the end strips the PKCS7 padding, and input that is
                            // corrupted or was encrypted with other key material fails here with a
                            // cryptographic exception.
                            return sr.ReadToEnd();
                        }
                    }
                }
            }
        }

        public static string Encrypt(string payload)
        {
            // Converts a string into an encrypted string
            using (AesManaged provider = new AesManaged() { Mode = CipherMode.CBC, Padding = PaddingMode.PKCS7 })
            {
                ICryptoTransform encryptor = provider.CreateEncryptor(Encoding.UTF8.GetBytes(_key), Encoding.UTF8.GetBytes(_iv));

                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                    {
                        using (StreamWriter sw = new StreamWriter(cs))
                        {
                            sw.Write(payload);
                        }

                        // The array is read only after the StreamWriter is disposed, which closes
                        // the CryptoStream and writes the final padded block; reading it earlier
                        // would lose that block.
                        return Convert.ToBase64String(ms.ToArray());
                    }
                }
            }
        }
    }
}
