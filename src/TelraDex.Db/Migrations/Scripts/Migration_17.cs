/*
 * Adds a non-null admin column to Utilisateurs with a default of 0, so existing rows get 0.
 */
using Microsoft.EntityFrameworkCore;

namespace TelraDex.Db.Migrations.Scripts
{
    public class Migration_17 : Migration, IMigrationScript
    {
        public Migration_17(TelraDexContext db) : base(db) { }

        public void DoWork()
        {
            var connection = db.Database.GetDbConnection();

            using var command = connection.CreateCommand();
            db.Database.OpenConnection();

            if (connection.GetType().Name == "SqliteConnection") //Si Sqlite
            {
                // SQLite accepts the tinyint(1) type name and stores the column with integer
                // affinity.
                command.CommandText = @"ALTER TABLE Utilisateurs ADD admin tinyint(1) DEFAULT 0 NOT NULL;";
                command.ExecuteNonQuery();
            }
            else // sinon Mariadb/mysql
            {
                command.CommandText = @"ALTER TABLE `Utilisateurs` ADD admin BOOL DEFAULT 0 NOT NULL";
                command.ExecuteNonQuery();
            }
        }
    }
}
