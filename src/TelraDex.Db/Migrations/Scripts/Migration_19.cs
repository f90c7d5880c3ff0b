/*
 * On SQLite only, adds the EN_Externe row to RefEtatNotifs through the Entity Framework context if
 * no row with that code exists. Other providers are left unchanged.
 */
using TelraDex.Entity;
using Microsoft.EntityFrameworkCore;
using System.Linq;

namespace TelraDex.Db.Migrations.Scripts
{
    public class Migration_19 : Migration, IMigrationScript
    {
        public Migration_19(TelraDexContext db) : base(db) { }

        public void DoWork()
        {
            var connection = db.Database.GetDbConnection();
            db.Database.OpenConnection();

            if (connection.GetType().Name == "SqliteConnection") //Si Sqlite
            {
                // The check by Code means nothing is added when Migration_12 has already inserted
                // the row.
                if (!db.RefEtatNotifs.Any(o => o.Code == "EN_Externe"))
                {
                    db.RefEtatNotifs.Add(new RefEtatNotif()
                    {
                        Code = "EN_Externe",
                        CodeTrad = "EtatNotif_Externe",
                    });
                    db.SaveChanges();
                }
            }
        }
    }
}
