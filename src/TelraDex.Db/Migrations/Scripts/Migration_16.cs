/*
 * Creates the RefApplication table of Code/Valeur pairs keyed by Id, with column types and
 * defaults chosen per provider.
 */
using Microsoft.EntityFrameworkCore;

namespace TelraDex.Db.Migrations.Scripts
{
    public class Migration_16 : Migration, IMigrationScript
    {
        public Migration_16(TelraDexContext db) : base(db) { }

        public void DoWork()
        {
            var connection = db.Database.GetDbConnection();

            using var command = connection.CreateCommand();
            db.Database.OpenConnection();

            if (connection.GetType().Name == "SqliteConnection") //Si Sqlite
            {
                // The SQLite form gives Id and DateMaj fixed literal defaults and skips creation
                // if the table exists. Because Id is the primary key, only one row can rely on the
                // Id default; a second such insert conflicts.
                command.CommandText = @"CREATE TABLE IF NOT EXISTS ""RefApplication"" (
                                        ""Id"" TEXT DEFAULT '5ea8fbc2-9chf-4128-ba1f-1f83ecc3917f' NOT NULL,
                                        ""DateMaj"" TEXT DEFAULT '2021-05-20 13:46:05.474674' NOT NULL,
                                        ""Code"" TEXT NOT NULL,
                                        ""Valeur"" TEXT NOT NULL,
                                        CONSTRAINT ""RefApplication_PK"" PRIMARY KEY (""Id"")
                                        );";
                command.ExecuteNonQuery();
            }
            else // sinon Mariadb/mysql
            {
                // The MariaDB/MySQL form has no defaults, so every insert must supply Id and
                // DateMaj. It caps Code at 30 characters and Valeur at 100.
                command.CommandText = @"CREATE TABLE `RefApplication` (`Id` varchar(36) NOT NULL,`DateMaj` datetime(6) NOT NULL,`Code` varchar(30) NOT NULL,`Valeur` varchar(100) NOT NULL,CONSTRAINT `RefApplication_PK` PRIMARY KEY (Id))";
                command.ExecuteNonQuery();
                // A separate unique BTREE index on Id is added next to the primary key.
                command.CommandText = @"CREATE UNIQUE INDEX RefApplication_Id_IDX USING BTREE ON RefApplication (Id);";
                command.ExecuteNonQuery();
            }
        }
    }
}
