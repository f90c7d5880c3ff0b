/*
 * Seeds the EN_Externe row into RefEtatNotifs, using each provider's syntax for an insert that
 * skips key conflicts.
 */
using Microsoft.EntityFrameworkCore;

namespace TelraDex.Db.Migrations.Scripts
{
    public class Migration_12 : Migration, IMigrationScript
    {
        public Migration_12(TelraDexContext db) : base(db) { }

        public void DoWork()
        {
            var connection = db.Database.GetDbConnection();

            using var command = connection.CreateCommand();
            db.Database.OpenConnection();

            if (connection.GetType().Name == "SqliteConnection") //Si Sqlite
            {
                // INSERT OR IGNORE on SQLite and INSERT IGNORE on MariaDB/MySQL both turn a key
                // conflict into a no-op instead of an error. Running this again therefore leaves
                // an existing row untouched.
                command.CommandText = @"INSERT OR IGNORE INTO RefEtatNotifs (Code, CodeTrad, DateMaj) VALUES ('EN_Externe', 'EtatNotif_Externe', '2021-02-15')";
                command.ExecuteNonQuery();
            }
            else // sinon Mariadb/mysql
            {
                command.CommandText = @"INSERT IGNORE INTO RefEtatNotifs (Code, CodeTrad, DateMaj) VALUES ('EN_Externe', 'EtatNotif_Externe', '2021-02-15')";
                command.ExecuteNonQuery();
            }
        }
    }
}
