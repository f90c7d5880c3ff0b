/*
 * Produces a context of type T bound to the given database file path.
 */
using Microsoft.EntityFrameworkCore;

namespace TelraDex.Db
{
    public interface IContextFactory<out T>
        where T : DbContext
    {
        T Get(string dbFilePath);
    }
}
