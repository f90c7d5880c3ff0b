/*
 * Adds a unique index on the (IdTaureau, IdCheptel) pair of TaureauxCheptelComplement, so each
 * pair can appear only once.
 */
using Microsoft.EntityFrameworkCore;
using System;

namespace TelraDex.Db.Migrations.Scripts
{
    public class Migration_13 : Migration, IMigrationScript
    {
        public Migration_13(TelraDexContext db) : base(db) { }

        public void DoWork()
        {
            var connection = db.Database.GetDbConnection();

            using var command = connection.CreateCommand();
            db.Database.OpenConnection();

            // Add UNIQUE Index
            if (connection.GetType().Name == "SqliteConnection") //Si Sqlite
            {
                // Creation fails if duplicate pairs already exist or the index name is taken,
                // since there is no IF NOT EXISTS. The exception then ends the run before the
                // version is saved.
                command.CommandText = @"CREATE UNIQUE INDEX TaureauxCheptelComplement_IdTaureau_IDX ON TaureauxCheptelComplement (IdTaureau,IdCheptel);";
                command.ExecuteNonQuery();
            }
            else //Si MariaDb
            {
                // The MariaDB form differs only by the explicit USING BTREE index type.
                command.CommandText = @"CREATE UNIQUE INDEX TaureauxCheptelComplement_IdTaureau_IDX USING BTREE ON TaureauxCheptelComplement (IdTaureau,IdCheptel);";
                command.ExecuteNonQuery();
            }
        }
    }
}
