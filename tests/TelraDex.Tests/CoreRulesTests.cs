using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using MvvmCross.Logging;
using TelraDex.Common.Helpers;
using TelraDex.Core.Configuration;
using TelraDex.Core.Logs;
using TelraDex.Core.Tools;
using TelraDex.Core.Validator;
using TelraDex.Core.Validator.Rules;
using Xunit;

namespace TelraDex.Tests
{
	/// <summary>
	/// Règles du cœur sur lesquelles reposent les travaux : configuration.ini, logs, validation, flux MJPEG, chiffrement.
	/// </summary>
	public class CoreRulesTests
	{
		[Fact]
		public void ConfigurationIsCreatedWithDefaultsThenReadBackAndRejectsUnknownKeys()
		{
			var path = Path.Combine(TestDb.NewFolder(), "configuration.ini");
			var config = new Config(path);
			config.Load();
			Assert.True(File.Exists(path));
			Assert.Equal("Warn", config.Logs.Level);
			Assert.Equal("10.0.0.1", config.Endoscope.IPAddress);

			config.Endoscope.TCPPort = 40100;
			config.Save();
			var relu = new Config(path) { SkipMissingDataException = false };
			relu.Load();
			Assert.Equal(40100, relu.Endoscope.TCPPort);
			Assert.Equal("https://app.service.example/api/v1", relu.Synchronisation.Url);

			File.AppendAllText(path, Environment.NewLine + "[Inconnu]" + Environment.NewLine + "Cle = 1" + Environment.NewLine);
			Assert.ThrowsAny<Exception>(() => new Config(path) { SkipMissingDataException = false }.Load());
		}

		[Fact]
		public void LogLevelFromConfigurationFiltersTheDailyFile()
		{
			var dossier = TestDb.NewFolder();
			var config = new Config(Path.Combine(dossier, "configuration.ini"));
			config.Load();
			var provider = new MvxTelraDexLoggerProvider(Path.Combine(dossier, "TelraDex"), ".yyyy-MM-dd", ".log");
			var log = provider.GetLogFor<CoreRulesTests>();

			provider.MvxLogLevel = (MvxLogLevel)Enum.Parse(typeof(MvxLogLevel), config.Logs.Level);
			log.Info("information filtrée");
			log.Error("erreur gardée");

			var fichier = Path.Combine(dossier, $"TelraDex.{DateTime.Now:yyyy-MM-dd}.log");
			var contenu = File.ReadAllText(fichier);
			Assert.DoesNotContain("information filtrée", contenu);
			Assert.Contains("erreur gardée", contenu);

			LogHelper.Delete(fichier);
			Assert.False(File.Exists(fichier));
			log.Error("après envoi");
			Assert.Contains("après envoi", File.ReadAllText(fichier));
		}

		private class Saisie : MvxValidationViewModel
		{
			private string numero;
			public string Numero { get => numero; set => SetProperty(ref numero, value); }
			public IValidationErrors NumeroErrors { get; set; }

			public Saisie()
			{
				AddValidationFor(() => Numero).Required().MaxLength(4).WithErrorProperty(() => NumeroErrors);
				EnableValidation();
			}
		}

		[Fact]
		public void ValidatorReportsEachBrokenRuleOnTheErrorProperty()
		{
			var saisie = new Saisie();
			Assert.True(saisie.HasError);
			Assert.Equal(RequiredRule.DefaultMessage, saisie.NumeroErrors.Single().Message);

			saisie.Numero = "12345";
			Assert.Equal("4 caractères maximum", saisie.NumeroErrors.Single().Message);

			saisie.Numero = "1234";
			Assert.Null(saisie.NumeroErrors);
			Assert.False(saisie.HasError);
		}

		[Fact]
		public async Task MjpegFramesAreCutOnJpegMarkersAndTheEndOfStreamIsAnError()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var serveur = Task.Run(async () =>
			{
				using var client = await listener.AcceptTcpClientAsync();
				using var stream = client.GetStream();
				var reader = new StreamReader(stream);
				while (!string.IsNullOrEmpty(await reader.ReadLineAsync())) { }
				var corps = new MemoryStream();
				void ecrire(string texte) => corps.Write(Encoding.ASCII.GetBytes(texte));
				ecrire("HTTP/1.1 200 OK\r\nContent-Type: multipart/x-mixed-replace; boundary=img\r\n\r\n--img\r\nContent-Type: image/jpeg\r\n\r\n");
				corps.Write(new byte[] { 0xFF, 0xD8, 1, 2, 0xFF, 0xD9 });
				ecrire("\r\n--img\r\n\r\n");
				corps.Write(new byte[] { 0xFF, 0xD8, 0xFF, 3, 0xFF, 0xD9 });
				await stream.WriteAsync(corps.ToArray());
			});

			var images = new System.Collections.Generic.List<byte[]>();
			var url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
			await Assert.ThrowsAsync<IOException>(() => SimpleMJPEGDecoder.StartAsync(images.Add, url, null, null, null, 4));
			await serveur;
			listener.Stop();

			Assert.Equal(new byte[] { 0xFF, 0xD8, 1, 2, 0xFF, 0xD9 }, images[0]);
			Assert.Equal(new byte[] { 0xFF, 0xD8, 0xFF, 3, 0xFF, 0xD9 }, images[1]);
			Assert.Equal(2, images.Count);
		}

		[Fact]
		public void EncryptedLoginIsReadableWithTheServerPrivateKey()
		{
			using var rsa = RSA.Create(2048);
			var texte = $"eleveur@telradex.fr;{DateTime.UtcNow:O}";

			var chiffre = CryptographyHelper.Encrypt(texte, rsa.ExportSubjectPublicKeyInfoPem());

			Assert.Equal(texte, Encoding.UTF8.GetString(rsa.Decrypt(Convert.FromBase64String(chiffre), RSAEncryptionPadding.OaepSHA256)));
		}
	}
}
