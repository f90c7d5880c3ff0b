using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json;
using TelraDex.Common.Helpers;
using TelraDex.Dto;
using TelraDex.Model.Requests;
using TelraDex.Model.Responses;
using TelraDex.Server;
using TelraDex.Service.Taureau;
using Xunit;

namespace TelraDex.Tests
{
	/// <summary>
	/// Le serveur de remplacement (stubs/TelraDex.Server) sur un port libre, avec ses données de départ :
	/// les règles sur lesquelles reposent la connexion et la synchronisation, vues comme le client les voit.
	/// </summary>
	public class ServerTests : IAsyncLifetime
	{
		private const string Login = "eleveur@telradex.test";
		private WebApplication server;
		private HttpClient http;

		public async Task InitializeAsync()
		{
			var libre = new TcpListener(IPAddress.Loopback, 0);
			libre.Start();
			int port = ((IPEndPoint)libre.LocalEndpoint).Port;
			libre.Stop();
			server = TelraDexServer.Build(port, TestDb.NewFolder());
			await server.StartAsync();
			http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}") };
		}

		public async Task DisposeAsync()
		{
			http.Dispose();
			await server.StopAsync();
			await server.DisposeAsync();
		}

		/// <summary>Comme WebServiceClient : JSON Newtonsoft, en-tête EncryptedLogin chiffré avec la clef publique reçue.</summary>
		private async Task<(HttpStatusCode, string)> SendAsync(HttpMethod method, string path, string publicKey = null, object body = null, string login = Login)
		{
			using var request = new HttpRequestMessage(method, path);
			if (publicKey != null)
				request.Headers.TryAddWithoutValidation("Authorization", "EncryptedLogin " + CryptographyHelper.Encrypt($"{login};{DateTime.UtcNow:O}", publicKey));
			if (body != null)
				request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
			using var response = await http.SendAsync(request);
			return (response.StatusCode, await response.Content.ReadAsStringAsync());
		}

		private async Task<string> PublicKeyAsync(string password = "vache2024")
		{
			var (status, json) = await SendAsync(HttpMethod.Post, "/auth/connexion", body: new ConnexionRequest { Login = Login, Password = password });
			return status == HttpStatusCode.OK ? JsonConvert.DeserializeObject<ConnexionResponse>(json).PublicKey : json;
		}

		[Fact]
		public async Task ConnexionIsRefusedWithAWrongPasswordAndGivesThePublicKeyWithTheRightOne()
		{
			Assert.Equal((HttpStatusCode.BadRequest, "LoginMdPIncorrect"),
				await SendAsync(HttpMethod.Post, "/auth/connexion", body: new ConnexionRequest { Login = Login, Password = "faux" }));
			Assert.StartsWith("-----BEGIN PUBLIC KEY-----", await PublicKeyAsync());
		}

		[Fact]
		public async Task CallsWithoutOrWithABadEncryptedLoginAreRefused()
		{
			var key = await PublicKeyAsync();
			var refus = (HttpStatusCode.Unauthorized, "LoginMdPIncorrect");
			Assert.Equal(refus, await SendAsync(HttpMethod.Get, "/utilisateurs/me"));
			Assert.Equal(refus, await SendAsync(HttpMethod.Get, "/utilisateurs/me", key, login: "inconnu@telradex.test"));
			using (var autreClef = RSA.Create())
				Assert.Equal(refus, await SendAsync(HttpMethod.Get, "/utilisateurs/me", autreClef.ExportSubjectPublicKeyInfoPem()));

			var (status, json) = await SendAsync(HttpMethod.Get, "/utilisateurs/me", key);
			Assert.Equal((HttpStatusCode.OK, Login), (status, JsonConvert.DeserializeObject<UtilisateurDto>(json).Login));
		}

		[Fact]
		public async Task AnInseminationSentComesBackValidatedAtTheNextSynchronisation()
		{
			var key = await PublicKeyAsync();
			var ia = new IADto
			{
				Id = Guid.NewGuid().ToString(), DateMaj = DateTime.Now, CheptelId = "3025684b-6f36-4ba2-9c24-093f16ddc3b0", CodeEtat = "EN_Envoye",
				CodePaysAnimal = "FR", NumeroOfficielAnimal = "3512345001", CodePaysTaureau = "FR", NumeroOfficielTaureau = "2997001234",
				CodeSexage = "NonSexe", DateIA = DateTime.Now.AddHours(-2),
			};
			Assert.Equal(HttpStatusCode.OK, (await SendAsync(HttpMethod.Post, "/notificationsIA", key, new[] { ia })).Item1);
			var finDeSynchro = DateTime.Now;

			var (status, json) = await SendAsync(HttpMethod.Get, "/notificationsIA?dateMaj=" + Uri.EscapeDataString(finDeSynchro.ToString("O")), key);
			Assert.Equal(HttpStatusCode.OK, status);
			Assert.Equal("EN_Valide", Assert.Single(JsonConvert.DeserializeObject<List<IADto>>(json), o => o.Id == ia.Id).CodeEtat);
		}

		[Fact]
		public async Task TheBullsCsvIsImportedIntoThePhoneDatabase()
		{
			var (status, csv) = await SendAsync(HttpMethod.Get, "/taureaux", await PublicKeyAsync());
			Assert.Equal(HttpStatusCode.OK, status);

			using var db = TestDb.Create();
			var taureaux = new TaureauService(db, ServiceTests.Log);
			await taureaux.ImportSqlCsv(csv, (i, total) => { });
			Assert.Equal(7, await taureaux.CountTaureauxAsync());
		}
	}
}
