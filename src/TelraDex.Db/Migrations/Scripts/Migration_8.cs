/*
 * Creates TaureauxCheptelComplement, which holds an IsFavori flag and dose counts with their dates
 * for a pair of a Taureaux Id and a Cheptels Id. The SQL is picked by the connection type name:
 * SQLite DDL when it is SqliteConnection, MySQL-style DDL otherwise.
 */
using Microsoft.EntityFrameworkCore;

namespace TelraDex.Db.Migrations.Scripts
{
    public class Migration_8 : Migration, IMigrationScript
    {
        public Migration_8(TelraDexContext db) : base(db)
        {}

        public void DoWork()
        {
            var connection = db.Database.GetDbConnection();
            using (var command = connection.CreateCommand())
            {
                // This opens the context's connection so the ExecuteNonQuery below runs on it.
                db.Database.OpenConnection();
                

                if (connection.GetType().Name == "SqliteConnection")
                {
                    // IF NOT EXISTS makes this statement do nothing when the table already exists,
                    // even if its columns differ. With no primary key, the same
                    // IdTaureau/IdCheptel pair can appear in several rows. ON UPDATE RESTRICT
                    // refuses changing a parent Id still referenced here, while deleting the
                    // parent deletes these rows. No column has a default, so each insert must
                    // supply all seven values.
                    command.CommandText = @"CREATE TABLE IF NOT EXISTS ""TaureauxCheptelComplement"" (
	                    ""IdTaureau"" TEXT NOT NULL,
	                    ""IdCheptel"" TEXT NOT NULL,
	                    ""DateMaj"" TEXT NOT NULL,
	                    ""IsFavori"" INTEGER NOT NULL,
	                    ""NombreDoseTotal"" INTEGER NOT NULL,
	                    ""NombreDoseRestant"" INTEGER NOT NULL,
	                    ""DateNombreDoseTotal"" TEXT NOT NULL,
	                    CONSTRAINT ""TaureauxCheptel_FK"" FOREIGN KEY (""IdTaureau"") REFERENCES ""Taureaux"" (""Id"") ON DELETE CASCADE ON UPDATE RESTRICT,
	                    CONSTRAINT ""TaureauxCheptel_FK_1"" FOREIGN KEY (""IdCheptel"") REFERENCES ""Cheptels"" (""Id"") ON DELETE CASCADE ON UPDATE RESTRICT
                        );";
                    command.ExecuteNonQuery();
                }
                else
                {
                    // Unlike the SQLite branch, the dose counts default to 0, and NUMERIC(3) holds
                    // whole numbers from -999 to 999. Without IF NOT EXISTS, this throws if the
                    // table already exists.
                    command.CommandText =@"CREATE TABLE `TaureauxCheptelComplement` (`IdTaureau` varchar(36) NOT NULL,`IdCheptel` varchar(36) NOT NULL,`DateMaj` datetime(6) NOT NULL,`IsFavori` BOOL NOT NULL,`NombreDoseTotal` NUMERIC(3) DEFAULT 0 NOT NULL,`NombreDoseRestant` NUMERIC(3) DEFAULT 0 NOT NULL,`DateNombreDoseTotal` datetime(6) NOT NULL,CONSTRAINT `TaureauxCheptelComplement_FK` FOREIGN KEY(`IdTaureau`) REFERENCES `Taureaux` (`Id`) ON DELETE CASCADE ON UPDATE RESTRICT,CONSTRAINT `TaureauxCheptelComplement_FK_1` FOREIGN KEY(`IdCheptel`) REFERENCES `Cheptels` (`Id`) ON DELETE CASCADE ON UPDATE RESTRICT)";
                    command.ExecuteNonQuery();
                }
            }
        }
    }
}
