/*
 * View for a chain linking several units. It orders model.units into a path, places a base marker
 * on each unit (a monk variant for Monk units) and a ribbon between consecutive units, and keeps
 * them on the units every LateUpdate. The templates are the first entry of each list; further
 * copies are instantiated on demand and kept for later inits, and surplus ones are hidden.
 */
using System.Collections.Generic;
using UnityEngine;

public class V_SpiritLink : PrefabEffect<M_SpiritLinkEffect>
{
    public GameObject baseTemplate;
    public GameObject baseMonkTemplate;
    public GameObject ribbonTemplate;

    // Filled in each new instantiation
    List<GameObject> baseList = new List<GameObject>();
    List<GameObject> baseMonkList = new List<GameObject>();
    /// <summary>
    /// Ribbon i - 1 joins unit i - 1 to unit i, so a chain uses one ribbon fewer than it has units.
    /// </summary>
    List<GameObject> ribbonList = new List<GameObject>();
    /// <summary>
    /// Renderers are cached in step with ribbonList, so PlaceRibbon can resize ribbons without
    /// looking components up each frame.
    /// </summary>
    List<SpriteRenderer> ribbonSRList = new List<SpriteRenderer>();

    #region Control flow
    protected override void OnAwake()
    {
        base.OnAwake();
        baseList.Add(baseTemplate);
        baseMonkList.Add(baseMonkTemplate);
        ribbonList.Add(ribbonTemplate);
        ribbonSRList.Add(ribbonTemplate.GetComponent<SpriteRenderer>());
    }

    protected override void OnInit()
    {
        base.OnInit();

        // Sort replaces model.units, so all the index-based placement below follows the new order.
        Sort();

        int max = model.units.Count;
        int i = 0;
        for (; i < max; i++)
        {
            if (i >= baseList.Count)
            {
                // Base and monk markers are added together, so both lists always have the same
                // length.
                var look = Instantiate(baseTemplate, transform);
                baseList.Add(look);
                look = Instantiate(baseMonkTemplate, transform);
                baseMonkList.Add(look);
            }

            if (i > ribbonList.Count)
            {
                var look = Instantiate(ribbonTemplate, transform);
                ribbonList.Add(look);
                ribbonSRList.Add(look.GetComponent<SpriteRenderer>());
            }

            // Both markers sit on the unit and only one is shown, chosen by the unit's class.
            bool isMonk = (model.units[i].classValue == Class.Monk);

            baseList[i].SetActive(!isMonk);
            baseMonkList[i].SetActive(isMonk);

            baseList[i].transform.position = model.units[i].view.tr.position;

            baseMonkList[i].transform.position = model.units[i].view.tr.position;

            if (i > 0)
            {
                ribbonList[i - 1].SetActive(true);
            }
        }

        // Markers, and the ribbons leading to them, left over from a longer earlier chain are
        // hidden.
        for(; i < baseList.Count; i++)
        {
            baseList[i].SetActive(false);
            baseMonkList[i].SetActive(false);
            ribbonList[i - 1].SetActive(false);
        }
    }
    #endregion

    /// <summary>
    /// Builds a path by taking the first unit, then repeatedly re-sorting the rest with C_CSGroup's
    /// distance comparison around the last unit taken and taking the new first one. It then rotates
    /// the list so it starts just after the largest gap between neighbours, with the gap from last
    /// back to first included, leaving that gap unlinked.
    /// </summary>
    void Sort()
    {
        List<M_Unit> newList = ListPool<M_Unit>.Claim(model.units.Count);

        while (model.units.Count > 0)
        {
            M_Unit unit = model.units[0];
            model.units.RemoveAt(0);
            newList.Add(unit);

            // refPos is static state read by distanceComparison, so it must be set before each
            // Sort call.
            C_CSGroup<M_CSGroup>.refPos = unit.view.tr.position;
            model.units.Sort(C_CSGroup<M_CSGroup>.distanceComparison);
        }

        int longestDistToPrevIndex = 0;
        float longestDist = float.NegativeInfinity;

        for (int i = 0; i < newList.Count; i++)
        {
            float dist;
            if (i == 0)
            {
                // Index 0 measures the wrap-around gap to the last unit, treating the order as a
                // loop.
                dist = DistanceUtils.Distance(newList[i], newList[newList.Count - 1]);
            }
            else
            {
                dist = DistanceUtils.Distance(newList[i], newList[i - 1]);
            }

            if (dist > longestDist)
            {
                longestDist = dist;
                longestDistToPrevIndex = i;
            }
        }

        // Example: order A, B, C, D with the largest gap between B and C gives index 2. Two
        // rotations yield C, D, A, B, so B to C becomes the open end of the chain.
        for (int i = 0; i < longestDistToPrevIndex; i++)
        {
            var unit = newList[0];
            newList.RemoveAt(0);
            newList.Add(unit);
        }

        // Release old list
        ListPool<M_Unit>.Release(model.units);
        // model.units now holds the list claimed from ListPool at the start of Sort.
        model.units = newList;
    }

    private void LateUpdate()
    {
        for (int i = 0; i < model.units.Count; i++)
        {
            var unit = model.units[i];

            // Dead or hidden units have their base marker hidden; positions are still updated
            // below.
            if (unit.dead || unit.hidden)
            {
                baseList[i].SetActive(false);
            }

            baseList[i].transform.position = unit.view.tr.position;

            baseMonkList[i].transform.position = unit.view.tr.position;

            if (i > 0)
            {
                PlaceRibbon(i);
            }
        }
    }

    private void PlaceRibbon(int i)
    {
        // The ribbon is anchored at the previous unit, rotated toward the current one, and
        // stretched to the distance between them.
        Vector2 start = model.units[i - 1].view.tr.position;
        Vector2 end = model.units[i].view.tr.position;

        float distance = Vector2.Distance(start, end);
        Vector2 diff = end - start;
        // Example: a difference of (1, 1) gives 45 degrees and a length of about 1.41.
        float angleInDegree = Mathf.Atan2(diff.y, diff.x) * 180 / Mathf.PI;

        ribbonList[i - 1].transform.position = start;
        ribbonList[i - 1].transform.rotation = Quaternion.Euler(0, 0, angleInDegree);
        ribbonSRList[i - 1].size = new Vector2(distance, ribbonSRList[i - 1].size.y);
    }

}
