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

    /// <summary>
    /// Awake runs here when needed, so SetText works even when called before this object's own
    /// Awake. A null width falls back to maxWidth.
    /// </summary>
    public MEC.CoroutineHandle SetText(string text, float? width = null) {
        if(!initialized) {
            Awake();
        }
        return PrefWidthFinder.Instance.SetText(tmp, layout, text, width ?? maxWidth);
    }

    /// <summary>
    /// The overloads that take callbacks always use maxWidth.
    /// </summary>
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
}
