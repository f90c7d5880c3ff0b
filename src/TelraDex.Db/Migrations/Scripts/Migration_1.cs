/*
 * Adds the NomAnimal and NumeroTravailAnimal columns to the IAs table, using one SQL text for
 * every provider.
 */
using Microsoft.EntityFrameworkCore;

namespace TelraDex.Db.Migrations.Scripts
{
    public class Migration_1 : Migration, IMigrationScript
    {
        public Migration_1(TelraDexContext db) : base(db) { }

        public void DoWork()
        {
            using var command = db.Database.GetDbConnection().CreateCommand();

            command.CommandText = "ALTER TABLE IAs ADD NomAnimal TEXT";
            // The connection is opened before the first execution, and the second statement reuses
            // it.
            db.Database.OpenConnection();
            command.ExecuteNonQuery();

            command.CommandText = "ALTER TABLE IAs ADD NumeroTravailAnimal VARCHAR(10)";
            command.ExecuteNonQuery();
        }
    }
}
