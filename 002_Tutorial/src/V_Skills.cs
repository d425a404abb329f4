/*
 * Builds the selected player's active and passive skill slots from two session variables and links
 * them into one horizontal navigation chain. The chain runs from the class skill, through each
 * active slot in order and each passive slot in order, to the item slot. Awake finds the two
 * container children and Start subscribes to the variables. Each list change adds prefab instances
 * until the slot count matches the list, and counts only grow, so a shorter list leaves existing
 * slots in place.
 */
using UnityEngine;

public class V_Skills:MonoBehaviour
{
    public GameObject activeSkillPrefab, passiveSkillPrefab;
    public Navigable classSkillNavigable, itemNavigable;
    private Transform tActiveSkills, tPassiveSkills;
    /// <summary>
    /// Slots created so far. Before the increment, this is also the child index of the new slot and
    /// the id passed to SetReactiveIds.
    /// </summary>
    private int activeCount = 0, passiveCount = 0;
    private void Awake()
    {
        tActiveSkills = transform.Find("ActiveSkills");
        tPassiveSkills = transform.Find("PassiveSkills");
    }

    private void Start()
    {
        BaseServices.Variables.GetVariable<CList<M_ActiveSkill>>("session.player.selected.activeSkills").Subscribe(OnActiveSkills);
        BaseServices.Variables.GetVariable<CList<M_PassiveSkill>>("session.player.selected.passiveSkills").Subscribe(OnPassiveSkills);
    }

    private void OnActiveSkills(CList<M_ActiveSkill> list)
    {
        if (list == null)
            return;
        while(list.Count > activeCount)
            CreateActiveSkill();
    }

    private void OnPassiveSkills(CList<M_PassiveSkill> list)
    {
        if (list == null)
            return;
        while(list.Count > passiveCount)
            CreatePassiveSkill();
    }

    private void CreateActiveSkill()
    {
        var t = Instantiate(activeSkillPrefab, tActiveSkills).GetComponent<Transform>();
        t.SetReactiveIds(activeCount);
        activeCount++;
        var navigable = t.GetComponent<Navigable>();
        // The left neighbour is the previous active slot, or the class skill for the first one;
        // for example, the third active slot (activeCount now 3) links to child 1.
        var leftNavigable = (activeCount > 1) ?
            tActiveSkills.GetChild(activeCount - 2).GetComponent<Navigable>() : classSkillNavigable;
        // An active slot created after passives exist links right to passive child 0, so the chain
        // stays unbroken.
        var rightNavigable = (passiveCount > 0) ?
            tPassiveSkills.GetChild(0).GetComponent<Navigable>() : itemNavigable;
        navigable.left = leftNavigable;
        leftNavigable.right = navigable;
        navigable.right = rightNavigable;
        rightNavigable.left = navigable;
        navigable.up = classSkillNavigable.up;
    }

    private void CreatePassiveSkill()
    {
        var t = Instantiate(passiveSkillPrefab, tPassiveSkills).GetComponent<Transform>();
        t.SetReactiveIds(passiveCount);
        passiveCount++;
        var navigable = t.GetComponent<Navigable>();
        // The first passive links left to the last active slot, or to the class skill when there
        // are no active slots.
        var leftNavigable = (passiveCount > 1) ?
            tPassiveSkills.GetChild(passiveCount - 2).GetComponent<Navigable>() :
            (
                (activeCount > 0) ?
                    tActiveSkills.GetChild(activeCount - 1).GetComponent<Navigable>() :
                    classSkillNavigable
            );
        var rightNavigable = itemNavigable;
        navigable.left = leftNavigable;
        leftNavigable.right = navigable;
        navigable.right = rightNavigable;
        rightNavigable.left = navigable;
        // Every slot shares the class skill's up target.
        navigable.up = classSkillNavigable.up;
    }
}
