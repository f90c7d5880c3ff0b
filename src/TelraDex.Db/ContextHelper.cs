/*
 * Extension helpers for the EF Core change tracker: one lets a caller's copy of an entity replace
 * a tracked instance with the same Id, so the copy can be saved as an update; the other detaches
 * every tracked entity.
 */
using System.Linq;
using Microsoft.EntityFrameworkCore;
using TelraDex.Entity;

namespace TelraDex.Db
{
    public static class ContextHelper
    {
        public static void DetachLocal<T>(this DbContext context, T t, string entryId) where T : Entity.Entity
        {
            // Local only holds instances already tracked by this context, so this runs no query;
            // without the detach, marking t Modified would fail when another tracked instance has
            // the same key.
            var local = context.Set<T>()
                                .Local
                                .FirstOrDefault(entry => entry.Id.Equals(entryId));
            if (local != null)
            {
                // detach
                context.Entry(local).State = EntityState.Detached;
            }
            // set Modified flag in your entry
            context.Entry(t).State = EntityState.Modified;
        }

        public static void ResetContextState(this TelraDexContext context)
        {
            // ToList takes a snapshot first, because detaching entries while enumerating the live
            // tracker would change the collection being iterated; unsaved additions and edits are
            // dropped.
            foreach (var entry in context.ChangeTracker.Entries().ToList())
            {
                if (entry.Entity != null)
                {
                    entry.State = Microsoft.EntityFrameworkCore.EntityState.Detached;
                }
            }
        }
    }
}
