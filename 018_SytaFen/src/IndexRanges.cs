/*
 * Keeps a sorted list of disjoint inclusive ranges, merging overlapping or adjacent ones on Add.
 * Count sums their lengths, the indexer maps a position to a value, and Next steps to the
 * following contained value.
 */
#pragma warning disable 0169, 0001
namespace SytaFen
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;

	public class IndexRanges
	{
		public void Add(long first, long last)
		{
			int n;
			// Example: with [1-3] and [7-9], Add(4, 5) gives n 0 and m 1, so [1-3] becomes [1-5].
			for (n = 0; n < Items.Count && Items[n].last < first - 1; n++) ;
			if (n == Items.Count)
			{
				Items.Add(new IndexRange { first = first, last = last });
				return;
			}
			int m;
			// m stops after the last range starting at or before last + 1; ranges n to m - 1 all
			// merge into Items[n].
			for (m = n; m < Items.Count && Items[m].first <= last + 1; m++) ;
			// The new range ends before Items[n] without touching it.
			if (m == n)
			{
				Items.Insert(n, new IndexRange { first = first, last = last });
				return;
			}
			if (first < Items[n].first)
				Items[n].first = first;
			if (Items[m - 1].last > last)
				Items[n].last = Items[m - 1].last;
			else
				Items[n].last = last;
			for (m--; m > n; m--)
				Items.RemoveAt(m);
		}

		public long Count
		{
			get
			{
				long n = 0;
				foreach (var ir in Items)
					n += ir.last - ir.first + 1;
				return n;
			}
		}

		#region IndexRanges.Item[long Index]

		/// <summary>
		/// Example: with [1-3] and [7-9], index 4 skips three values and returns 8.
		/// </summary>
		public long this[long index]
		{
			get
			{
				for (int n = 0; n < Items.Count; n++)
				{
					var l = Items[n].last - Items[n].first + 1;
					if (index < l)
						return Items[n].first + index;
					index -= l;
				}
				throw new IndexOutOfRangeException();
			}
		}

		#endregion

		#region IndexRanges.Next (long Index)

		/// <summary>
		/// Example: with [1-3] and [7-9], Next(3) returns 7; past 9 it throws.
		/// </summary>
		public long Next(long index)
		{
			int n;
			for (n = 0; n < Items.Count && Items[n].last < (index + 1); n++) ; /* Find range that index is in or next to */
			if (n == Items.Count)
				throw new IndexOutOfRangeException();
			if (Items[n].first > (index + 1)) /* Not in this range, start next range */
				index = Items[n].first;
			else
				index++;
			return index;
		}

		#endregion

		private class IndexRange
		{
			public long first;
			public long last;
		}
		List<IndexRange> Items = new List<IndexRange>();
	}
}
