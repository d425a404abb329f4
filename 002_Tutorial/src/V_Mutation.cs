/*
 * Cell for one mutation that forwards navigation, press, release and interact calls to its
 * optional CButton, and supplies hover cursors. The pointer cursor appears only for a non-simple,
 * available mutation with positive cost. Reading the hover cursor also marks a simple mutation as
 * hovered once.
 */
using UnityEngine;

public class V_Mutation : MonoBehaviour, INavigable, IInteractable, IInteractor, IClickable, IHoverHandler, IClickHandler
{
	M_Mutation model;
	int index;

	[SerializeField] private CButton button;

	bool IClickHandler.OverridesUI => true;
	bool IClickable.ProvidesCursor => true;

	Cursor IClickable.OverCursor
	{
		get
		{
			if (model.simple && !model.hoveredOnce)
				model.Set<bool>(M_Mutation._hoveredOnce, true);

			return model.simple || !model.available || model.cost <= 0 ? Cursor.Default : Cursor.Pointer;
		}
	}

	Cursor IClickable.CapturedCursor => Cursor.Default;
	Cursor IClickable.OverLeftCursor => Cursor.Default;

	public void Init(M_Mutation model, int index)
	{
		// Re-initialising with the same model is ignored, including the index.
		if (this.model == model)
			return;

		this.model = model;
		this.index = index;
	}

	public void Upgrade()
	{
		// Index is the grid slot for upgradable cells; simple cells are given 0.
		Services.Session.UpgradeMutation(index);
	}

	public bool CanNavigateTo() => true;

	public void NavigateFrom()
	{
        button?.NavigateFrom();
	}

	public void NavigateTo()
	{
        button?.NavigateTo();
	}

    public void Press(IInteractable interactable)
    {
        button?.Press(interactable);
    }

    public void Release(IInteractable interactable)
    {
        button?.Release(interactable);
    }

    public void Interact(IInteractable interactable)
    {
        button?.Interact(interactable);
    }

	bool IHoverHandler.OnOver(IClickable clickable, InputState state)
	{
		// Hovering is always reported as handled, while the left, right and middle variants return
		// false.
		return true;
	}

	bool IHoverHandler.OnOverLeft(IClickable sender, InputState state) => false;

	bool IHoverHandler.OnOverRight(IClickable sender, InputState state) => false;	

	bool IHoverHandler.OnOverMiddle(IClickable sender, InputState state) => false;

	void IHoverHandler.OnEnter(IClickable sender, InputState state)
	{
		// Nothing
	}

	void IHoverHandler.OnExit(IClickable sender, InputState state)
	{
		// Nothing
	}
}
