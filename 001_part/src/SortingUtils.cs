/*
 * In-place insertion sort and a selection-based partial sort over any IList, both ordered by a
 * Comparison delegate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
public static class SortingUtils {
	public static void InsertionSort<T>(this IList<T> list, Comparison<T> comparison) {
		int count = list.Count;
		for(int j = 1; j < count; j++) {
			T key = list[j];
			int i = j - 1;
			// Shifting only while strictly greater keeps equal elements in their original order.
			for(; i >= 0 && comparison(list[i], key) > 0; i--) {
				list[i + 1] = list[i];
			}
			list[i + 1] = key;
		}
	}

	public static List<T> PartialSort<T>(this IList<T> list, int count, Comparison<T> comparison) {
		int len = list.Count;
		if(len < count) {
			throw new Exception(string.Format("PartialSort can't provide {0} elements from list of length {1}", count, len));
		}
		List<T> results = ListPool<T>.Claim(count);
		HashSet<int> visited = HashSetPool<int>.Claim();
		// Each round scans the whole list for the least unvisited element, earliest index on ties,
		// so results come out ascending after count × length comparisons.
		for(int i = 0; i < count; i++) {
			T val = default(T);
			int valI = -1;
			for(int j = 0; j < len; j++) {
				if(valI == -1 || comparison(list[j], val) < 0) {
					if(!visited.Contains(j)) {
						val = list[j];
						valI = j;
					}
				}
 			}
			results.Add(val);
			visited.Add(valI);
		}
		HashSetPool.Release(visited);
		return results;
	}
}
