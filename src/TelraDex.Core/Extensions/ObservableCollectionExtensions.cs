using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace TelraDex.Core.Extensions
{
    public static class ObservableCollectionExtensions
    {
        /// <summary>
        /// Tris des éléments de la collections. Nécessaire car les collections observables ne disposent pas de tri.
        /// </summary>
        /// <typeparam name="T">Type de la collection</typeparam>
        /// <param name="collection">Collection observable</param>
        /// <param name="comparison">Order de tri</param>
        public static void Sort<T>(this ObservableCollection<T> collection, Comparison<T> comparison = null)
        {
            // Sorts a copy, then moves items in place so bindings get Move events rather than a
            // reset.
            var sorted = new List<T>(collection);
            if (comparison == null)
                sorted.Sort();
            else
                sorted.Sort(comparison);

            // Example: [3,1,2] to [1,2,3]: step 0 moves index 1 to 0, giving [1,3,2]; step 1 moves
            // index 2 to 1.
            for (int i = 0; i < sorted.Count; i++)
            {
                // Cherché après les éléments déjà placés, qu'un doublon placé ne soit pas déplacé
                var initial = i;
                while (initial < collection.Count && !EqualityComparer<T>.Default.Equals(collection[initial], sorted[i])) initial++;
                var final = i;
                // An item already in place, or not found, needs no move.
                if (initial == final || initial == collection.Count)
                    continue;

                collection.Move(initial, final);
            }
        }
    }
}
