/*
 * Renders the current dialog from the screen model: title, body and a pool of choice items that
 * grows when needed and is never shrunk. On each dialog change the texts are localised and filled
 * with model variables, and each choice is shown, numbered, linked for up/down navigation and made
 * navigable or not. The screen then stays not ready until the title setter calls back, which shows
 * and enables the dialog screen.
 */
using Cysharp.Threading.Tasks;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;

public class V_DialogScreen : V_UIScreen<M_DialogScreen>
{
    public TextSetter tmpTitle;
    public TextSetter tmpText;
    public GameObject choicePrefab;
    public Transform tChoices;

    /// <summary>
    /// Pool of choice items; slot i always holds choice i, and its V_DialogChoice num is set once,
    /// when the slot is created.
    /// </summary>
    private List<TextSetter> tmpChoices = new List<TextSetter>();

    protected override void OnAfterRootLoaded(M_Root root)
    {
        model.Get<M_Dialog>(M_DialogScreen._dialog).Subscribe(OnDialogChanged);
    }

    private void OnDialogChanged(M_Dialog dialog)
    {
        if (dialog == null)
            return;

        // Only the title's completion callback reveals the screen, so showing waits on the title
        // text.
        tmpTitle.SetText(TextUtils.HandleText(BaseServices.Language.Get(dialog.title), out var titlePV, model.variables), AfterTextSetter);

        // Let's save some time by considering that the text won't be changed after showing it
        tmpText.SetText(TextUtils.HandleText(BaseServices.Language.Get(dialog.text), out var textPV, model.variables));

        int i = 0;
        // Counts the hidden, disabled choices seen so far, so that visible choices are numbered
        // without gaps.
        int j = 0;

        for (; i < dialog.choices.Length; i++)
        {
            if (i >= tmpChoices.Count)
            {
                tmpChoices.Add(Instantiate(choicePrefab, tChoices).GetComponentInChildren<TextSetter>());

                tmpChoices[i].GetComponent<V_DialogChoice>().num = i;
            }

            Navigable n = tmpChoices[i].GetComponent<Navigable>();

            if (i == 0)
                navigator.SetDefault(n);

            // Neighbours wrap around the ends of the whole pool, so the first item's up is the
            // last pool item.
            if (tmpChoices.Count > 1)
            {
                Navigable nPast = i == 0 ? tmpChoices[tmpChoices.Count - 1].GetComponent<Navigable>() : tmpChoices[i - 1].GetComponent<Navigable>();
                Navigable nPost = i == tmpChoices.Count - 1 ? tmpChoices[0].GetComponent<Navigable>() : tmpChoices[i + 1].GetComponent<Navigable>();

                n.up = nPast;
                n.down = nPost;
                nPast.down = n;
                nPost.up = n;
            }
            else
            {
                n.up = n.down = null;
            }

            var enabled = dialog.enableds[i];
            var hidden = dialog.hiddens[i];

            // A choice is shown when it is enabled, or when it is disabled but not hidden; a
            // disabled visible choice appears but cannot be navigated to.
            tmpChoices[i].gameObject.SetActive(enabled || !hidden);

            if (enabled || !hidden)
                tmpChoices[i].SetText(TextUtils.HandleText(BaseServices.Language.Get(dialog.choices[i]), out var choicePV, model.variables, $"{i + 1 - j}. "));

            if (enabled)
                tmpChoices[i].GetComponent<CButton>().SetInteractable(InteractableBits.Navigate);
            else
            {
                tmpChoices[i].GetComponent<CButton>().ResetInteractable(InteractableBits.Navigate);

                if (hidden)
                    j++;
            }
        }

        // Pool items beyond this dialog's choices are hidden, not destroyed.
        for (; i < tmpChoices.Count; i++)
        {
            tmpChoices[i].gameObject.SetActive(false);
        }

        readyToshow = false;
    }

    private void AfterTextSetter()
    {
        readyToshow = true;

        // Once it's ready show it
        Services.UIScreens.ShowAndEnable("dialog");

        // Navigation
        navigator.NavigateTo(null);
    }

    protected override void OnBeforeDisabled()
    {
        // When we close it we are closing the dialog, no matter the choice
        if (Services.Navigator.currentCommand != "game-menu")
        {
            navigator.ResetCurrent();

            navigator.NavigateTo(null);
        }
    }
}
