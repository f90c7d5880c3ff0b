// Stands in for the TelraDex web server (which can't be had here): its RSA key pair and the EncryptedLogin check.
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace TelraDex.Server
{
    /// <summary>
    /// Key pair made at first start and kept in the data folder (a restart keeps the public key the phones hold).
    /// The phone encrypts with the public half (CryptographyHelper: RSA OAEP-SHA256, Base64).
    /// </summary>
    public sealed class ServerKey
    {
        private readonly RSA rsa = RSA.Create(2048);

        public string PublicPem { get; }

        public ServerKey(string pemFile)
        {
            if (File.Exists(pemFile))
                rsa.ImportFromPem(File.ReadAllText(pemFile));
            else
                File.WriteAllText(pemFile, rsa.ExportPkcs8PrivateKeyPem());
            PublicPem = rsa.ExportSubjectPublicKeyInfoPem();
        }

        /// <summary>Base64 encrypted by the phone -> text, or null when it is not ours.</summary>
        public string Decrypt(string base64)
        {
            try
            {
                return Encoding.UTF8.GetString(rsa.Decrypt(Convert.FromBase64String(base64.Trim()), RSAEncryptionPadding.OaepSHA256));
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>`Authorization: EncryptedLogin &lt;base64 of "login;timestampISO"&gt;` -> login, or null.</summary>
        public string LoginFrom(string authorization)
        {
            const string scheme = "EncryptedLogin ";
            if (authorization == null || !authorization.StartsWith(scheme, StringComparison.Ordinal))
                return null;
            string plain = Decrypt(authorization.Substring(scheme.Length));
            int sep = plain?.LastIndexOf(';') ?? -1;
            if (sep <= 0 || !DateTime.TryParse(plain.Substring(sep + 1), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out _))
                return null;
            return plain.Substring(0, sep);
        }
    }
}
