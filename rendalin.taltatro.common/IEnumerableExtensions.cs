using System.Collections.Generic;
using System.Linq;

namespace rendalin.taltatro.common
{
    /// <summary>
    /// Additional extension methods for ienumerables
    /// </summary>
    public static class IEnumerableExtensions
    {
        /// <summary>
        /// Takes a maximum of aCount items from the enumerable, could be less if there are not enough items in the source
        /// </summary>
        /// <typeparam name="T">The type of the items</typeparam>
        /// <param name="aEnumerator">The enumerator over the items</param>
        /// <param name="aCount">The maximum numbers of items to return</param>
        /// <returns>An enumerable over the items</returns>
        public static IEnumerable<T> _Take<T>(this IEnumerator<T> aEnumerator, int aCount) 
        {
            // The shared enumerator is advanced in place, so each call carries on from where the
            // previous call stopped.
            while (aCount > 0 && aEnumerator.MoveNext()) 
            {
                --aCount;
                yield return aEnumerator.Current;
            }
        }
        /// <summary>
        /// Splits the given collection of items into as many as there are items divided by the aSplitSize.
        /// </summary>
        /// <typeparam name="T">The type of the contained items</typeparam>
        /// <param name="aSource">The items to be split into further collections</param>
        /// <param name="aSplitSize">The number of items to be contained in each split part</param>
        /// <returns>An enumerable of an enumerable containint the items in their corresponding parts</returns>
        public static IEnumerable<IEnumerable<T>> Split<T>(this IEnumerable<T>      aSource,
                                                           int                      aSplitSize)
        {
            using (var e = aSource.GetEnumerator())
            {
                // ToArray fully consumes each chunk before the next one starts. With lazy chunks,
                // the items would be shared between chunks in the wrong way.
                var current = e._Take(aSplitSize).ToArray();
                // An empty source yields no chunks. A split size of 0 or less also yields nothing,
                // because _Take returns an empty sequence.
                while (current.Length > 0) 
                {
                    yield return current;
                    current = e._Take(aSplitSize).ToArray();
                }
            }
        }
    }
}
