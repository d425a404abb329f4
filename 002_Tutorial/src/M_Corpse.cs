/*
 * Plain data for a corpse, with the view field excluded from JSON.
 */
using Newtonsoft.Json;
using UnityEngine;

public class M_Corpse : Model
{
	[JsonIgnore]
	public V_Corpse view;

	public Vector3 pos;
	public string prefabName;
	public string clipName;
	public bool flip;
}
