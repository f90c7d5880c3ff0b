using System;
using System.Linq;

namespace TelraDex.Service {
    /// <summary>
    /// Lets a query be narrowed conditionally without breaking a fluent chain.
    /// </summary>
    public static class QueryableHelpers {

        /// <summary>
        /// Applique <paramref name="then"/> à la requête seulement si <paramref name="condition"/> est vraie.
        /// </summary>
        public static IQueryable<T> If<T>(this IQueryable<T> query, bool condition, Func<IQueryable<T>, IQueryable<T>> then) {
            // then is never invoked when condition is false.
            return condition ? then(query) : query;
        }
    }
}
