/*
 * Prepares a database and then fills it with base reference data. Init first makes sure a
 * _DatabaseInfo table exists, checking the schema catalog and creating the table with raw SQL when
 * it is missing. It then calls seed, which queues a version row, four languages, a set of
 * countries, notification states and sexing codes on the context and writes them with one
 * SaveChanges call. Each group is added only when its table is empty, so a second run after a
 * successful seed adds nothing. Countries, notification states and sexing codes are nested inside
 * the language check, so they are considered only on a run where the language table is still
 * empty.
 */
using TelraDex.Entity;
using System;
using System.Linq;
using Microsoft.EntityFrameworkCore;

namespace TelraDex.Db.Migrations.Scripts
{
    /// <summary>
    /// Méthode d'initialisation de la migration.
    /// </summary>
    public class Migration_Init : Migration
    {
        /// <summary>
        /// Constructeur.
        /// </summary>
        /// <param name="db"> La connexion à la base de données. </param>
        public Migration_Init(TelraDexContext db)
            : base(db) { }

        /// <summary>
        /// Méthode d'initialisation.
        /// </summary>
        public void Init()
        {
            // This step has to come first because seed queries db._DatabaseInfo through the
            // context, and that query would throw if the table did not exist yet.
            this.setDatabaseInfo();
            this.seed();
        }

        #region Méthodes privées

        #region Méthode d'insertion de données de base.

