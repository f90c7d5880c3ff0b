/*
 * Maps the TelraDex entities to the database with EF Core: one DbSet per table, plus
 * OnModelCreating for composite keys, unique indexes, relationships and column defaults. The
 * provider and connection come from the options passed to the constructor. On most entities,
 * DateMaj is filled on insert by the nested DateMajGenerator, not by the database. Presence uses
 * the key (AnimalId, CheptelId, DateEntree), so an animal can have several stays in a cheptel if
 * each starts on a different date.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.ValueGeneration;
using TelraDex.Entity;

namespace TelraDex.Db
{
    public sealed class TelraDexContext : DbContext
    {
        #region Proprietes

        public DbSet<_DatabaseInfo> _DatabaseInfo { get; set; }
        public DbSet<Animal> Animaux { get; set; }
        public DbSet<Cheptel> Cheptels { get; set; }
        public DbSet<CheptelUtilisateur> CheptelUtilisateurs { get; set; }
        public DbSet<HistoriqueVelage> HistoriqueVelages { get; set; }
        public DbSet<IA> IAs { get; set; }
        public DbSet<Langage> Langages { get; set; }
        public DbSet<Media> Medias { get; set; }
        public DbSet<Pays> Pays { get; set; }
        public DbSet<Presence> Presences { get; set; }

        public DbSet<RefIdentifiantWSOrganisme> RefIdentifiantWSOrganisme { get; set; }
        public DbSet<RefLienOrganisme> RefLienOrganisme { get; set; }
        public DbSet<RefErreurNotif> RefErreurNotif { get; set; }
        public DbSet<RefEtatNotif> RefEtatNotifs { get; set; }
        public DbSet<RefLibelleErreurNotif> RefLibelleErreurNotif { get; set; }
        public DbSet<RefSexage> RefSexages { get; set; }

        public DbSet<Taureau> Taureaux { get; set; }
        public DbSet<TaureauCheptel> TaureauxCheptelComplement { get; set; }
        public DbSet<Utilisateur> Utilisateurs { get; set; }

        public DbSet<RefRace> RefRace { get; set; }
        public DbSet<RefApplication> RefApplication { get; set; }

        #endregion

        #region Constructeurs

        /// <summary>
        /// The only constructor takes options built by the caller, so the context cannot be created
        /// without configuring a provider first.
        /// </summary>
        public TelraDexContext(DbContextOptions<TelraDexContext> options)
            : base(options)
        { }

        #endregion

        #region Méthodes
        /// <summary>
        /// Cree un model pour la base de donnees SQL avec index et valeurs par defaut
        /// </summary>
        /// <param name="modelBuilder">ModelBuilder</param>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            //Info sur la version de la base de donnees
            modelBuilder.Entity<_DatabaseInfo>().Property(o => o.Id).HasDefaultValue(Guid.NewGuid().ToString());
            // EF never treats Version as database-generated, so the value set on the entity is the
            // one inserted.
            modelBuilder.Entity<_DatabaseInfo>().Property(c => c.Version).ValueGeneratedNever();

            //cle primaire composite de la table CheptelUtilisateur
            modelBuilder.Entity<CheptelUtilisateur>().HasKey(o => new { o.CheptelId, o.UtilisateurId });

            //liaison des tables CheptelUtilisateur avec Cheptel
            modelBuilder
                .Entity<CheptelUtilisateur>()
                .HasOne(o => o.Cheptel)
                .WithMany(o => o.CheptelUtilisateurs)
                .HasForeignKey(o => o.CheptelId);

            //liaison des tables CheptelUtilisateur avec Utilisateur
            modelBuilder
                .Entity<CheptelUtilisateur>()
                .HasOne(o => o.Utilisateur)
                .WithMany(o => o.CheptelUtilisateurs)
                .HasForeignKey(o => o.UtilisateurId);

            //Index pour animaux unique
            modelBuilder.Entity<Animal>().HasIndex(c => new { c.PaysId, c.NumeroOfficiel }).IsUnique();
            // Together with the unique index above, a NumeroOfficiel may repeat across countries
            // but only once per PaysId.
            modelBuilder.Entity<Animal>().Property(o => o.Id).HasDefaultValue(Guid.NewGuid().ToString());
            // The generator runs when EF generates a value for an added entity; updates do not
            // refresh DateMaj through it.
            modelBuilder.Entity<Animal>().Property(o => o.DateMaj).HasValueGenerator<DateMajGenerator>();

            //Index pour taureaux unique
            modelBuilder.Entity<Taureau>().HasIndex(c => new { c.PaysUtilisationId, c.PaysId, c.NumeroOfficiel }).IsUnique();
            // PaysUtilisationId is part of the unique index, so the same bull (PaysId,
            // NumeroOfficiel) can have one row for each country of use.
            modelBuilder.Entity<Taureau>().Property(o => o.Id).HasDefaultValue(Guid.NewGuid().ToString());
            modelBuilder.Entity<Taureau>().Property(o => o.DateMaj).HasValueGenerator<DateMajGenerator>();

            //Index pour cheptel unique
            modelBuilder.Entity<Cheptel>().HasIndex(c => new { c.PaysId, c.Numero }).IsUnique();
            // Numero is also unique on its own, so two cheptels cannot share a number even in
            // different countries.
            modelBuilder.Entity<Cheptel>().HasIndex(c => new { c.Numero }).IsUnique();
            modelBuilder.Entity<Cheptel>().Property(o => o.Id).HasDefaultValue(Guid.NewGuid().ToString());
            modelBuilder.Entity<Cheptel>().Property(o => o.DateMaj).HasValueGenerator<DateMajGenerator>();
            // A cheptel inserted with DateDernierAppelEdel left at default(DateTime) has the
            // column omitted from the INSERT and gets 1970-01-01 from the database default.
            modelBuilder.Entity<Cheptel>().Property(o => o.DateDernierAppelEdel).HasDefaultValue(new DateTime(1970, 01, 01));

            //Index pour IA unique
            modelBuilder.Entity<IA>().HasIndex(c => new { c.CheptelId, c.CodePaysAnimal, c.NumeroOfficielAnimal, c.DateIA }).IsUnique();
            // The unique index allows one IA per animal per cheptel per DateIA; the animal is
            // identified by country code and official number rather than by AnimalId.
            modelBuilder.Entity<IA>().Property(o => o.Id).HasDefaultValue(Guid.NewGuid().ToString());
            modelBuilder.Entity<IA>().Property(o => o.DateMaj).HasValueGenerator<DateMajGenerator>();

            //Index pour HistoriqueVelage unique
            modelBuilder.Entity<HistoriqueVelage>().HasIndex(c => new { c.CheptelId, c.AnimalId, c.DateVelage }).IsUnique();
            // The unique index allows one calving record per animal per cheptel per DateVelage.
            modelBuilder.Entity<HistoriqueVelage>().Property(o => o.Id).HasDefaultValue(Guid.NewGuid().ToString());
            modelBuilder.Entity<HistoriqueVelage>().Property(o => o.DateMaj).HasValueGenerator<DateMajGenerator>();

            //Index pour langage unique
            modelBuilder.Entity<Langage>().HasIndex(c => new { c.Code }).IsUnique();
            // The unique index allows only one Langage row per Code.
            modelBuilder.Entity<Langage>().Property(o => o.Id).HasDefaultValue(Guid.NewGuid().ToString());
            modelBuilder.Entity<Langage>().Property(o => o.DateMaj).HasValueGenerator<DateMajGenerator>();

            //Index pour media unique
            modelBuilder.Entity<Media>().HasIndex(c => new { c.NomFichier }).IsUnique();
            // The unique index allows only one Media row per NomFichier.
            modelBuilder.Entity<Media>().Property(o => o.Id).HasDefaultValue(Guid.NewGuid().ToString());
            modelBuilder.Entity<Media>().Property(o => o.DateMaj).HasValueGenerator<DateMajGenerator>();

            //Index pour pays unique
            modelBuilder.Entity<Pays>().HasIndex(c => new { c.Code }).IsUnique();
            // The unique index allows only one Pays row per Code.
            modelBuilder.Entity<Pays>().Property(o => o.Id).HasDefaultValue(Guid.NewGuid().ToString());
            modelBuilder.Entity<Pays>().Property(o => o.DateMaj).HasValueGenerator<DateMajGenerator>();

            //tables associées dans la table taureau faisant références au pays
            modelBuilder
                .Entity<Pays>()
                .HasMany(o => o.PaysTaureaux)
                .WithOne(o => o.Pays)
                .HasForeignKey(o => o.PaysId)
                .IsRequired();

            // Taureau references Pays twice, for PaysId and for PaysUtilisationId, so each link
            // names its own navigation pair to stop EF from merging them; IsRequired makes both
            // foreign keys non-nullable.
            modelBuilder
                .Entity<Pays>()
                .HasMany(o => o.PaysUtilisationTaureaux)
                .WithOne(o => o.PaysUtilisation)
                .HasForeignKey(o => o.PaysUtilisationId)
                .IsRequired();

            //cle primaire composite de la table presence
            modelBuilder.Entity<Presence>().HasKey(c => new { c.AnimalId, c.CheptelId, c.DateEntree });

            //Index pour utilisateur unique
            modelBuilder.Entity<Utilisateur>().HasIndex(c => new { c.Login }).IsUnique();
            modelBuilder.Entity<Utilisateur>().Property(o => o.Id).HasDefaultValue(Guid.NewGuid().ToString());
            modelBuilder.Entity<Utilisateur>().Property(o => o.DateMaj).HasValueGenerator<DateMajGenerator>();
            // Because false is the CLR default of bool, EF leaves an isVersionLight of false out
            // of the INSERT and the database default true applies; for admin the default false
            // matches, so the result is the same either way.
            modelBuilder.Entity<Utilisateur>().Property(o => o.isVersionLight).HasDefaultValue(true);
            modelBuilder.Entity<Utilisateur>().Property(o => o.admin).HasDefaultValue(false);

            //Index pour RefEtatNotif
            modelBuilder.Entity<RefEtatNotif>().HasIndex(o => o.CodeTrad).IsUnique();
            // The unique index allows only one RefEtatNotif per CodeTrad.
            modelBuilder.Entity<RefEtatNotif>().Property(o => o.DateMaj).HasValueGenerator<DateMajGenerator>();

            //cle primaire du RefLibelleErreurNotif
            modelBuilder.Entity<RefLibelleErreurNotif>().HasKey(c => new { c.LangageId, c.CodeRefErreurNotif, c.PaysIdRefErreurNotif });
            // The key allows one label per language for each error, where the error is identified
            // by the pair (CodeRefErreurNotif, PaysIdRefErreurNotif).
            modelBuilder.Entity<RefLibelleErreurNotif>().Property(o => o.DateMaj).HasValueGenerator<DateMajGenerator>();

            //cle primaire du RefErreurNotif
            modelBuilder.Entity<RefErreurNotif>().HasKey(c => new { c.Code, c.PaysId });
            // The key is (Code, PaysId), so the same error code can exist for several countries.
            // The two-column foreign keys configured below on IA and RefLibelleErreurNotif must
            // list their columns in that same order: CodeErreur with Code, then PaysErreurId with
            // PaysId.
            modelBuilder.Entity<RefErreurNotif>().Property(o => o.DateMaj).HasValueGenerator<DateMajGenerator>();

            //liaison des 2 tables RefErreurNotif et Ia sur deux clefs composites
            modelBuilder
                .Entity<RefErreurNotif>()
                .HasMany(c => c.IAs)
                .WithOne(d => d.Erreur)
                .HasForeignKey(c => new { c.CodeErreur, c.PaysErreurId });

            //liaison des 2 tables RefErreurNotif et RefLibelleErreurNotif sur deux clefs composites
            modelBuilder
                .Entity<RefErreurNotif>()
                .HasMany(c => c.RefLibelleErreurNotifs)
                .WithOne(d => d.RefErreurNotif)
                .HasForeignKey(c => new { c.CodeRefErreurNotif, c.PaysIdRefErreurNotif });

            // The unique index allows only one RefSexage per CodeTrad.
            modelBuilder.Entity<RefSexage>().HasIndex(o => o.CodeTrad).IsUnique();
            modelBuilder.Entity<RefSexage>().Property(o => o.DateMaj).HasValueGenerator<DateMajGenerator>();

            //Cle composite de la table des URL
            modelBuilder.Entity<RefLienOrganisme>().HasKey(o => new { o.CodePays, o.NumeroDepartement, o.NumeroCheptel, o.CodeOrganisme });
            // The key allows one row per combination of CodePays, NumeroDepartement, NumeroCheptel
            // and CodeOrganisme.
            modelBuilder.Entity<RefLienOrganisme>().HasIndex(o => new { o.CodePays, o.NumeroDepartement, o.NumeroCheptel, o.CodeOrganisme });
            modelBuilder.Entity<RefLienOrganisme>().Property(o => o.DateMaj).HasValueGenerator<DateMajGenerator>();

            //Cle composite de la table des Identifiants
            modelBuilder.Entity<RefIdentifiantWSOrganisme>().HasKey(o => new { o.Login, o.CodeOrganisme });
            // The key allows one row per Login for each CodeOrganisme.
            modelBuilder.Entity<RefIdentifiantWSOrganisme>().HasIndex(o => new { o.Login, o.CodeOrganisme });
            modelBuilder.Entity<RefIdentifiantWSOrganisme>().Property(o => o.DateMaj).HasValueGenerator<DateMajGenerator>();

            // The key allows at most one TaureauCheptel row for each pair of bull and cheptel.
            modelBuilder.Entity<TaureauCheptel>().HasKey(o => new { o.IdTaureau, o.IdCheptel });

            //relation TaureauCheptel
            modelBuilder.Entity<TaureauCheptel>().HasIndex(o => new { o.IdTaureau, o.IdCheptel }).IsUnique();
            modelBuilder.Entity<TaureauCheptel>().Property(o => o.DateMaj).HasValueGenerator<DateMajGenerator>();
            // As with isVersionLight, an IsFavori of false is omitted from the INSERT, so the row
            // is stored with the database default true.
            modelBuilder.Entity<TaureauCheptel>().Property(o => o.IsFavori).HasDefaultValue(true);


            // RefRace
            modelBuilder.Entity<RefRace>().HasKey(o => new { o.IdRace, o.Libelle, o.LibelleCourt });
            // Libelle and LibelleCourt are part of the key, so the same IdRace can appear on
            // several rows as long as its labels differ.
            modelBuilder.Entity<RefRace>().HasIndex(o => new { o.IdRace, o.Libelle, o.LibelleCourt });
            modelBuilder.Entity<RefRace>().Property(o => o.DateMaj).HasValueGenerator<DateMajGenerator>();

            // RefApplication
            modelBuilder.Entity<RefApplication>().HasKey(o => new { o.Id});
            // The unique index allows the same Code to appear with several values, but each (Code,
            // Valeur) pair only once.
            modelBuilder.Entity<RefApplication>().HasIndex(o => new { o.Code,o.Valeur }).IsUnique();
            modelBuilder.Entity<RefApplication>().Property(o => o.DateMaj).HasValueGenerator<DateMajGenerator>();
            modelBuilder.Entity<RefApplication>().Property(o => o.Id).HasDefaultValue(Guid.NewGuid().ToString());
        }

        /// <summary>
        /// Date de mise a jour d'une ligne inseree sans DateMaj : l'heure de l'insertion, et non celle de la creation du modele
        /// </summary>
        private sealed class DateMajGenerator : ValueGenerator<DateTime>
        {
            /// <summary>
            /// False tells EF the generated date is final: it is kept on the entity and written to
            /// the database, not replaced after SaveChanges.
            /// </summary>
            public override bool GeneratesTemporaryValues => false;

            /// <summary>
            /// DateTime.Now is read on each call and gives local server time, so each inserted row
            /// gets the time of its own insert.
            /// </summary>
            public override DateTime Next(EntityEntry entry) => DateTime.Now;
        }
        #endregion
    }
}
