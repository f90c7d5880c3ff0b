/*
 * Brings the database schema up to date by finding every IMigrationScript class in its assembly
 * and running those numbered above the stored version, in ascending numeric order. It then records
 * the highest number run in the _DatabaseInfo table. A script's number is read from its class name
 * after the first underscore, so Migration_12 is version 12. getVersion and setVersion read and
 * write the first _DatabaseInfo row, which holds this state between runs.
 */
using TelraDex.Db.Migrations.Scripts;
using TelraDex.Entity;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reflection;

namespace TelraDex.Db.Migrations
{
    public static class MigrationHelper
    {
        public static void Migrate(this TelraDexContext db)
        {
            new Migration_Init(db).Init();

            // This is -1 when no _DatabaseInfo row exists yet, so on a fresh database every script
            // numbered 0 or above runs.
            var versionActuelle = db.getVersion();

            // Keys are compared by their parsed number, not as strings, so Migration_2 runs before
            // Migration_10. For example, with a stored version of 9 and scripts 1 to 19, only 10
            // through 19 are kept. A class name without a numeric part after its first underscore
            // makes int.Parse or the index throw.
            var sortedScripts = ImmutableSortedDictionary.ToImmutableSortedDictionary(
                                                (from type in typeof(IMigrationScript).GetTypeInfo().Assembly.DefinedTypes.Where(x => x.ImplementedInterfaces.Contains(typeof(IMigrationScript))).ToList()
                                                 select new { k = type.Name, v = new TypeInfoVersion
                                                 {
                                                        Type = type,
                                                        Version = int.Parse(type.Name.Split('_')[1])
                                                 } }
                                                ).ToDictionary(k => k.k, v => v.v)
                                                .Where(o => o.Value.Version > versionActuelle).OrderBy(o => o.Value.Version),
                                                Comparer<string>.Create((a, b) => int.Parse(a.Split('_')[1]).CompareTo(int.Parse(b.Split('_')[1]))));

            if (sortedScripts.Any())
            {
                foreach (var migrationScriptKv in sortedScripts)
                {
                    // Each script needs a public constructor taking the context. Without one the
                    // result is null, and the DoWork call below then has no instance to run on.
                    var migrationScript = migrationScriptKv.Value.Type.GetConstructor(new Type[] { typeof(TelraDexContext) })?.Invoke(new object[] { db });
                    migrationScriptKv.Value.Type.GetDeclaredMethod("DoWork").Invoke(migrationScript, null);
                }

                // The version is written only after every script has finished. If one throws, the
                // stored version stays unchanged and all scripts of this run are attempted again
                // next time.
                db.setVersion(sortedScripts.Max(o => o.Value.Version));
            }
        }

        /// <summary>
        /// Returns the highest script number in the assembly; Max throws if no script class exists.
        /// </summary>
        public static int MigrationVersion()
        {
            return (from type in typeof(IMigrationScript).GetTypeInfo().Assembly.DefinedTypes.Where(x => x.ImplementedInterfaces.Contains(typeof(IMigrationScript))).ToList()
                    select int.Parse(type.Name.Split('_')[1])).Max();
        }

        private static int getVersion(this TelraDexContext context)
        {
            return context._DatabaseInfo.FirstOrDefault()?.Version ?? -1;
        }

        private static void setVersion(this TelraDexContext context, int version)
        {
            // The row is inserted on first use and updated afterwards, and the change is saved at
            // once.
            var infoDB = context._DatabaseInfo.FirstOrDefault();

            if (infoDB == null)
            {
                infoDB = new TelraDex.Entity._DatabaseInfo { Version = version };
                context.Add(infoDB);
            }
            else
            {
                infoDB.Version = version;
                context.Update(infoDB);
            }

            context.SaveChanges();
        }
    }

    /// <summary>
    /// Pairs a script's type with the number parsed from its name, for sorting and filtering.
    /// </summary>
    public class TypeInfoVersion
    {
        public TypeInfo Type { get; set; }

        public int Version { get; set; }
    }
}
