/*
 * Adds nullable DateDeport and NumSeqDeport columns to IAs and seeds the EN_Deporte row into
 * RefEtatNotifs. Column types and insert syntax are chosen per provider, and the steps run in
 * order on one open connection.
 */
using Microsoft.EntityFrameworkCore;

namespace TelraDex.Db.Migrations.Scripts
{
    public class Migration_6 : Migration, IMigrationScript
    {
        public Migration_6(TelraDexContext db) : base(db) { }

        public void DoWork()
        {
            var connection = db.Database.GetDbConnection();

            using var command = connection.CreateCommand();
            db.Database.OpenConnection();

            //DateDeport et NumSeqDeport
            if (connection.GetType().Name == "SqliteConnection") //Si Sqlite
            {
                // SQLite gives a column declared as datetime NUMERIC affinity, so stored values
                // keep whatever form the application writes.
                command.CommandText = @"ALTER TABLE IAs ADD DateDeport datetime NULL";
                command.ExecuteNonQuery();
                command.CommandText = @"ALTER TABLE IAs ADD NumSeqDeport integer NULL";
                command.ExecuteNonQuery();
                // OR IGNORE skips the insert instead of failing on a key conflict, so an existing
                // EN_Deporte row is left as it is.
                command.CommandText = @"INSERT OR IGNORE INTO RefEtatNotifs (Code, CodeTrad, DateMaj) VALUES ('EN_Deporte', 'EtatNotif_Deporte', '2019-09-12')";
                command.ExecuteNonQuery();
            }
            else // sinon Mariadb/mysql
            {
                // On MariaDB/MySQL, DateDeport is a timestamp with an explicit NULL default, so
                // existing rows stay NULL instead of getting the current time.
                command.CommandText = @"ALTER TABLE IAs ADD DateDeport timestamp NULL DEFAULT NULL";
                command.ExecuteNonQuery();
                command.CommandText = @"ALTER TABLE IAs ADD NumSeqDeport integer NULL DEFAULT NULL";
                command.ExecuteNonQuery();

                command.CommandText = @"INSERT IGNORE INTO RefEtatNotifs (Code, CodeTrad, DateMaj) VALUES ('EN_Deporte', 'EtatNotif_Deporte', '2019-09-12')";
                command.ExecuteNonQuery();
            }
        }
    }
}
