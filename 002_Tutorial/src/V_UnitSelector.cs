/*
 * Keeps a unit's click shape matched to its current sprite and facing, and handles clicks and
 * drops on the unit. Outside the dungeon a polygon collider is used, and Update rebuilds its paths
 * whenever the sprite or the flip changes. Those paths and their mirrored copies are cached per
 * sprite in statics shared by all units. In the dungeon a box collider is used instead. Init
 * subscribes to the model's Corpse trait and applies the current stage.
 */
using System.Collections.Generic;
using UnityEngine;

public class V_UnitSelector : Clickable {
	private V_Unit view;
	private PolygonCollider2D polygonCollider;
	private BoxCollider2D boxCollider;
	private SpriteRenderer sr;
	/// <summary>
	/// Shared by every selector: one generated outline per sprite, with its mirror image stored in
	/// flippedPaths.
	/// </summary>
	private static Dictionary<Sprite, List<Vector2[]>> paths = new Dictionary<Sprite, List<Vector2[]>>();
	private static Dictionary<Sprite, List<Vector2[]>> flippedPaths = new Dictionary<Sprite, List<Vector2[]>>();

	private M_Session session;
	private Sprite sprite;
	private bool lastFlip;
	private bool corpse;
	/// <summary>
	/// Static, so every selector reads the stage most recently passed to any OnStageChange.
	/// </summary>
	private static SessionStage stage;

	private void Awake() {
		view = GetComponentInParent<V_Unit>();
		sr = view.GetComponent<SpriteRenderer>();
		polygonCollider = GetComponent<PolygonCollider2D>();
		boxCollider = GetComponent<BoxCollider2D>();
	}

	private void Start() {
		BaseServices.Variables.GetVariable<SessionStage>("session.stage").Subscribe(OnStageChange);
	}

	public void Init() {
		session = Global.Root.session;
		view.model.Get(M_Unit._traits).Cast<EnumObservable<Traits>>().Subscribe(Traits.Corpse, OnDeath);
		corpse = false;
		OnStageChange(session.stage);
	}

	private void Update() {
		if(corpse || stage == SessionStage.Dungeon) return;
		var current = sr.sprite;
		var flip = view.animator.flip;
		// Skips the rebuild when nothing has changed or no sprite is shown.
		if((current == sprite && flip == lastFlip) || current == null) return;
		sprite = current;
		lastFlip = flip;
		paths.TryGetValue(current, out var list);
		List<Vector2[]> flipped = null;

		if(list == null) {
			// Creation is expensive, cache in a static.
			list = new List<Vector2[]>();
			flipped = new List<Vector2[]>();

			// CreateCollider only adds the paths created to the list. We want to cache the inital ones.
			CreateCollider(list, flipped);
			paths.Add(current, list);
			flippedPaths.Add(current, flipped);
		} else {
			flipped = flippedPaths[current];
		}

		// Somehow it keeps flippling back to the original when called. It's not a draw thing since the flipX is early in the code.
		// Planning to flip the path instead by maintaining two versions.
		if(view.animator.flip) list = flipped;

		polygonCollider.pathCount = list.Count;

		for(int i = 0; i < list.Count; i++) {
			polygonCollider.SetPath(i, list[i]);
		}
	}

	private void CreateCollider(List<Vector2[]> list, List<Vector2[]> flippedList) {
		PolygonCollider2D clone = null;
		// Unity fills a new PolygonCollider2D on the view's object with the outline of its sprite.
		// The paths are copied, and then the temporary component is destroyed.
		clone = view.gameObject.AddComponent<PolygonCollider2D>();

		for(int i = 0; i < clone.pathCount; i++) {
			var path = clone.GetPath(i);
			list.Add(path);
			flippedList.Add(FlipPath(path));
		}

		Destroy(clone);
	}

	/// <summary>
	/// Mirrors each point across the vertical axis, so (2, 1) becomes (-2, 1).
	/// </summary>
	private Vector2[] FlipPath(Vector2[] path) {
		var flippedPath = new Vector2[path.Length];

		for(int i = 0; i < path.Length; i++) {
			flippedPath[i] = new Vector2(-path[i].x, path[i].y);
		}

		return flippedPath;
	}

	private void OnStageChange(SessionStage _stage) {
		if(view == null || corpse) return;
		stage = _stage;
		// The dungeon uses the box collider and every other stage uses the polygon collider.
		boxCollider.enabled = _stage == SessionStage.Dungeon;
		polygonCollider.enabled = !(_stage == SessionStage.Dungeon);
	}

	private void OnDeath(bool _dead) {
		corpse = _dead;
		polygonCollider.enabled = !_dead;
	}

	/// <summary>
	/// Drops count only in the dungeon, on a living unit that is not marked for sacrifice. An item
	/// is given and a shop item is bought and given; returning false leaves the drop to other
	/// handlers.
	/// </summary>
	public override bool OnLeftDrop(InputState state) {
		if(session.stage != SessionStage.Dungeon || corpse || view.model.toBeSacrificed) return false;

		if(state.captured is V_Item item) {
			var itemGiven = Services.Items.GiveItem(item.item, view.model);
			item.OnLeftDragEnd(itemGiven);
		} else if(state.captured is V_ShopItem shopItem) {
			shopItem.BuyAndGive(view.model);
		} else {
			return false;
		}

		return true;
	}

	public override bool OnLeftDown(InputState state) => session.stage == SessionStage.Dungeon || corpse ? false : true;

	public override bool OnLeftClick(InputState state) {
		// A unit can only be selected outside the dungeon and before-fight stages, and only while
		// it is not a corpse.
		if(session == null || session.stage == SessionStage.Dungeon || session.stage == SessionStage.BeforeFight || corpse) {
			return false;
		}

		session.player.controller.Select(view.model);
		return true;
	}
}
