/*
 * Contract for objects that run their own teardown through DoDestroy.
 */
using UnityEngine;

public interface IDestroyable {
	void DoDestroy();
}
