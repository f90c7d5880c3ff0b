/*
 * Adds a nullable DateSuppression column to Utilisateurs; existing rows get NULL on both
 * providers.
 */
using Microsoft.EntityFrameworkCore;

namespace TelraDex.Db.Migrations.Scripts
{
    public class Migration_18 : Migration, IMigrationScript
    {
        public Migration_18(TelraDexContext db) : base(db) { }

        public void DoWork()
        {
            var connection = db.Database.GetDbConnection();

            using var command = connection.CreateCommand();
            db.Database.OpenConnection();

            if (connection.GetType().Name == "SqliteConnection") //Si Sqlite
            {
                // The column is TEXT on SQLite, which keeps dates as text, and datetime(6), with
                // microsecond precision, on MariaDB/MySQL.
                command.CommandText = @"ALTER TABLE Utilisateurs ADD DateSuppression TEXT;";
                command.ExecuteNonQuery();
            }
            else // sinon Mariadb/mysql
            {
                command.CommandText = @"ALTER TABLE Utilisateurs ADD DateSuppression datetime(6) NULL;";
                command.ExecuteNonQuery();
            }
        }
    }
}
