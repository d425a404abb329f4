/*
 * Effect view that shows the model's text in a TextMeshPro child. OnAwake puts the child mesh
 * renderer on the HealthBars sorting layer at order 1000, and OnInit copies in the text.
 */
using TMPro;
using UnityEngine;

public class V_TextBadge : PrefabEffect<M_TextBadgeEffect>
{
    private TextMeshPro tmp;

    #region Control flow
    protected override void OnAwake()
    {
        base.OnAwake();
        tmp = GetComponentInChildren<TextMeshPro>();
        GetComponentInChildren<MeshRenderer>().sortingLayerName = "HealthBars";
        GetComponentInChildren<MeshRenderer>().sortingOrder = 1000;
    }

    protected override void OnInit()
    {
        base.OnInit();
        tmp.text = model.text;
    }
    #endregion
}
