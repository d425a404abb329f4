using UnityEngine;
using UnityEngine.UI;
using MEC;

public class V_UnitStatsPanel : MonoBehaviour, IRootLoaded {
	[SerializeField]
	private int maxSkillCount;
	private RectTransform rect;
	private VerticalLayoutGroup layoutGroup;
	private Vector2 originalPosition;
	private Vector2 centerPosition;
	// So the shadow doesn't overlap.
	private Vector2 centerPivot = new Vector2(0.5f, 0);

	private SubscriptionToken activeSub, passiveSub;
	private int activeCount, passiveCount, classSkillCount;
	private int prevCount;

	private void Awake() {
		rect = GetComponent<RectTransform>();
		layoutGroup = GetComponent<VerticalLayoutGroup>();
		originalPosition = rect.anchoredPosition;
		centerPosition = new Vector2(0, originalPosition.y);
	}

	public void OnRootLoaded(M_Root root) {
		BaseServices.Variables.GetVariable<M_Unit>("session.player.selected").Subscribe(OnSelected);
	}

	private void OnSelected(M_Unit unit) {
		// A null selection keeps the previous unit's subscriptions and layout.
		if(unit == null) return;
		classSkillCount = unit.classSkill == null ? 0 : 1;
		activeCount = unit.activeSkills?.Count ?? 0;
		passiveCount = unit.passiveSkills?.Count ?? 0;
		Render();

		activeSub.Unsubscribe();
		activeSub = unit.Get(M_Unit._activeSkills).Cast<ListObservable<M_ActiveSkill>>().SubscribeToCount(OnActiveCount);

		passiveSub.Unsubscribe();
		passiveSub = unit.Get(M_Unit._passiveSkills).Cast<ListObservable<M_PassiveSkill>>().SubscribeToCount(OnPassiveCount);
	}

	private void OnActiveCount(int count) {
		activeCount = count;
		Render();
	}

	private void OnPassiveCount(int count) {
		passiveCount = count;
		Render();
	}

	private void Render() {
		// Blocks from rendering the same count twice (don't want to compare unity's ridiculous Vector2 comparer)
		var currCount = activeCount + passiveCount + classSkillCount;
		// The layout only changes when the total count changes; prevCount starts at 0, so an empty
		// first unit renders nothing.
		if(currCount == prevCount) return;
		prevCount = currCount;
		// Edge case when anchored position was set next to window shadow.
		layoutGroup.padding.right = 0;

		if(currCount > maxSkillCount) {
			rect.anchorMin = rect.anchorMax = rect.pivot = centerPivot;
			rect.anchoredPosition = centerPosition;
			// MEC pauses when resizing a window. Bug is supposedly patched, but it seems to still be active. Yet, only in editor mode.
			MECUtils.Delay(() => {
				// Adds one pixel of padding when the centered width is odd, so a centered pivot
				// lands on a whole pixel.
				layoutGroup.padding.right = rect.sizeDelta.x % 2 == 1 ? 1 : 0;
			}, Segment.Update, null);
		} else {
			rect.anchorMin = rect.anchorMax = rect.pivot = Vector2.zero;
			rect.anchoredPosition = originalPosition;
		}
	}
}
