/*
 * Sets a label's text through PrefWidthFinder, so that its LayoutElement's preferred width fits
 * the text up to maxWidth. The overloads let a caller override the width or attach a follow-up
 * coroutine or Action, and each returns the measuring coroutine's handle.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TextSetter : MonoBehaviour {
    public float maxWidth = 200;
    private LayoutElement layout;
    private TextMeshProUGUI tmp;

    private bool initialized;

    public void Awake() {
        layout = GetComponent<LayoutElement>();
        tmp = GetComponent<TextMeshProUGUI>();
        initialized = true;
    }

    public MEC.CoroutineHandle SetText(string text, float? width = null) {
        // SetText may be called before Unity has run Awake, for example on an inactive object, so
        // the components are fetched on demand.
        if(!initialized) {
            Awake();
        }
        // A null width falls back to the serialized maxWidth.
        return PrefWidthFinder.Instance.SetText(tmp, layout, text, width ?? maxWidth);
    }

    public MEC.CoroutineHandle SetText(string text, System.Action afterSetTextDelegate) {
        if(!initialized) {
            Awake();
        }
        return PrefWidthFinder.Instance.SetText(tmp, layout, text, maxWidth, afterSetTextDelegate);
    }

    public MEC.CoroutineHandle SetText(string text, IEnumerator<float> afterSetTextCoroutine) {
        if(!initialized) {
            Awake();
        }
        return PrefWidthFinder.Instance.SetText(tmp, layout, text, maxWidth, afterSetTextCoroutine);
    }

    /// <summary>
    /// Sets the main text and each optional one, which shows only when set; the handle ends once
    /// every shown text is laid out.
    /// </summary>
    public static MEC.CoroutineHandle SetTexts(TextSetter main, string text, params (TextSetter setter, string text)[] optional) {
        // The main setter is always set, even with an empty text. Only optional setters with empty
        // text are hidden.
        var handles = new List<MEC.CoroutineHandle> { main.SetText(text) };
        foreach (var (setter, value) in optional) {
            var shown = !string.IsNullOrEmpty(value);
            setter.gameObject.SetActive(shown);
            if (shown)
                handles.Add(setter.SetText(value));
        }
        // When only one text was set, its handle is returned directly. Otherwise a coroutine waits
        // on each handle in turn and finishes once the last one is done.
        return handles.Count == 1 ? handles[0] : MEC.Timing.RunCoroutine(_WaitAll(handles));
    }

    static IEnumerator<float> _WaitAll(List<MEC.CoroutineHandle> handles) {
        for (var i = 0; i < handles.Count; i++)
            yield return MEC.Timing.WaitUntilDone(handles[i]);
    }
}
