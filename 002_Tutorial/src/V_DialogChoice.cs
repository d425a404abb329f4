using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One choice row of the dialog screen: clicking its button (or interacting with it through the
/// navigator, which clicks the CButton) chooses the choice with index num.
/// </summary>
public class V_DialogChoice : MonoBehaviour
{
    /// <summary>
    /// The index in the dialog's choices, set by V_DialogScreen when the row is created.
    /// </summary>
    public int num;

    private void Awake()
    {
        GetComponent<Button>().onClick.AddListener(Choose);
    }

    private void Choose()
    {
        Services.Dialogs.Choose(num);
    }
}
