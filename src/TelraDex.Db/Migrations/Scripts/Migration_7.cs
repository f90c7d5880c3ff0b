/*
 * Adds the Organisme table and two tables that link to it, picking the SQL by the runtime
 * connection type. A SQLite connection gets double-quoted SQLite DDL, and any other connection
 * gets backtick-quoted MySQL-style DDL. DoWork opens the context's connection and reuses one
 * command, swapping CommandText before each ExecuteNonQuery, so the statements run in the order
 * written. Organisme must exist before RefLienOrganisme and RefIdentifiantWSOrganisme, whose
 * foreign keys point at its CodeOrganisme column.
 */
using Microsoft.EntityFrameworkCore;

namespace TelraDex.Db.Migrations.Scripts
{
    public class Migration_7 : Migration, IMigrationScript
    {
        public Migration_7(TelraDexContext db) : base(db)
        {}

        public void DoWork()
        {
            var connection = db.Database.GetDbConnection();
            using (var command = connection.CreateCommand())
            {
                // Opening through the context keeps EF Core's connection open, and the command
                // above was created on that same connection object.
                db.Database.OpenConnection();
                
                // This compares the type name as a string, so no SQLite provider type is
                // referenced here. Any connection whose type has another name falls into the else
                // branch.
                if (connection.GetType().Name == "SqliteConnection")
                {
                    // SQLite only accepts a foreign key parent column that is a primary key or has
                    // a unique index, so Cheptels.Numero gets one before RefLienOrganisme
                    // references it. IF NOT EXISTS lets this one statement be repeated without
                    // error.
                    command.CommandText =@"CREATE UNIQUE INDEX IF NOT EXISTS ""Unique_index_Cheptel_Numero"" ON ""Cheptels"" (""Numero"");";

                   

                    command.ExecuteNonQuery();
                 
                    // Organisme_UN makes CodeOrganisme unique, which both later tables need as a
                    // foreign key target. The DateMaj and Id defaults are fixed literals, so every
                    // row inserted without an Id gets the same value, and the primary key rejects
                    // the second such row.
                    command.CommandText = @"CREATE TABLE  ""Organisme""
                        (""DateMaj"" TEXT DEFAULT '2020-06-16 13:31:46.034942' NOT NULL,
                        ""CodeOrganisme"" TEXT NOT NULL,Nom TEXT NOT NULL,
                        ""Id"" TEXT DEFAULT '54z72gh3-4qd5-9f32-42pm-1dqsf45sdfg4' NOT NULL,
                        CONSTRAINT ""Organisme_PK"" PRIMARY KEY(""Id""),
                        CONSTRAINT ""Organisme_UN"" UNIQUE(""CodeOrganisme""));";
                    command.ExecuteNonQuery();
                    // Deleting a Cheptels, Pays or Organisme row deletes its linking rows here,
                    // and changing a CodeOrganisme also rewrites it here through ON UPDATE
                    // CASCADE. NumeroDepartement references nothing.
                    command.CommandText = @"CREATE TABLE ""RefLienOrganisme""
                        (""CodePays"" TEXT NOT NULL,
                        ""NumeroCheptel"" TEXT NOT NULL,
                        ""NumeroDepartement"" TEXT NOT NULL,
                        ""CodeOrganisme"" TEXT NOT NULL,
                        ""DateMaj"" TEXT DEFAULT '2020-06-16 13:31:46.034942' NOT NULL,
                        CONSTRAINT ""RefLienOrganisme_FK"" FOREIGN KEY (""CodeOrganisme"") REFERENCES ""Organisme"" (""CodeOrganisme"") ON DELETE CASCADE ON UPDATE CASCADE,
                        CONSTRAINT ""RefLienOrganisme_FK_1"" FOREIGN KEY (""NumeroCheptel"") REFERENCES ""Cheptels"" (""Numero"") ON DELETE CASCADE,
                        CONSTRAINT ""RefLienOrganisme_FK_2"" FOREIGN KEY (""CodePays"") REFERENCES ""Pays"" (""Code"") ON DELETE CASCADE); ";
                    command.ExecuteNonQuery();
                    // There is no primary key or unique constraint, so duplicate Login rows for
                    // the same CodeOrganisme are accepted.
                    command.CommandText = @"CREATE TABLE ""RefIdentifiantWSOrganisme"" (
	                    ""Login"" TEXT NOT NULL,
	                    ""MotDePasse"" TEXT NOT NULL,
	                    ""CodeOrganisme"" TEXT NOT NULL,
	                    ""DateMaj"" TEXT DEFAULT '2020-06-16 13:31:46.034942' NOT NULL,
	                    CONSTRAINT ""RefIdentifiantWSOrganisme_FK"" FOREIGN KEY (""CodeOrganisme"") REFERENCES ""Organisme"" (""CodeOrganisme"") ON DELETE CASCADE ON UPDATE CASCADE
                        );";
                    command.ExecuteNonQuery();
                }
                else
                {
                    // MySQL needs a referenced column to be indexed, and the UNIQUE KEY on
                    // CodeOrganisme provides that index for the later foreign keys.
                    command.CommandText =@"CREATE TABLE `Organisme` (`DateMaj` datetime(6) NOT NULL DEFAULT ""2019-03-18 15:15:19.043762"",`CodeOrganisme` varchar(5) NOT NULL,`Nom` longtext NOT NULL,`Id` varchar(36) NOT NULL DEFAULT ""54z72gh3-4qd5-9f32-42pm-1dqsf45sdfg4"",PRIMARY KEY(`Id`),UNIQUE KEY `Organisme_UN` (`CodeOrganisme`))";
                    command.ExecuteNonQuery();
                    // Here RefLienOrganisme_FK is the NumeroCheptel link and RefLienOrganisme_FK_2
                    // the CodeOrganisme link, which is not the SQLite pairing. FK_2 has no cascade
                    // clause, so deleting a referenced Organisme row is refused. Migration_9 drops
                    // these constraints by these names.
                    command.CommandText = @"CREATE TABLE `RefLienOrganisme` (`CodePays` varchar(2) NOT NULL,`NumeroCheptel` varchar(12) NOT NULL,`NumeroDepartement` varchar(3) NOT NULL,`CodeOrganisme` varchar(5) NOT NULL,`DateMaj` datetime(6) NOT NULL DEFAULT ""2019-03-18 15:15:19.043762"",KEY `RefLienOrganisme_FK_1` (`CodePays`),KEY `RefLienOrganisme_FK` (`NumeroCheptel`),KEY `RefLienOrganisme_FK_2` (`CodeOrganisme`),CONSTRAINT `RefLienOrganisme_FK` FOREIGN KEY(`NumeroCheptel`) REFERENCES `Cheptels` (`Numero`) ON DELETE CASCADE,CONSTRAINT `RefLienOrganisme_FK_1` FOREIGN KEY(`CodePays`) REFERENCES `Pays` (`Code`) ON DELETE CASCADE,CONSTRAINT `RefLienOrganisme_FK_2` FOREIGN KEY(`CodeOrganisme`) REFERENCES `Organisme` (`CodeOrganisme`))";
                    command.ExecuteNonQuery();
                    // The varchar(30) columns cap Login and MotDePasse at 30 characters.
                    command.CommandText =@"CREATE TABLE `RefIdentifiantWSOrganisme` (`Login` varchar(30) NOT NULL,`MotDePasse` varchar(30) NOT NULL,`CodeOrganisme` varchar(5) NOT NULL,`DateMaj` datetime(6) DEFAULT '2019-03-18 15:15:19.043762' NOT NULL,CONSTRAINT `RefIdentifiantWSOrganisme_FK` FOREIGN KEY(`CodeOrganisme`) REFERENCES `Organisme` (`CodeOrganisme`) ON DELETE CASCADE ON UPDATE CASCADE); ";
                    command.ExecuteNonQuery();
                }
            }
        }
    }
}
