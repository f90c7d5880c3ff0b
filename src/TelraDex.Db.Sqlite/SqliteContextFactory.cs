/*
 * Opens an Entity Framework Core context of type T on a SQLite file: GetContext hands the path to
 * a private factory, which builds SQLite options for it and then creates T by reflection.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using TelraDex.Db;

namespace TelraDex.Db.Sqlite
{
    public class SqliteContextFactory<T> where T : DbContext
    {
        private sealed class Factory : IContextFactory<T>
        {
            public T Get(string dbFilePath)
            {
                DbContextOptionsBuilder<T> optionsBuilder = new DbContextOptionsBuilder<T>();
                optionsBuilder.UseSqlite("Filename=" + dbFilePath);
                // T needs a public constructor that accepts the DbContextOptions<T> built above;
                // otherwise Activator.CreateInstance throws MissingMethodException.
                return (T)Activator.CreateInstance(typeof(T), new object[] { optionsBuilder.Options });
            }
        }

        public static T GetContext(string dbFilePath)
        {
            return new Factory().Get(dbFilePath);
        }
    }
}