        /// <summary>
        /// Every row below is only added to the context, and nothing reaches the database until the
        /// SaveChanges at the end. Because all inserts share that one call, countries can refer to
        /// languages that are not yet stored. If an exception is thrown before that call, nothing
        /// from this run is written.
        /// </summary>
        private void seed()
        {
            // Only one version row is wanted. The value comes from
            // MigrationHelper.MigrationVersion() and is written only when the table is empty, so
            // an existing version is never replaced here.
            if (!db._DatabaseInfo.Any())
            {
                db.Add(new _DatabaseInfo()
                {
                    Version = MigrationHelper.MigrationVersion()
                });
            }
            // Insertion que s'il n'y a pas déjà des langages.
            if (!db.Langages.Any())
            {
                // Langage
                Langage langageFr = new Langage
                {
                    Id = "5d1923c5-ee0d-47fe-8cef-fc7684a56cad",
                    Code = "fr",
                    Libelle = "Français"
                }; db.Add(langageFr);
                // Languages get literal Ids instead of generated ones. Every database seeded this
                // way therefore shares the same keys, and the country rows below can copy them
                // into LangageParDefautId before anything has been saved.
                Langage langageEn = new Langage
                {
                    Id = "d3143ddb-cc55-4dc3-85a3-711944a9f904",
                    Code = "en",
                    Libelle = "English"
                }; db.Add(langageEn);
                // Spanish is referenced only by the ES country row below.
                Langage langageEs = new Langage
                {
                    Id = "86a43efa-40f4-40ae-a214-68f5aead54cc",
                    Code = "es",
                    Libelle = "Español"
                }; db.Add(langageEs);
                // German is the default language of the DE and AT rows below.
                Langage langageDe = new Langage
                {
                    Id = "971bbf9a-276d-4bad-a082-82151446a266",
                    Code = "de",
                    Libelle = "Deutsch"
                }; db.Add(langageDe);

                // Pays
                if (!db.Pays.Any())
                {
                    // This check sits inside the language block, so countries are seeded only
                    // alongside the languages they point to. France is the only row with its own
                    // bounds: LongMiniNumTra and LongMaxiNumTra are both 4, so that range allows
                    // exactly 4, and LongMiniNumOff is 10 instead of 1. Every other country gets 1
                    // to 15, 1 to 5 and 2 to 40 for the three pairs.
                    db.Pays.Add(new Pays()
                    {
                        Id = "dd69007c-0510-4bf1-a198-d85198fcda48",
                        Code = "FR",
                        LangageParDefautId = langageFr.Id,
                        Libelle = "France",
                        LongMiniNumOff = 10,
                        LongMaxiNumOff = 15,
                        LongMiniNumTra = 4,
                        LongMaxiNumTra = 4,
                        LongMiniNom = 2,
                        LongMaxiNom = 40,
                    });
                    // Only fr, en, es and de exist as Langage rows. Countries whose own language
                    // is not among them, as here, point to langageEn.
                    db.Pays.Add(new Pays()
                    {
                        Id = "da48a6b3-d170-4178-a10a-87a679f7e31b",
                        Code = "JP",
                        LangageParDefautId = langageEn.Id,
                        Libelle = "Japon",
                        LongMiniNumOff = 1,
                        LongMaxiNumOff = 15,
                        LongMiniNumTra = 1,
                        LongMaxiNumTra = 5,
                        LongMiniNom = 2,
                        LongMaxiNom = 40,
                    });
                    db.Pays.Add(new Pays()
                    {
                        Id = "4b6dc70b-f69d-466f-b177-5ae9c54f32cd",
                        Code = "US",
                        LangageParDefautId = langageEn.Id,
                        Libelle = "Etats-Unis d'Amérique",
                        LongMiniNumOff = 1,
                        LongMaxiNumOff = 15,
                        LongMiniNumTra = 1,
                        LongMaxiNumTra = 5,
                        LongMiniNom = 2,
                        LongMaxiNom = 40,
                    });
                    db.Pays.Add(new Pays()
                    {
                        Id = "f2ea0d9b-afbe-486e-8edc-e78d5b2931cf",
                        Code = "AU",
                        LangageParDefautId = langageEn.Id,
                        Libelle = "Australie",
                        LongMiniNumOff = 1,
                        LongMaxiNumOff = 15,
                        LongMiniNumTra = 1,
                        LongMaxiNumTra = 5,
                        LongMiniNom = 2,
                        LongMaxiNom = 40,
                    });
                    db.Pays.Add(new Pays()
                    {
                        Id = "6f2c1a17-d8f9-4e2b-86ac-fddc6847478a",
                        Code = "IE",
                        LangageParDefautId = langageEn.Id,
                        Libelle = "Irlande",
                        LongMiniNumOff = 1,
                        LongMaxiNumOff = 15,
                        LongMiniNumTra = 1,
                        LongMaxiNumTra = 5,
                        LongMiniNom = 2,
                        LongMaxiNom = 40,
                    });
                    db.Pays.Add(new Pays()
                    {
                        Id = "83ae6aac-563f-4ac6-9cba-f00ef2aa92a4",
                        Code = "IT",
                        LangageParDefautId = langageEn.Id,
                        Libelle = "Italie",
                        LongMiniNumOff = 1,
                        LongMaxiNumOff = 15,
                        LongMiniNumTra = 1,
                        LongMaxiNumTra = 5,
                        LongMiniNom = 2,
                        LongMaxiNom = 40,
                    });
                    db.Pays.Add(new Pays()
                    {
                        Id = "33aea149-de62-4261-b7f5-a6607908e096",
                        Code = "NO",
                        LangageParDefautId = langageEn.Id,
                        Libelle = "Norvège",
                        LongMiniNumOff = 1,
                        LongMaxiNumOff = 15,
                        LongMiniNumTra = 1,
                        LongMaxiNumTra = 5,
                        LongMiniNom = 2,
                        LongMaxiNom = 40,
                    });
                    db.Pays.Add(new Pays()
                    {
                        Id = "692e6e58-bf18-4665-8dcc-574296298d28",
                        Code = "CA",
                        LangageParDefautId = langageEn.Id,
                        Libelle = "Canada",
                        LongMiniNumOff = 1,
                        LongMaxiNumOff = 15,
                        LongMiniNumTra = 1,
                        LongMaxiNumTra = 5,
                        LongMiniNom = 2,
                        LongMaxiNom = 40,
                    });
                    db.Pays.Add(new Pays()
                    {
                        Id = "65def83b-7576-488e-9429-1e13cd074375",
                        Code = "AR",
                        LangageParDefautId = langageEn.Id,
                        Libelle = "Argentine",
                        LongMiniNumOff = 1,
                        LongMaxiNumOff = 15,
                        LongMiniNumTra = 1,
                        LongMaxiNumTra = 5,
                        LongMiniNom = 2,
                        LongMaxiNom = 40,
                    });
                    db.Pays.Add(new Pays()
                    {
                        Id = "f5c9e4d2-30a8-487b-b2bf-bcb4bc4d4c0b",
                        Code = "HU",
                        LangageParDefautId = langageEn.Id,
                        Libelle = "Hongrie",
                        LongMiniNumOff = 1,
                        LongMaxiNumOff = 15,
                        LongMiniNumTra = 1,
                        LongMaxiNumTra = 5,
                        LongMiniNom = 2,
                        LongMaxiNom = 40,
                    });
                    // Belgium and, further down, Switzerland use langageFr rather than langageEn,
                    // the same as France.
                    db.Pays.Add(new Pays()
                    {
                        Id = "1bdcf0a3-2c35-4e70-9127-4d6ad8c13b51",
                        Code = "BE",
                        LangageParDefautId = langageFr.Id,
                        Libelle = "Belgique",
                        LongMiniNumOff = 1,
                        LongMaxiNumOff = 15,
                        LongMiniNumTra = 1,
                        LongMaxiNumTra = 5,
                        LongMiniNom = 2,
                        LongMaxiNom = 40,
                    });
                    db.Pays.Add(new Pays()
                    {
                        Id = "dfccd00f-63f1-440f-bb2a-f67d36b7a3bd",
                        Code = "DK",
                        LangageParDefautId = langageEn.Id,
                        Libelle = "Danemark",
                        LongMiniNumOff = 1,
                        LongMaxiNumOff = 15,
                        LongMiniNumTra = 1,
                        LongMaxiNumTra = 5,
                        LongMiniNom = 2,
                        LongMaxiNom = 40,
                    });
                    db.Pays.Add(new Pays()
                    {
                        Id = "855749f9-a8be-4e74-b226-f251f72e927b",
                        Code = "FI",
                        LangageParDefautId = langageEn.Id,
                        Libelle = "Finlande",
                        LongMiniNumOff = 1,
                        LongMaxiNumOff = 15,
                        LongMiniNumTra = 1,
                        LongMaxiNumTra = 5,
                        LongMiniNom = 2,
                        LongMaxiNom = 40,
                    });
                    // Codes are stored exactly as written here. Any lookup by Code must use these
                    // literal two-letter values.
                    db.Pays.Add(new Pays()
                    {
                        Id = "e61cb3f6-31f9-4ad1-9338-f8978cc6871d",
                        Code = "UK",
                        LangageParDefautId = langageEn.Id,
                        Libelle = "Royaume-Uni",
                        LongMiniNumOff = 1,
                        LongMaxiNumOff = 15,
                        LongMiniNumTra = 1,
                        LongMaxiNumTra = 5,
                        LongMiniNom = 2,
                        LongMaxiNom = 40,
                    });
                    db.Pays.Add(new Pays()
                    {
                        Id = "28b0d812-6943-4c23-b639-60c6bcb16d3c",
                        Code = "SE",
                        LangageParDefautId = langageEn.Id,
                        Libelle = "Suède",
                        LongMiniNumOff = 1,
                        LongMaxiNumOff = 15,
                        LongMiniNumTra = 1,
                        LongMaxiNumTra = 5,
                        LongMiniNom = 2,
                        LongMaxiNom = 40,
                    });
                    db.Pays.Add(new Pays()
                    {
                        Id = "4ab6bb25-faa6-43a5-9464-486b77435eca",
                        Code = "NZ",
                        LangageParDefautId = langageEn.Id,
                        Libelle = "Nouvelle-Zélande",
                        LongMiniNumOff = 1,
                        LongMaxiNumOff = 15,
                        LongMiniNumTra = 1,
                        LongMaxiNumTra = 5,
                        LongMiniNom = 2,
                        LongMaxiNom = 40,
                    });
                    // Germany and Austria share langageDe, the only rows that use it.
                    db.Pays.Add(new Pays()
                    {
                        Id = "c27c66c8-640f-4592-b006-f6a29e86e33c",
                        Code = "DE",
                        LangageParDefautId = langageDe.Id,
                        Libelle = "Allemagne",
                        LongMiniNumOff = 1,
                        LongMaxiNumOff = 15,
                        LongMiniNumTra = 1,
                        LongMaxiNumTra = 5,
                        LongMiniNom = 2,
                        LongMaxiNom = 40,
                    });
                    db.Pays.Add(new Pays()
                    {
                        Id = "8382c6c8-d3d1-4f0d-bc12-2cc24259bb88",
                        Code = "AT",
                        LangageParDefautId = langageDe.Id,
                        Libelle = "Autriche",
                        LongMiniNumOff = 1,
                        LongMaxiNumOff = 15,
                        LongMiniNumTra = 1,
                        LongMaxiNumTra = 5,
                        LongMiniNom = 2,
                        LongMaxiNom = 40,
                    });
                    // Spain is the only country pointing to langageEs.
                    db.Pays.Add(new Pays()
                    {
                        Id = "82c1c8a2-dd75-45f5-a67b-e52d4c22f075",
                        Code = "ES",
                        LangageParDefautId = langageEs.Id,
                        Libelle = "Espagne",
                        LongMiniNumOff = 1,
                        LongMaxiNumOff = 15,
                        LongMiniNumTra = 1,
                        LongMaxiNumTra = 5,
                        LongMiniNom = 2,
                        LongMaxiNom = 40,
                    });
                    db.Pays.Add(new Pays()
                    {
                        Id = "fe37504f-6d6d-46eb-a736-3fb5bd60145a",
                        Code = "CZ",
                        LangageParDefautId = langageEn.Id,
                        Libelle = "République Tchèque",
                        LongMiniNumOff = 1,
                        LongMaxiNumOff = 15,
                        LongMiniNumTra = 1,
                        LongMaxiNumTra = 5,
                        LongMiniNom = 2,
                        LongMaxiNom = 40,
                    });
                    db.Pays.Add(new Pays()
                    {
                        Id = "6bc2b8b1-badb-4ad8-8046-cf4c78223755",
                        Code = "SI",
                        LangageParDefautId = langageEn.Id,
                        Libelle = "Slovénie",
                        LongMiniNumOff = 1,
                        LongMaxiNumOff = 15,
                        LongMiniNumTra = 1,
                        LongMaxiNumTra = 5,
                        LongMiniNom = 2,
                        LongMaxiNom = 40,
                    });
                    db.Pays.Add(new Pays()
                    {
                        Id = "c3d54af7-7022-4282-b75e-ebd527cf093b",
                        Code = "NL",
                        LangageParDefautId = langageEn.Id,
                        Libelle = "Pays-bas",
                        LongMiniNumOff = 1,
                        LongMaxiNumOff = 15,
                        LongMiniNumTra = 1,
                        LongMaxiNumTra = 5,
                        LongMiniNom = 2,
                        LongMaxiNom = 40,
                    });
                    db.Pays.Add(new Pays()
                    {
                        Id = "6fda8a9b-bda0-44ce-9688-40a594aef1e6",
                        Code = "LU",
                        LangageParDefautId = langageEn.Id,
                        Libelle = "Luxembourg",
                        LongMiniNumOff = 1,
                        LongMaxiNumOff = 15,
                        LongMiniNumTra = 1,
                        LongMaxiNumTra = 5,
                        LongMiniNom = 2,
                        LongMaxiNom = 40,
                    });
                    db.Pays.Add(new Pays()
                    {
                        Id = "5cdbddb1-10c5-4f23-aded-eb02d2b05f22",
                        Code = "HR",
                        LangageParDefautId = langageEn.Id,
                        Libelle = "Croatie",
                        LongMiniNumOff = 1,
                        LongMaxiNumOff = 15,
                        LongMiniNumTra = 1,
                        LongMaxiNumTra = 5,
                        LongMiniNom = 2,
                        LongMaxiNom = 40,
                    });
                    db.Pays.Add(new Pays()
                    {
                        Id = "ec01cfae-41a9-4af2-9ede-8b2c326b02ae",
                        Code = "SK",
                        LangageParDefautId = langageEn.Id,
                        Libelle = "Slovaquie",
                        LongMiniNumOff = 1,
                        LongMaxiNumOff = 15,
                        LongMiniNumTra = 1,
                        LongMaxiNumTra = 5,
                        LongMiniNom = 2,
                        LongMaxiNom = 40,
                    });
                    db.Pays.Add(new Pays()
                    {
                        Id = "9f1a9f95-b9e1-4422-8ff5-8caf945a957a",
                        Code = "PL",
                        LangageParDefautId = langageEn.Id,
                        Libelle = "Pologne",
                        LongMiniNumOff = 1,
                        LongMaxiNumOff = 15,
                        LongMiniNumTra = 1,
                        LongMaxiNumTra = 5,
                        LongMiniNom = 2,
                        LongMaxiNom = 40,
                    });
                    // This is the last country. Any country added later belongs inside this same
                    // block and needs a new literal Id, so that the seeded keys stay stable across
                    // databases.
                    db.Pays.Add(new Pays()
                    {
                        Id = "5b83066d-3137-4e93-a9f5-56b58211756d",
                        Code = "CH",
                        LangageParDefautId = langageFr.Id,
                        Libelle = "Suisse",
                        LongMiniNumOff = 1,
                        LongMaxiNumOff = 15,
                        LongMiniNumTra = 1,
                        LongMaxiNumTra = 5,
                        LongMiniNom = 2,
                        LongMaxiNom = 40,
                    });
                }
                // These states are seeded only when the language table was empty on this run. Each
                // Code carries the EN_ prefix, and CodeTrad holds a separate key. The two are not
                // always derivable from each other: EN_Erreur maps to EtatNotif_EnErreur, not
                // EtatNotif_Erreur. So a translation key has to be read from the row rather than
                // built from the code.
                if (!db.RefEtatNotifs.Any())
                {
                    db.Add(new RefEtatNotif() { Code = "EN_EnAttente", CodeTrad = "EtatNotif_EnAttente" });
                    db.Add(new RefEtatNotif() { Code = "EN_Renvoyer", CodeTrad = "EtatNotif_Renvoyer" });
                    db.Add(new RefEtatNotif() { Code = "EN_Envoye", CodeTrad = "EtatNotif_Envoye" });
                    db.Add(new RefEtatNotif() { Code = "EN_Valide", CodeTrad = "EtatNotif_Valide" });
                    db.Add(new RefEtatNotif() { Code = "EN_Ignore", CodeTrad = "EtatNotif_Ignore" });
                    db.Add(new RefEtatNotif() { Code = "EN_Erreur", CodeTrad = "EtatNotif_EnErreur" });
                    db.Add(new RefEtatNotif() { Code = "EN_Deporte", CodeTrad = "EtatNotif_Deporte" });
                    db.Add(new RefEtatNotif() { Code = "EN_Externe", CodeTrad = "EtatNotif_Externe" });
                }
                // The three sexing codes follow the same rule: CodeTrad is a separate key, read
                // from the row rather than built from Code.
                if (!db.RefSexages.Any())
                {
                    db.Add(new RefSexage() { Code = "NonSexe", CodeTrad = "SaisieIA_Sexage_Non_Sexe" });
                    db.Add(new RefSexage() { Code = "Male", CodeTrad = "SaisieIA_Sexage_Male" });
                    db.Add(new RefSexage() { Code = "Femelle", CodeTrad = "SaisieIA_Sexage_Femelle" });
                }

            }
            // SaveChanges sits outside every check, so it runs on each call. When no group was
            // empty it has nothing pending and writes no rows.
            db.SaveChanges();
        }

