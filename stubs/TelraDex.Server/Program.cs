// Stands in for the TelraDex web server (which can't be had here): start-up and the 19 endpoints the app calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using TelraDex.Common.Exceptions;
using TelraDex.Db;
using TelraDex.Dto;
using TelraDex.Entity;
using TelraDex.Model.Requests;
using TelraDex.Model.Responses;
using TelraDex.Service.Animal;
using TelraDex.Service.Cheptel;
using TelraDex.Service.IA;
using TelraDex.Service.Media;
using TelraDex.Service.RefApplication;
using TelraDex.Service.RefRace;
using TelraDex.Service.Taureau;
using TelraDex.Service.TaureauCheptel;
using TelraDex.Service.Utilisateur;

namespace TelraDex.Server
{
    public static class Program
    {
        /// <summary>dotnet run --project stubs/TelraDex.Server -- [port=5080] [dataFolder=&lt;bin&gt;/data]</summary>
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
            string folder = Path.GetFullPath(args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "data"));
            var app = TelraDexServer.Build(port, folder);
            Console.WriteLine($"TelraDex web API stand-in on http://127.0.0.1:{port} (data: {folder})");
            app.Run();
        }
    }

    public static class TelraDexServer
    {
        private const string LightHerd = "fc0e3ed4-0444-4232-a410-c3fdce397de6";

        public static WebApplication Build(int port, string dataFolder)
        {
            string medias = Directory.CreateDirectory(Path.Combine(dataFolder, "medias")).FullName;
            string logs = Directory.CreateDirectory(Path.Combine(dataFolder, "logs")).FullName;
            string dbPath = Path.Combine(dataFolder, "telradex-server.db");
            var seed = Seed.Load(Path.Combine(AppContext.BaseDirectory, "Data", "seed.json"));
            ServerDb.Create(dbPath, seed);
            var passwords = seed.Utilisateurs.ToDictionary(o => o.Login, o => o.Password, StringComparer.OrdinalIgnoreCase);
            var key = new ServerKey(Path.Combine(dataFolder, "server-key.pem"));

            var builder = WebApplication.CreateBuilder();
            builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
            builder.WebHost.ConfigureKestrel(o => o.Limits.MaxRequestBodySize = null);
            builder.Services.Configure<FormOptions>(o => o.MultipartBodyLengthLimit = long.MaxValue);
            builder.Logging.ClearProviders().AddSimpleConsole(o => o.SingleLine = true).SetMinimumLevel(LogLevel.Warning);
            builder.Services.ConfigureHttpJsonOptions(o =>
            {
                o.SerializerOptions.PropertyNamingPolicy = null;
                o.SerializerOptions.ReferenceHandler = ReferenceHandler.IgnoreCycles;
            });
            builder.Services.AddScoped(_ => ServerDb.Open(dbPath))
                .AddScoped<UtilisateurService>().AddScoped<CheptelService>().AddScoped<AnimalService>()
                .AddScoped<RefApplicationService>().AddScoped<TaureauService>().AddScoped<TaureauCheptelService>()
                .AddScoped<RefRaceService>().AddScoped<IAService>().AddScoped<MediaService>();
            var app = builder.Build();

            // One line per request; EncryptedLogin checked on every call but /auth/connexion and /ping; errors as AppResources keys.
            app.Use(async (c, next) =>
            {
                string login = null;
                try
                {
                    string path = c.Request.Path.Value ?? "";
                    if (!path.Equals("/ping", StringComparison.OrdinalIgnoreCase) && !path.Equals("/auth/connexion", StringComparison.OrdinalIgnoreCase))
                    {
                        login = key.LoginFrom(c.Request.Headers.Authorization);
                        var user = login == null ? null : await FindAsync(c.RequestServices.GetRequiredService<UtilisateurService>(), login);
                        if (user == null)
                        {
                            await Key(401, "LoginMdPIncorrect").ExecuteAsync(c);
                            return;
                        }
                        c.Items[nameof(UtilisateurDto)] = user;
                    }
                    await next(c);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    if (!c.Response.HasStarted)
                        await Key(e is MetierException ? 400 : 500, e is MetierException ? "ErreurSauvegarde" : "ErreurInterne").ExecuteAsync(c);
                }
                finally
                {
                    Console.WriteLine($"{DateTime.Now:HH:mm:ss} {c.Request.Method} {c.Request.Path}{c.Request.QueryString} -> {c.Response.StatusCode} {login}");
                }
            });

            app.MapPost("/auth/connexion", async (ConnexionRequest r, UtilisateurService users) =>
                r?.Login != null && passwords.TryGetValue(r.Login, out var password) && password == r.Password && await FindAsync(users, r.Login) != null
                    ? Results.Json(new ConnexionResponse { PublicKey = key.PublicPem })
                    : Key(400, "LoginMdPIncorrect"));

            app.MapGet("/ping", () => "pong");

            app.MapGet("/utilisateurs/me", (HttpContext c) => Me(c));

            // A light-version user gets only the placeholder herd 99999999 that holds its media (MainViewModel reads it so)
            app.MapGet("/cheptels", async (HttpContext c, CheptelService s) => Me(c).isVersionLight
                ? new List<CheptelDto> { await s.GetCheptelLightMode() }
                : await s.GetAllAsync(Me(c).Login, DateMaj(c)));

            app.MapGet("/vaches", async (HttpContext c, AnimalService s) => await s.GetAllAsync(Me(c).Login, DateMaj(c)));

            app.MapGet("/Application", async (HttpContext c, RefApplicationService s) => Csv(await s.Export(DateMaj(c))));

            app.MapGet("/taureaux", async (HttpContext c, TaureauService s) => Csv(await s.Export(DateMaj(c), Me(c).Login)));

            app.MapGet("/taureaux/taureauxFav", async (HttpContext c, TaureauCheptelService s) => Csv(await s.Export(DateMaj(c), Me(c).Login)));

            app.MapGet("/races", async (HttpContext c, RefRaceService s) => Csv(await s.Export(DateMaj(c))));

            app.MapGet("/notificationsIA", async (HttpContext c, IAService s, TelraDexContext db) =>
            {
                // The registry behind the real server answers after the upload: what came at an earlier call is decided now
                // (dated now, so that the next sync, which asks from the end of the previous one, gets it). Refused: a bull
                // the server doesn't know, a cow that isn't in that herd on the server (error codes and labels in seed.json).
                string login = Me(c).Login;
                foreach (var ia in await db.IAs.Where(o => o.CodeEtat == "EN_Envoye" && o.Cheptel.CheptelUtilisateurs.Any(u => u.Utilisateur.Login == login)).ToListAsync())
                {
                    string erreur = !await db.Taureaux.AnyAsync(o => o.Pays.Code == ia.CodePaysTaureau && o.NumeroOfficiel == ia.NumeroOfficielTaureau) ? "TAUREAU_INCONNU"
                        : !await db.Presences.AnyAsync(o => o.CheptelId == ia.CheptelId && o.Animal.Pays.Code == ia.CodePaysAnimal && o.Animal.NumeroOfficiel == ia.NumeroOfficielAnimal) ? "VACHE_HORS_CHEPTEL"
                        : null;
                    if (erreur == null)
                        await s.Validate(new IADto { Id = ia.Id });
                    else
                        (ia.CodeEtat, ia.CodeErreur, ia.PaysErreurId, ia.DateMaj) = ("EN_Erreur", erreur, ServerDb.FR, DateTime.Now);
                }
                await db.SaveChangesAsync();
                return await s.GetAllTraiteesAsync(login, DateMaj(c));
            });

            app.MapGet("/medias/suppression", async (HttpContext c, TelraDexContext db) =>
            {
                var me = Me(c);
                var deleted = db.Medias.Where(o => o.Suppression == 'S'
                    && ((me.isVersionLight && o.CheptelId == LightHerd) || o.Cheptel.CheptelUtilisateurs.Any(u => u.Utilisateur.Login == me.Login)));
                // Deletions not told yet (Envoye false) are dated now, as for the IAs above.
                foreach (var media in await deleted.Where(o => !o.Envoye).ToListAsync())
                {
                    media.Envoye = true;
                    media.DateMaj = DateTime.Now;
                }
                await db.SaveChangesAsync();
                var date = DateMaj(c) ?? DateTime.MinValue;
                return await deleted.Where(o => o.DateMaj >= date).Select(o => o.Id).ToListAsync();
            });

            app.MapPost("/utilisateurs/editInfosEdel", async (ModifUserEdelRequest r, HttpContext c, UtilisateurService s) =>
            {
                string mdp = r.PasswordEdel == null ? null : key.Decrypt(r.PasswordEdel);
                if (r.PasswordEdel != null && mdp == null)
                    return Key(400, "LoginMdPIncorrect");
                await s.SaveInfosEdel(Me(c), r.LoginEdel, mdp, r.Datemaj);
                return Results.Ok();
            });

            app.MapPost("/notificationsIA", async (List<IADto> ias, IAService s, TelraDexContext db) => await SaveEach(ias, db, ia =>
            {
                ia.CodeEtat = "EN_Envoye";
                ia.DateMaj = DateTime.Now;
                return s.SaveAsync(ia);
            }));

            app.MapPost("/medias", async (HttpContext c, MediaService s) =>
            {
                var form = await c.Request.ReadFormAsync();
                var file = form.Files["file"];
                if (file == null)
                    return Key(400, "MediaNull");
                string name = Path.GetFileName(file.FileName);
                using (var stream = File.Create(Path.Combine(medias, name)))
                    await file.CopyToAsync(stream);
                var m = form.TryGetValue("json", out var json) ? JsonSerializer.Deserialize<MediaUpload>(json.ToString(), JsonSerializerOptions.Web) : null;
                if (m != null)
                    await s.SaveAsync(new MediaDto(name, m.CheptelId, m.CodePaysAnimal, m.NumeroOfficielAnimal) { Id = m.Id, Note = m.Note, Envoye = true });
                return Results.Ok();
            });

            app.MapDelete("/medias/{id}", async (string id, TelraDexContext db) =>
            {
                var media = await db.Medias.FindAsync(id);
                if (media == null)
                    return Key(404, "MediaNull");
                if (media.Suppression != 'S')
                {
                    File.Delete(Path.Combine(medias, media.NomFichier));
                    media.Suppression = 'S';
                    media.Envoye = false;
                    media.DateMaj = DateTime.Now;
                    await db.SaveChangesAsync();
                }
                return Results.Ok();
            });

            app.MapPatch("/medias/{id}", async (string id, HttpContext c, TelraDexContext db) =>
            {
                var media = await db.Medias.FindAsync(id);
                if (media == null)
                    return Key(404, "MediaNull");
                using var patch = await JsonDocument.ParseAsync(c.Request.Body);
                foreach (var op in patch.RootElement.EnumerateArray())
                    if (string.Equals(op.GetProperty("path").GetString(), "/Note", StringComparison.OrdinalIgnoreCase) && op.GetProperty("op").GetString() is "replace" or "add")
                        media.Note = op.GetProperty("value").GetString();
                media.DateMaj = DateTime.Now;
                await db.SaveChangesAsync();
                return Results.Ok();
            });

            app.MapPost("/taureaux/envoiTaureauxFavs", async (List<TaureauCheptel> favoris, TaureauCheptelService s, TelraDexContext db) =>
                await SaveEach(favoris, db, o => s.SaveAsync(o)));

            app.MapPost("/taureaux/envoiTaureauxLocaux", async (List<TaureauDto> taureaux, TaureauService s, TelraDexContext db) =>
                await SaveEach(taureaux, db, o => s.SaveAsync(o)));

            app.MapPost("/logs", async (HttpContext c) =>
            {
                var file = (await c.Request.ReadFormAsync()).Files.FirstOrDefault();
                if (file == null)
                    return Key(400, "ErreurSauvegarde");
                string folder = Directory.CreateDirectory(Path.Combine(logs, Path.GetFileName(Me(c).Login))).FullName;
                using (var stream = File.Create(Path.Combine(folder, Path.GetFileName(file.FileName))))
                    await file.CopyToAsync(stream);
                return Results.Ok();
            });

            return app;
        }

        private static IResult Key(int status, string key) => Results.Text(key, "text/plain", Encoding.UTF8, status);

        private static UtilisateurDto Me(HttpContext c) => (UtilisateurDto)c.Items[nameof(UtilisateurDto)];

        /// <summary>The user whatever the case of the login typed (as the real server's MySQL compares); then its own login is used.</summary>
        private static async Task<UtilisateurDto> FindAsync(UtilisateurService users, string login) =>
            (await users.GetAllAsync()).FirstOrDefault(o => string.Equals(o.Login, login, StringComparison.OrdinalIgnoreCase))?.ToUtilisateurDto();

        private static DateTime? DateMaj(HttpContext c) =>
            DateTime.TryParse(c.Request.Query["dateMaj"], CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) ? date : null;

        private static IResult Csv(Stream csv) => csv == null ? Key(500, "ErreurInterne") : Results.Stream(csv, "text/plain; charset=utf-8");

        /// <summary>Keeps each item it can; one refused (unknown herd, bull...) makes the answer an error, the others stay kept.</summary>
        private static async Task<IResult> SaveEach<T>(List<T> items, TelraDexContext db, Func<T, Task> save)
        {
            int refused = 0;
            foreach (var item in items ?? new List<T>())
            {
                try
                {
                    await save(item);
                }
                catch (MetierException e)
                {
                    refused++;
                    db.ChangeTracker.Clear();
                    Console.WriteLine($"  not kept: {e.Message}");
                }
            }
            return refused == 0 ? Results.Ok() : Key(400, "ErreurSauvegarde");
        }

        /// <summary>The `json` part of POST /medias (camelCase).</summary>
        private sealed class MediaUpload
        {
            public string Id { get; set; }
            public string CheptelId { get; set; }
            public string CodePaysAnimal { get; set; }
            public string NumeroOfficielAnimal { get; set; }
            public string Note { get; set; }
        }
    }
}
