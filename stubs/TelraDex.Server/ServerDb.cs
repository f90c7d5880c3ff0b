// Stands in for the TelraDex web server (which can't be had here): its own SQLite database, seeded at first start.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using SQLitePCL;
using TelraDex.Db;
using TelraDex.Db.Migrations;
using TelraDex.Db.Sqlite;
using TelraDex.Entity;

namespace TelraDex.Server
{
    public static class ServerDb
    {
        public const string FR = "dd69007c-0510-4bf1-a198-d85198fcda48";

        public static TelraDexContext Open(string dbPath)
        {
            var db = SqliteContextFactory<TelraDexContext>.GetContext(dbPath);
            var connection = (SqliteConnection)db.Database.GetDbConnection();
            // The services' export SQL is MySQL's: concat() (an empty column, NULL, written as nothing, so that no row is lost)...
            connection.CreateFunction("concat", (object[] args) =>
                string.Concat(args.Select(o => o is DBNull ? null : Convert.ToString(o, CultureInfo.InvariantCulture))), true);
            // ...and ";" in double quotes a string, as MySQL takes it (SQLite's DQS setting, off in this SQLite build).
            connection.StateChange += (_, e) =>
            {
                if (e.CurrentState == ConnectionState.Open)
                    raw.sqlite3_db_config(connection.Handle, 1013 /* SQLITE_DBCONFIG_DQS_DML */, 1, out int _);
            };
            return db;
        }

        /// <summary>Creates the database like the phone does and loads the seed into it when it has no user yet.</summary>
        public static void Create(string dbPath, Seed seed)
        {
            using var db = Open(dbPath);
            db.Database.EnsureCreated();
            db.Migrate();
            if (db.Utilisateurs.Any())
                return;
            var now = DateTime.Now;
            foreach (var u in seed.Utilisateurs)
            {
                db.Add(new Utilisateur { Id = u.Id, Login = u.Login, isVersionLight = u.isVersionLight, DateMaj = now });
                db.AddRange(u.Cheptels.Select(c => new CheptelUtilisateur { CheptelId = c, UtilisateurId = u.Id }));
            }
            seed.Cheptels.ForEach(o => o.DateMaj = now);
            seed.Animaux.ForEach(o => { o.DateMaj = now; o.PaysId ??= FR; o.HistoriqueVelages?.ToList().ForEach(v => v.DateMaj = now); });
            seed.Taureaux.ForEach(o => { o.DateMaj = now; o.PaysId ??= FR; o.PaysUtilisationId ??= FR; o.Local = false; });
            seed.Races.ForEach(o => o.DateMaj = now);
            seed.Parametres.ForEach(o => o.DateMaj = now);
            seed.Favoris.ForEach(o => o.DateMaj = now);
            seed.Erreurs.ForEach(o => { o.DateMaj = now; o.PaysId ??= FR; o.RefLibelleErreurNotifs.ToList().ForEach(l => l.DateMaj = now); });
            db.AddRange(seed.Cheptels);
            db.AddRange(seed.Animaux);
            db.AddRange(seed.Taureaux);
            db.AddRange(seed.Races);
            db.AddRange(seed.Parametres);
            db.AddRange(seed.Favoris);
            db.AddRange(seed.Erreurs);
            db.SaveChanges();
        }
    }

    /// <summary>Data/seed.json: users (with their passwords and herds), herds, cows, bulls, races, parameters, favourites, IA errors.</summary>
    public class Seed
    {
        public class User
        {
            public string Id { get; set; }
            public string Login { get; set; }
            public string Password { get; set; }
            public bool isVersionLight { get; set; }
            public List<string> Cheptels { get; set; } = new List<string>();
        }

        public List<User> Utilisateurs { get; set; } = new List<User>();
        public List<Cheptel> Cheptels { get; set; } = new List<Cheptel>();
        public List<Animal> Animaux { get; set; } = new List<Animal>();
        public List<Taureau> Taureaux { get; set; } = new List<Taureau>();
        public List<RefRace> Races { get; set; } = new List<RefRace>();
        public List<RefApplication> Parametres { get; set; } = new List<RefApplication>();
        public List<TaureauCheptel> Favoris { get; set; } = new List<TaureauCheptel>();
        public List<RefErreurNotif> Erreurs { get; set; } = new List<RefErreurNotif>();

        public static Seed Load(string file) =>
            JsonSerializer.Deserialize<Seed>(File.ReadAllText(file), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
    }
}
