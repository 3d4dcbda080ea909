using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace LumitesterSC
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Copies the items into a new list, in the same order.
        /// </summary>
        public static List<T> ConvertToList<T>(this ObservableCollection<T> source)
        {
            return new List<T>(source);
        }

        /// <summary>
        /// Splits the items, in order, into lists of size items; the last list holds the rest.
        /// For example 7 items with size 3 give [3 items, 3 items, 1 item].
        /// </summary>
        public static IEnumerable<IEnumerable<T>> Chunks<T>(this IEnumerable<T> source, int size)
        {
            List<T> chunk = new List<T>();
            foreach (T item in source)
            {
                chunk.Add(item);
                if (chunk.Count == size)
                {
                    yield return chunk;
                    chunk = new List<T>();
                }
            }
            if (chunk.Count > 0)
            {
                yield return chunk;
            }
        }
    }
}