        #endregion
        
        /// <summary>
        /// Looks for the _DatabaseInfo table with a provider-specific catalog query and creates it
        /// with a raw CREATE TABLE when the count is zero. Both commands use the context's own
        /// connection rather than a separate one. The table is therefore present on that database
        /// before seed issues its first EF query against it.
        /// </summary>
        private void setDatabaseInfo()
        {
            // The connection belongs to the context. The commands created from it run on the same
            // database the context uses.
            System.Data.Common.DbConnection conn = db.Database.GetDbConnection();

            // result holds the number of matching tables: 0 means the table must be created.
            Int64 result;
            using (var command = conn.CreateCommand())
            {
                // The provider is detected by comparing the simple runtime type name. Any
                // connection class named SqliteConnection takes the sqlite_master branch. Every
                // other provider gets the INFORMATION_SCHEMA query, which SQLite does not support.
                if(conn.GetType().Name == "SqliteConnection")
                {
                    // sqlite_master lists every schema object. Filtering on type='table' keeps
                    // indexes or views with the same name from being counted, so the result is 0
                    // or 1.
                    command.CommandText = "SELECT count(*) FROM sqlite_master WHERE type='table' AND name='_DatabaseInfo'";
                }
                else
                {
                    // INFORMATION_SCHEMA.TABLES is the standard catalog view. The query filters on
                    // the table name alone, with no schema condition, so a _DatabaseInfo table in
                    // any visible schema counts as present.
                    command.CommandText = "SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = '_DatabaseInfo'";
                }

                // The connection must be open before ExecuteScalar. Opening it through db.Database
                // lets the context know about it. No close follows here, so the connection stays
                // open for the CREATE TABLE command below.
                db.Database.OpenConnection();
                // The boxed type of a COUNT result varies between providers. Converting with
                // Convert.ToInt64 handles each of them, where a direct cast to Int64 would fail on
                // any provider that returns a smaller integer type.
                result = Convert.ToInt64(command.ExecuteScalar());
            }

            // Any non-zero count means the table already exists, and nothing is changed. This
            // check is what makes repeated calls to Init safe to chain with seed.
            if (result == 0)
            {
                // A second command is used because the first one was disposed at the end of its
                // using block. The connection is still open from the earlier OpenConnection.
                using (var command = conn.CreateCommand())
                {
                    // The table is created here by raw SQL, so its columns must match what the
                    // context maps for _DatabaseInfo. Otherwise seed's Any() query or its insert
                    // fails. Id is a 36-character text primary key with a fixed literal default,
                    // so a row inserted without an Id receives that value, and a second such row
                    // would break the key. Version is a required integer.
                    command.CommandText = "CREATE TABLE _DatabaseInfo (Id VARCHAR(36) NOT NULL DEFAULT '8e9eff9c-77a7-49a1-a734-7222fe46db17' PRIMARY KEY, Version INTEGER NOT NULL)";
                    command.ExecuteNonQuery();
                }
            }
        }

        #endregion
    }
}
