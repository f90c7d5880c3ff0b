/*
 * Reshapes the tables created by Migration_7 and adds RefRace, choosing SQLite or MySQL-style SQL
 * by connection type name. SQLite cannot drop a constraint with ALTER TABLE, so that branch drops
 * and recreates the two dependent tables, discarding their rows. The other branch drops the
 * constraints by name and keeps the data. In both branches, Organisme is dropped only after
 * nothing references it, and RefLienOrganisme ends up linked only to Pays through CodePays.
 */
using Microsoft.EntityFrameworkCore;

namespace TelraDex.Db.Migrations.Scripts
{
    class Migration_9 : Migration, IMigrationScript
    {
        public Migration_9(TelraDexContext db) : base(db)
        {}

        public void DoWork()
        {
            var connection = db.Database.GetDbConnection();
            using (var command = connection.CreateCommand())
            {
                db.Database.OpenConnection();
                
                if (connection.GetType().Name == "SqliteConnection")
                {
                    // DROP TABLE removes all existing rows, and the recreated table no longer
                    // references Cheptels or Organisme.
                    command.CommandText =@"DROP TABLE IF EXISTS RefLienOrganisme";
                    command.ExecuteNonQuery();
                    command.CommandText = @"CREATE TABLE ""RefLienOrganisme""
                        (""CodePays"" TEXT NOT NULL,
                        ""NumeroCheptel"" TEXT NOT NULL,
                        ""NumeroDepartement"" TEXT NOT NULL,
                        ""CodeOrganisme"" TEXT NOT NULL,
                        ""DateMaj"" TEXT DEFAULT '2020-06-16 13:31:46.034942' NOT NULL,
                        CONSTRAINT ""RefLienOrganisme_FK_2"" FOREIGN KEY (""CodePays"") REFERENCES ""Pays"" (""Code"") ON DELETE CASCADE
                        ); ";
                    command.ExecuteNonQuery();
                    // The table is recreated with no constraint, so a CodeOrganisme value no
                    // longer needs a matching row anywhere.
                    command.CommandText =@"DROP TABLE IF EXISTS RefIdentifiantWSOrganisme";
                    command.ExecuteNonQuery();
                    command.CommandText = @"CREATE TABLE ""RefIdentifiantWSOrganisme"" (
	                    ""Login"" TEXT NOT NULL,
	                    ""MotDePasse"" TEXT NOT NULL,
	                    ""CodeOrganisme"" TEXT NOT NULL,
	                    ""DateMaj"" TEXT DEFAULT '2020-06-16 13:31:46.034942' NOT NULL);";
                    command.ExecuteNonQuery();
                    // This runs after both dependent tables are rebuilt without a reference to
                    // Organisme, so nothing points at it when it is dropped.
                    command.CommandText =@"DROP TABLE IF EXISTS Organisme";
                    command.ExecuteNonQuery();
                    // RefRace has no primary key, so IdRace uniqueness comes from the index
                    // created next. Libelle is the only nullable column.
                    command.CommandText = @"CREATE TABLE ""RefRace"" (
                        ""IdRace"" TEXT NOT NULL,
                        ""LibelleCourt"" TEXT NOT NULL,
	                    ""Libelle"" TEXT,
                        ""DateMaj"" TEXT DEFAULT '2020-06-16 13:31:46.034942' NOT NULL
                        ); ";
                    command.ExecuteNonQuery();
                    // Neither this index nor the CREATE TABLE above uses IF NOT EXISTS, so both
                    // throw if RefRace already exists.
                    command.CommandText =@"CREATE UNIQUE INDEX RefRace_IdRace_IDX ON RefRace (IdRace);";
                    command.ExecuteNonQuery();
                }
                else
                {
                    // These names follow Migration_7's MySQL branch: FK_2 is the CodeOrganisme
                    // link and FK is the NumeroCheptel link. After both drops, only
                    // RefLienOrganisme_FK_1 on CodePays remains.
                    command.CommandText =  "ALTER TABLE RefLienOrganisme DROP FOREIGN KEY RefLienOrganisme_FK_2;";
                    command.ExecuteNonQuery();
                    command.CommandText =  "ALTER TABLE RefLienOrganisme DROP FOREIGN KEY RefLienOrganisme_FK;";
                    command.ExecuteNonQuery();
                    command.CommandText =  "ALTER TABLE RefIdentifiantWSOrganisme DROP FOREIGN KEY RefIdentifiantWSOrganisme_FK;";
                    command.ExecuteNonQuery();
                    // MySQL refuses to drop a table that a foreign key still references, which is
                    // why the three constraint drops come first.
                    command.CommandText =  "DROP TABLE IF EXISTS Organisme";
                    command.ExecuteNonQuery();
                    // Here the UNIQUE KEY takes the place of SQLite's separate index, and IdRace
                    // is limited to 4 characters.
                    command.CommandText =  "CREATE TABLE `RefRace` (`IdRace` varchar(4) NOT NULL,`LibelleCourt` varchar(50) NOT NULL,`Libelle` varchar(100),`DateMaj` datetime(6) DEFAULT '2019-03-18 15:15:19.043762' NOT NULL, UNIQUE KEY `RefRace_UN` (`IdRace`))";
                    command.ExecuteNonQuery();
               }
            }
        }
    }
}
