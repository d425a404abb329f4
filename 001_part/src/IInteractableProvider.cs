/*
 * Sets or clears interaction sources, each call taking an InteractableBits mask that may combine
 * several flags.
 */
using UnityEngine;

public interface IInteractableProvider {
	void SetInteractable(InteractableBits value);
	void ResetInteractable(InteractableBits value);
}
