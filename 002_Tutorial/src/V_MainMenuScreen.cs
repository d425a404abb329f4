/*
 * Toggles click interactability on every listed button: cleared just before the screen is
 * disabled, set again just after it is enabled, each after the base handling.
 */
using UnityEngine;

public class V_MainMenuScreen : V_UIScreen
{
    [SerializeField] private CButton[] allButtons;

    protected override void OnBeforeDisabled()
    {
        base.OnBeforeDisabled();

        for (int i = 0; i < allButtons.Length; ++i)
        {
            allButtons[i].ResetInteractable(InteractableBits.Click);
        }
    }

    protected override void OnAfterEnabled()
    {
        base.OnAfterEnabled();

        for (int i = 0; i < allButtons.Length; ++i)
        {
            allButtons[i].SetInteractable(InteractableBits.Click);
        }
    }
}
