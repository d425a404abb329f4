/*
 * Picks elements at random with odds proportional to weights from a caller-supplied function. Each
 * entry keeps its weight and the running sum through it, so it covers the slice (csum - weight,
 * csum] of [0, totalSum]; GetRandomElement draws a point there and binary-searches for the
 * covering entry. Recalculate redoes weights and sums in place when they change.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class WeightedList<T> {
	struct WeightedEntity {
		public T element;
		public float weight;
		public float csum;
	}

	float totalSum = 0;
	WeightedEntity[] elements;

	public WeightedList(T[] list, Func<T, float> GetWeight) {
		elements = new WeightedEntity[list.Length];
		for(int i = 0; i < list.Length; i++) {
			var w = GetWeight(list[i]);
			totalSum += w;
			elements[i].csum = totalSum;
			elements[i].weight = w;
			elements[i].element = list[i];
		}
	}

	public WeightedList(List<T> list, Func<T, float> GetWeight) {
		elements = new WeightedEntity[list.Count];
		for(int i = 0; i < list.Count; i++) {
			var w = GetWeight(list[i]);
			totalSum += w;
			elements[i].csum = totalSum;
			elements[i].weight = w;
			elements[i].element = list[i];
		}
	}

	/// <summary>
	/// count sizes the array and must be at least the number of items enumerated.
	/// </summary>
	public WeightedList(IEnumerable<T> list, int count, Func<T, float> GetWeight) {
		elements = new WeightedEntity[count];
		int i = 0;
		foreach(var element in list) {
			var w = GetWeight(element);
			totalSum += w;
			elements[i].csum = totalSum;
			elements[i].weight = w;
			elements[i].element = element;
			i++;
		}
	}

	public WeightedList(IEnumerable<T> list, Func<T, float> GetWeight) {
		List<WeightedEntity> elementsList = new List<WeightedEntity>();
		foreach(var element in list) {
			var w = GetWeight(element);
			totalSum += w;
			var entity = new WeightedEntity() {
				element = element,
				csum = totalSum,
				weight = w
			};
			elementsList.Add(entity);
		}
		elements = elementsList.ToArray();
	}

	public void Recalculate(Func<T, float> GetWeight) {
		totalSum = 0;
		for(int i = 0; i < elements.Length; i++) {
			var w = GetWeight(elements[i].element);
			totalSum += w;
			elements[i].csum = totalSum;
			elements[i].weight = w;
		}
	}

	/// <summary>
	/// E.g. weights 1 and 3 give csums 1 and 4; a draw of 2.5 passes entry 0 (1 &lt; 2.5) and lands
	/// in entry 1 since 4 - 3 ≤ 2.5, a 75% chance. At least one element is required.
	/// </summary>
	public T GetRandomElement() {
		float rand = UnityEngine.Random.value * totalSum;
		int first = 0;
		int last = elements.Length - 1;
		int mid = 0;
		while(last >= first) {
			mid = (first + last) / 2;
			if(elements[mid].csum < rand) {
				first = mid + 1;

			} else if(elements[mid].csum - elements[mid].weight <= rand) {
				break;
			} else {
				last = mid - 1;
			}
		}
		return elements[mid].element;
	}
}
