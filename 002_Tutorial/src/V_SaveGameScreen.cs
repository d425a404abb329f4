/*
 * OnSelect turns off the current keyboard device through the Input System and OnDeselect turns it
 * back on, so the two calls must pair up.
 */
using UnityEngine;
using TMPro;
using Cysharp.Threading.Tasks;
using UnityEngine.InputSystem;

public class V_SaveGameScreen : V_UIScreen
{
    public TextMeshProUGUI tmp;
    public Transform tTextArea;
    public Transform tEntries;
    public CButton entryPrefab;

    public void OnSelect()
    {
        InputSystem.DisableDevice(Keyboard.current);
    }

    public void OnDeselect()
    {
        InputSystem.EnableDevice(Keyboard.current);
    }
}
