using System.Collections.Generic;
using System.Linq;

namespace TelraDex.Core.Extensions
{
    public static class IEnumerableExtensions
    {
        /// <summary>
        /// Tester si la liste est null ou vide
        /// </summary>
        /// <typeparam name="T">Type de la liste</typeparam>
        /// <param name="list">Liste</param>
        /// <returns>etat de la liste : null ou vide</returns>
        public static bool IsNullOrEmpty<T>( this IEnumerable<T> list )
        {
            // Any() reads at most one element, but on a lazy sequence this still runs the query
            // once more than later enumeration does.
            return ( list == null || !list.Any() );
        }
    }
}
