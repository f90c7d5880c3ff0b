/*
 * Adds a nullable NomTaureau text column to IAs, typed TEXT on SQLite and longtext on other
 * providers.
 */
using Microsoft.EntityFrameworkCore;

namespace TelraDex.Db.Migrations.Scripts
{
    public class Migration_3 : Migration, IMigrationScript
    {
        public Migration_3(TelraDexContext db) : base(db) { }

        public void DoWork()
        {
            var connection = db.Database.GetDbConnection();

            using var command = connection.CreateCommand();
            if (connection.GetType().Name == "SqliteConnection") //Si Sqlite
            {
                command.CommandText = @"ALTER TABLE IAs ADD NomTaureau TEXT";
            }
            else
            {
                command.CommandText = @"ALTER TABLE IAs ADD NomTaureau longtext";
            }

            // Only one statement runs here, so the connection is opened once, just before it
            // executes.
            db.Database.OpenConnection();

            command.ExecuteNonQuery();
        }
    }
}
