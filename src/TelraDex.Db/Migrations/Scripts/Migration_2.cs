/*
 * Adds a nullable Consentement column to Cheptels, stored as INTEGER on SQLite and bit(1) on other
 * providers.
 */
using Microsoft.EntityFrameworkCore;

namespace TelraDex.Db.Migrations.Scripts
{
    public class Migration_2 : Migration, IMigrationScript
    {
        public Migration_2(TelraDexContext db) : base(db) { }

        public void DoWork()
        {
            var connection = db.Database.GetDbConnection();

            using var command = connection.CreateCommand();
            if (connection.GetType().Name == "SqliteConnection") //Si Sqlite
            {
                command.CommandText = @"ALTER TABLE Cheptels ADD Consentement INTEGER NULL";
            }
            else
            {
                command.CommandText = @"ALTER TABLE Cheptels ADD Consentement bit(1) NULL";
            }

            // The SQL is chosen before the connection is opened; the only requirement is that it
            // is open by the time ExecuteNonQuery runs.
            db.Database.OpenConnection();

            command.ExecuteNonQuery();
        }
    }
}
