/*
 * Supplies the generic reactive image with its Team sprites through the dict field.
 */
using UnityEngine;

public class	ReactiveImage_Team : ReactiveImageBase<Team> {
	public TeamSpriteDictionary dict;
	protected override TSpriteDictionary<Team> dictionary => dict;
}
