/*
 * Base class that hands each migration script the shared TelraDexContext through its constructor.
 */
namespace TelraDex.Db.Migrations.Scripts
{
    public abstract class Migration
    {
        protected TelraDexContext db;

        protected Migration(TelraDexContext db)
        {
            this.db = db;
        }
    }
}
