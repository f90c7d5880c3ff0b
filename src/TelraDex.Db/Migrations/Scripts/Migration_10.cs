/*
 * Adds a non-null isVersionLight column to Utilisateurs that defaults to true, with the column
 * type chosen per provider.
 */
using Microsoft.EntityFrameworkCore;

namespace TelraDex.Db.Migrations.Scripts
{
    public class Migration_10 : Migration, IMigrationScript
    {
        public Migration_10(TelraDexContext db) : base(db) { }

        public void DoWork()
        {
            var connection = db.Database.GetDbConnection();

            using var command = connection.CreateCommand();
            db.Database.OpenConnection();

            // The provider is identified by the runtime class name of the connection. SQLite has
            // no boolean type, so 1 stands for true there, and any other provider gets the BOOL
            // form.
            if (connection.GetType().Name == "SqliteConnection")
            {
                command.CommandText = @"ALTER TABLE Utilisateurs ADD isVersionLight INTEGER DEFAULT 1 NOT NULL;";
                command.ExecuteNonQuery();
            }
            else
            {
                command.CommandText = @"ALTER TABLE Utilisateurs ADD isVersionLight BOOL DEFAULT true NOT NULL;";
                command.ExecuteNonQuery();
            }
        }
    }
}
