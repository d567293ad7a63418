/*
 * Stores a set of long values as inclusive ranges in a list kept in ascending order. Add merges a
 * new range with any it overlaps or touches, so no two stored ranges overlap or sit next to each
 * other. Count, the indexer and Next all walk that sorted list: the indexer maps a position to the
 * n-th stored value and Next finds the smallest stored value above a given one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SytaFen
{
    public class IndexRanges
    {
        private class IndexRange
        {
            public long first, last;
        }

        private List<IndexRange> Items = new List<IndexRange>();

        /// <summary>
        /// Adding 5..9 to [1..4],[10..12]: i stays 0 because 4 is not below 4, j reaches 2 since
        /// both ranges start at or before 10, the first range takes end 12 and the second is
        /// removed, leaving [1..12].
        /// </summary>
        public void Add(long first, long last)
        {
            int i = 0;
            IndexRange ir = new IndexRange();
            ir.first = first;
            ir.last = last;

            // Skips ranges that end before first-1, since they neither overlap nor touch the new
            // range.
            while (i < Items.Count && Items[i].last < first - 1)
            {
                i++;
            }

            if (i == Items.Count)
            {
                Items.Add(ir);
                return;
            }

            int j = i;
            // Ranges starting at or before last+1 overlap or touch the new one and are merged.
            while (j < Items.Count && Items[j].first <= last + 1)
            {
                j++;
            }

            if (j == i)
            {
                Items.Insert(i, ir);
            }
            else
            {
                // The start is lowered and the end widened to cover both, so adding 0..2 to [1..4]
                // yields [0..4].
                if (first < Items[i].first)
                {
                    Items[i].first = first;
                }
                if (Items[j - 1].last > last)
                {
                    Items[i].last = Items[j - 1].last;
                }
                else
                {
                    Items[i].last = last;
                }

                j--;
                while (j > i)
                {
                    Items.RemoveAt(j);
                    j--;
                }
            }
        }

        /// <summary>
        /// Sums the range lengths, so [1..4],[10..12] gives 4 + 3 = 7; it is computed on every
        /// call.
        /// </summary>
        public long Count
        {
            get
            {
                long l = 0;
                foreach (IndexRange ir in Items)
                {
                    l += ir.last - ir.first + 1;
                }
                return l;
            }
        }

        /// <summary>
        /// Position 5 in [1..4],[10..12]: 5 is not below length 4, so it becomes 1, which falls in
        /// the second range and returns 11. A position at or beyond Count throws.
        /// </summary>
        public long this[long index]
        {
            get
            {
                for (int i=0; i<Items.Count; i++)
                {
                    long l = Items[i].last - Items[i].first + 1;
                    if (index < l)
                    {
                        return Items[i].first + index;
                    }
                    index -= l;
                }
                throw new System.IndexOutOfRangeException();
            }
        }

        /// <summary>
        /// Returns the smallest stored value greater than index: with [1..4],[10..12], Next(4)
        /// skips the first range and jumps to 10, Next(2) gives 3, and Next(12) throws since
        /// nothing follows.
        /// </summary>
        public long Next(long index)
        {
            int i = 0;
            index++;

            while (i < Items.Count && Items[i].last < index)
            {
                i++;
            }

            if (i == Items.Count)
            {
                throw new System.IndexOutOfRangeException();
            }

            if (Items[i].first > index)
            {
                index = Items[i].first;
            }

            return index;
        }
    }
}
