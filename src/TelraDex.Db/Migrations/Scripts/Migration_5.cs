/*
 * Redefines the primary key of RefLibelleErreurNotif as the composite (LangageId,
 * CodeRefErreurNotif, PaysIdRefErreurNotif). On SQLite the table is dropped and recreated, so its
 * rows are not kept. On MariaDB the RefErreurNotifId column is dropped if present, and the key is
 * replaced in place.
 */
using Microsoft.EntityFrameworkCore;

namespace TelraDex.Db.Migrations.Scripts
{
    public class Migration_5 : Migration, IMigrationScript
    {
        public Migration_5(TelraDexContext db) : base(db) { }

        public void DoWork()
        {
            var connection = db.Database.GetDbConnection();

            using var command = connection.CreateCommand();
            db.Database.OpenConnection();
            if (connection.GetType().Name == "SqliteConnection") //Si Sqlite
            {
                // No rename or copy comes before this DROP, so all existing rows are deleted. The
                // table must already exist, or the DROP throws.
                command.CommandText = @"DROP TABLE RefLibelleErreurNotif";

                command.ExecuteNonQuery();
                // The foreign key to Langages cascades on delete, while the one to RefErreurNotif
                // uses RESTRICT, which blocks deleting a referenced RefErreurNotif row.
                command.CommandText = @"CREATE TABLE ""RefLibelleErreurNotif"" (
    ""LangageId"" TEXT NOT NULL,
    ""Libelle"" TEXT NULL,
    ""CodeRefErreurNotif"" TEXT NULL,
    ""PaysIdRefErreurNotif"" TEXT NULL,
    ""DateMaj"" TEXT NOT NULL DEFAULT '2019-07-17 13:52:55.784063',
    CONSTRAINT ""PK_RefLibelleErreurNotif"" PRIMARY KEY(""LangageId"", ""CodeRefErreurNotif"", ""PaysIdRefErreurNotif""),
    CONSTRAINT ""FK_RefLibelleErreurNotif_Langages_LangageId"" FOREIGN KEY(""LangageId"") REFERENCES ""Langages"" (""Id"") ON DELETE CASCADE,
    CONSTRAINT ""FK_RefLibelleErreurNotif_RefErreurNotif_CodeRefErreurNotif_PaysIdRefErreurNotif"" FOREIGN KEY(""CodeRefErreurNotif"", ""PaysIdRefErreurNotif"") REFERENCES ""RefErreurNotif"" (""Code"", ""PaysId"") ON DELETE RESTRICT
)";
                command.ExecuteNonQuery();

                // This is a non-unique index on the column pair that references RefErreurNotif.
                command.CommandText = @"CREATE INDEX ""IX_RefLibelleErreurNotif_CodeRefErreurNotif_PaysIdRefErreurNotif"" ON ""RefLibelleErreurNotif"" (""CodeRefErreurNotif"", ""PaysIdRefErreurNotif"")";
                command.ExecuteNonQuery();
            }
            else //Si MariaDb
            {
                // Any error from this step is swallowed, so a server that rejects DROP COLUMN IF
                // EXISTS still reaches the key change below.
                try
                {
                    command.CommandText = @"ALTER TABLE RefLibelleErreurNotif DROP COLUMN IF EXISTS RefErreurNotifId";
                    command.ExecuteNonQuery();
                }
                catch
                {

                }
                // Dropping and re-adding the key in one ALTER replaces it in a single statement.
                // It fails if existing rows repeat a (LangageId, CodeRefErreurNotif,
                // PaysIdRefErreurNotif) triple.
                command.CommandText = @"ALTER TABLE RefLibelleErreurNotif DROP PRIMARY KEY, ADD PRIMARY KEY (LangageId, CodeRefErreurNotif, PaysIdRefErreurNotif)";


                command.ExecuteNonQuery();
            }
        }
    }
}
