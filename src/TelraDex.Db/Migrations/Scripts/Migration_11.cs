/*
 * Moves the dose columns off TaureauxCheptelComplement into a new TaureauDose table keyed by
 * IdTaureau, while keeping each row's favourite flag. On SQLite the table is rebuilt through
 * rename, create, copy and drop. On MariaDB/MySQL the columns are dropped in place, with several
 * statements sent in one command text. Steps run in order on one open connection, and any failing
 * statement throws out of DoWork.
 */
using Microsoft.EntityFrameworkCore;

namespace TelraDex.Db.Migrations.Scripts
{
    public class Migration_11 : Migration, IMigrationScript
    {
        public Migration_11(TelraDexContext db) : base(db) { }

        public void DoWork()
        {
            var connection = db.Database.GetDbConnection();

            using var command = connection.CreateCommand();
            db.Database.OpenConnection();

            if (connection.GetType().Name == "SqliteConnection") //Si Sqlite
            {
                // The old table is renamed rather than dropped so that its rows can still be
                // copied into the new layout below.
                command.CommandText = @"ALTER TABLE TaureauxCheptelComplement RENAME TO TaureauxCheptelComplement_10;";
                command.ExecuteNonQuery();

                // The new definition leaves out NombreDoseTotal, NombreDoseRestant and
                // DateNombreDoseTotal. Both foreign keys are restated with cascade on delete and
                // restrict on update.
                command.CommandText = @"CREATE TABLE ""TaureauxCheptelComplement"" (
	                                    ""IdTaureau"" TEXT NOT NULL,
	                                    ""IdCheptel"" TEXT NOT NULL,
	                                    ""DateMaj"" TEXT NOT NULL,
	                                    ""isFavori"" INTEGER DEFAULT 1 NOT NULL,
	                                    CONSTRAINT ""FK_TaureauxCheptelComplement_Cheptels"" FOREIGN KEY (""IdCheptel"") REFERENCES ""Cheptels"" (""Id"") ON DELETE CASCADE ON UPDATE RESTRICT,
	                                    CONSTRAINT ""FK_TaureauxCheptelComplement_Taureaux_2"" FOREIGN KEY (""IdTaureau"") REFERENCES ""Taureaux"" (""Id"") ON DELETE CASCADE ON UPDATE RESTRICT
                                        );";
                command.ExecuteNonQuery();

                //Les favoris sont gardés, sans les colonnes des doses
                command.CommandText = @"INSERT INTO TaureauxCheptelComplement (IdTaureau, IdCheptel, DateMaj, isFavori) SELECT IdTaureau, IdCheptel, DateMaj, IsFavori FROM TaureauxCheptelComplement_10;";
                command.ExecuteNonQuery();

                // If the copy throws, this line is never reached, and the rows remain in
                // TaureauxCheptelComplement_10.
                command.CommandText = @"DROP TABLE TaureauxCheptelComplement_10;";
                command.ExecuteNonQuery();

                // IF NOT EXISTS lets this step pass when TaureauDose already exists. The unique
                // index below allows at most one row per IdTaureau.
                command.CommandText = @"CREATE TABLE IF NOT EXISTS ""TaureauDose"" (
	                                    ""IdTaureau"" TEXT NOT NULL,
	                                    ""DateMaj"" TEXT NOT NULL,
	                                    ""NombreDoseTotal"" INTEGER DEFAULT 0 NOT NULL,
	                                    ""NombreDoseRestant"" INTEGER DEFAULT 0 NOT NULL,
	                                    ""DateNombreDoseTotal"" TEXT NOT NULL,
	                                    CONSTRAINT ""TaureauDose_FK"" FOREIGN KEY (""IdTaureau"") REFERENCES ""Taureaux"" (""Id"") ON DELETE CASCADE ON UPDATE RESTRICT
                                        );";
                command.ExecuteNonQuery();

                command.CommandText = @"CREATE UNIQUE INDEX IF NOT EXISTS TaureauDose_IdTaureau_IDX ON TaureauDose (IdTaureau);";
                command.ExecuteNonQuery();

            }
            else // sinon Mariadb/mysql
            {
                // The three dose columns are dropped, and IsFavori is redefined as a non-null BOOL
                // defaulting to true. This only works if the provider accepts several statements
                // in one command.
                command.CommandText = @"ALTER TABLE TaureauxCheptelComplement DROP COLUMN NombreDoseTotal;ALTER TABLE TaureauxCheptelComplement DROP COLUMN NombreDoseRestant;ALTER TABLE TaureauxCheptelComplement DROP COLUMN DateNombreDoseTotal;ALTER TABLE TaureauxCheptelComplement MODIFY COLUMN IsFavori BOOL DEFAULT true NOT NULL;";
                command.ExecuteNonQuery();

                // Here the dose counts are NUMERIC and IdTaureau is a 36-character varchar.
                // Without IF NOT EXISTS, this statement fails if the table already exists.
                command.CommandText = @"CREATE TABLE `TaureauDose` (`IdTaureau` varchar(36) NOT NULL,`DateMaj` datetime(6) NOT NULL,`NombreDoseTotal` NUMERIC DEFAULT 0 NOT NULL,`NombreDoseRestant` NUMERIC DEFAULT 0 NOT NULL,`DateNombreDoseTotal` datetime(6) NOT NULL,CONSTRAINT `TaureauDose_FK` FOREIGN KEY(`IdTaureau`) REFERENCES `Taureaux` (`Id`) ON DELETE CASCADE ON UPDATE RESTRICT)";
                command.ExecuteNonQuery();
            }
        }
    }
}
