/// <summary>
/// Presses, releases and interacts with an interactable.
/// </summary>
public interface IInteractor {
	void Press(IInteractable interactable);

	void Release(IInteractable interactable);

	void Interact(IInteractable interactable);
}
