/*
 * Adds a nullable DateDernierAppelEdel date column to Cheptels.
 */
using Microsoft.EntityFrameworkCore;

namespace TelraDex.Db.Migrations.Scripts
{
    public class Migration_15 : Migration, IMigrationScript
    {
        public Migration_15(TelraDexContext db) : base(db) { }

        public void DoWork()
        {
            var connection = db.Database.GetDbConnection();

            using var command = connection.CreateCommand();
            db.Database.OpenConnection();

            if (connection.GetType().Name == "SqliteConnection") //Si Sqlite
            {
                // On SQLite the column has no default, so existing rows get NULL.
                command.CommandText = @"ALTER TABLE Cheptels ADD DateDernierAppelEdel TEXT;";
                command.ExecuteNonQuery();
            }
            else // sinon Mariadb/mysql
            {
                // On MariaDB/MySQL, existing rows get the Unix epoch, 1970-01-01 00:00:00, as
                // their default instead of NULL.
                command.CommandText = @"ALTER TABLE Cheptels ADD DateDernierAppelEdel datetime(6) DEFAULT '1970-01-01 00:00:00.000000' NULL;";
                command.ExecuteNonQuery();
            }
        }
    }
}
