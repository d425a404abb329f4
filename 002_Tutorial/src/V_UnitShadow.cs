/*
 * Shows a unit's shadow and selection marker, and hides the shadow while the unit is dead or
 * hidden. Init binds to a model's Dead, Hidden and Unrendered traits and drops any earlier
 * subscriptions first, so the object can be reused for another unit. It also recolors the
 * selection marker for enemy units. Select and Deselect switch between the focused and the default
 * shadow sprite.
 */
using UnityEngine;
using System;

public class V_UnitShadow : MonoBehaviour {
	[SerializeField]
	private Sprite focusedSprite;
	private Sprite defaultSprite;

	private SpriteRenderer sr;
	private SpriteRenderer srSelection;
	private PaletteSwap swap;

	public bool IsSelected => selection.activeSelf;

	private SubscriptionToken<Traits> deadSub;
	private SubscriptionToken<Traits> hiddenSub;
	private SubscriptionToken<Traits> unrenderedSub;
	/// <summary>
	/// Created once in Awake, so every subscription reuses the same delegate objects.
	/// </summary>
	private Action<bool> onDeathDelegate;
	private Action<bool> onHiddenDelegate;
	private GameObject selection;

	private M_Unit model;
	private bool dead;
	private bool hidden;
	
	private void Awake() {
		onDeathDelegate = OnDeath;
		onHiddenDelegate = OnHidden;
		sr = GetComponent<SpriteRenderer>();
		defaultSprite = sr.sprite;
		selection = transform.Find("Selection").gameObject;
		srSelection = selection.GetComponent<SpriteRenderer>();
		swap = selection.GetComponent<PaletteSwap>();
		swap.Awake();
	}

	public void Init(V_Unit view, bool visible = true) {
		model = view.model;
		deadSub.Unsubscribe();
		deadSub = model.Get(M_Unit._traits).Cast<EnumObservable<Traits>>().Subscribe(Traits.Dead, onDeathDelegate);
		hiddenSub.Unsubscribe();
		hiddenSub = model.Get(M_Unit._traits).Cast<EnumObservable<Traits>>().Subscribe(Traits.Hidden, onHiddenDelegate);
		unrenderedSub.Unsubscribe();
		unrenderedSub = model.Get(M_Unit._traits).Cast<EnumObservable<Traits>>().Subscribe(Traits.Unrendered, hidden => {
			// The shadow sprite is drawn only when the unit is rendered and visible; the selection
			// marker only needs the unit to be rendered.
			sr.enabled = !hidden & visible;
			srSelection.enabled = !hidden;
		});

		if(model.teamIdentity == Team.Enemy) swap.Swap();
		else swap.Unswap();

		// Applies the model's current dead and hidden state right away; afterwards visible sets
		// whether the renderer is enabled.
		OnDeath(model.dead);
		OnHidden(model.hidden);
		sr.enabled = visible;
	}

	private void OnDeath(bool _dead) {
		dead = _dead;

		// While a unit that is not yet a corpse is despawning, Dead does not hide the shadow. The
		// subscription moves to the Corpse trait, so the shadow disappears only when the unit
		// becomes a corpse.
		if(EnumExtensions.Has(model.traits, Traits.DeSpawning) && !model.corpse) {
			// Compensation for V_Unit.DeSpawning instantly setting dead = true (getting rid of the shadow).
			dead = _dead = false;
			deadSub.Unsubscribe();
			deadSub = model.Get(M_Unit._traits).Cast<EnumObservable<Traits>>().Subscribe(Traits.Corpse, onDeathDelegate);
		}

		// Active only when the unit is neither dead nor hidden; OnHidden applies the same rule.
		gameObject.SetActive(!_dead && !hidden);
	}

	private void OnHidden(bool _hidden) {
		hidden = _hidden;
		gameObject.SetActive(!_hidden && !dead);
	}

	public void Select() {
		sr.sprite = focusedSprite;
		selection.SetActive(true);
	}

	public void Deselect() {
		sr.sprite = defaultSprite;
		selection.SetActive(false);
	}
}
