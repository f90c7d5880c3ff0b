/*
 * Adds two-character CodePaysMere and CodePaysPere columns to Animaux, using one SQL text for all
 * providers.
 */
using Microsoft.EntityFrameworkCore;

namespace TelraDex.Db.Migrations.Scripts
{
    public class Migration_4 : Migration, IMigrationScript
    {
        public Migration_4(TelraDexContext db) : base(db) { }

        public void DoWork()
        {
            using var command = db.Database.GetDbConnection().CreateCommand();

            command.CommandText = "ALTER TABLE Animaux ADD CodePaysMere varchar(2)";
            // SQLite accepts varchar(2) but does not enforce the length, so longer values are
            // stored there.
            db.Database.OpenConnection();
            command.ExecuteNonQuery();

            command.CommandText = "ALTER TABLE Animaux ADD CodePaysPere varchar(2)";
            command.ExecuteNonQuery();
        }
    }
}
