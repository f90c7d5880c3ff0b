/*
 * Adds nullable LoginEdel and MdpEdel columns to Utilisateurs, typed TEXT on SQLite and
 * varchar(191) on other providers.
 */
using Microsoft.EntityFrameworkCore;

namespace TelraDex.Db.Migrations.Scripts
{
    public class Migration_14 : Migration, IMigrationScript
    {
        public Migration_14(TelraDexContext db) : base(db) { }

        public void DoWork()
        {
            var connection = db.Database.GetDbConnection();

            // The using block disposes the command when both ALTER statements have run.
            using (var command = connection.CreateCommand())
            {
                db.Database.OpenConnection();

                if (connection.GetType().Name == "SqliteConnection") //Si Sqlite
                {
                    command.CommandText = @"ALTER TABLE Utilisateurs ADD LoginEdel TEXT;";
                    command.ExecuteNonQuery();
                    // Each ALTER adds a single column, so the two run as separate executions of
                    // the same command object.
                    command.CommandText = @"ALTER TABLE Utilisateurs ADD MdpEdel TEXT;";
                    command.ExecuteNonQuery();
                }
                else
                {
                    command.CommandText = @"ALTER TABLE Utilisateurs ADD LoginEdel varchar(191) NULL;";
                    command.ExecuteNonQuery();
                    command.CommandText = @"ALTER TABLE Utilisateurs ADD MdpEdel varchar(191) NULL;";
                    command.ExecuteNonQuery();
                }
            }
        }
    }
}
