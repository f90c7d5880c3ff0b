using System;
using System.Security.Cryptography;
using System.Text;

namespace TelraDex.Common.Helpers
{
	/// <summary>
	/// Chiffrement RSA avec la clef publique (PEM) donnée par le serveur à la connexion.
	/// </summary>
	public static class CryptographyHelper
	{
		#region Methods

		public static string Encrypt(string plain, string publicKey)
		{
			using (RSA rsa = RSA.Create())
			{
				rsa.ImportFromPem(publicKey);
				// The UTF-8 bytes must fit one RSA block: a 2048-bit key with OAEP-SHA256 takes at
				// most 190 bytes.
				byte[] encrypted = rsa.Encrypt(Encoding.UTF8.GetBytes(plain), RSAEncryptionPadding.OaepSHA256);
				return Convert.ToBase64String(encrypted);
			}
		}

		#endregion
	}
}
