/*
 * Exposes a component's transform and game object; a MonoBehaviour declaring it needs no extra
 * code, since its inherited properties match.
 */
using UnityEngine;

public interface IMonoBehaviour {
	Transform transform { get; }
	GameObject gameObject { get; }
}
