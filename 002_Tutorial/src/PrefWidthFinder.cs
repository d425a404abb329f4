/*
 * Measures how wide a piece of text would render, using a hidden, pooled TextMeshPro clone that
 * copies the target's font and spacing. At end of frame it writes the rounded-up rendered width to
 * the target LayoutElement's preferredWidth, sets the target's text, and returns the clone to the
 * pool. The measuring canvas stays enabled while any measurement is pending. The overloads that
 * take a coroutine or an Action append it to run after the text is set.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using System;
using MEC;

public class PrefWidthFinder : MonoBehaviour {
    /// <summary>
    /// The pool of clones. It starts with the child template itself, and more clones are
    /// instantiated from the template when the pool is empty.
    /// </summary>
    private Stack<TextMeshProUGUI> stack = new Stack<TextMeshProUGUI>();

    public static PrefWidthFinder Instance { get; private set; }

    private GameObject template;
    private Canvas canvas;
    /// <summary>
    /// The number of measurements in flight. When it drops back to zero, the canvas is disabled
    /// again.
    /// </summary>
    private int count;

    private void Awake() {
        Instance = this;

        canvas = GetComponent<Canvas>();
        canvas.enabled = false;

        TextMeshProUGUI tmp = GetComponentInChildren<TextMeshProUGUI>();
        template = tmp.gameObject;
        stack.Push(tmp);
    }

    public CoroutineHandle SetText(TextMeshProUGUI tmp, LayoutElement layout, string text, float maxWidth) {
        TextMeshProUGUI clone = Prepare(tmp, layout, text, maxWidth);
        // The coroutine runs in the EndOfFrame segment, so the rendered size is read after the
        // frame in which the clone's text was set.
        return Timing.RunCoroutine(_SetText(clone, tmp, layout, text), Segment.EndOfFrame);
    }

    public CoroutineHandle SetText(TextMeshProUGUI tmp, LayoutElement layout, string text, float maxWidth, IEnumerator<float> afterSetTextCoroutine) {
        TextMeshProUGUI clone = Prepare(tmp, layout, text, maxWidth);
        return Timing.RunCoroutine(_SetText(clone, tmp, layout, text).Append(afterSetTextCoroutine), Segment.EndOfFrame);
    }

    public CoroutineHandle SetText(TextMeshProUGUI tmp, LayoutElement layout, string text, float maxWidth, Action afterSetTextDelegate) {
        TextMeshProUGUI clone = Prepare(tmp, layout, text, maxWidth);
        return Timing.RunCoroutine(_SetText(clone, tmp, layout, text).Append(afterSetTextDelegate), Segment.EndOfFrame);
    }

    private TextMeshProUGUI Prepare(TextMeshProUGUI tmp, LayoutElement layout, string text, float maxWidth) {
        count++;

        canvas.enabled = true;

        TextMeshProUGUI clone;
        if(stack.Count > 0) {
            clone = stack.Pop();
        } else {
            clone = Instantiate(template, this.transform).GetComponent<TextMeshProUGUI>();
        }

        // The width is set to maxWidth so the text wraps there; the measured width can come out
        // smaller.
        clone.GetComponent<RectTransform>().sizeDelta = new Vector2(maxWidth, 10);
        clone.font = tmp.font;
        clone.fontSize = tmp.fontSize;
        clone.characterSpacing = tmp.characterSpacing;
        clone.lineSpacing = tmp.lineSpacing;
        clone.wordSpacing = tmp.wordSpacing;
        clone.paragraphSpacing = tmp.paragraphSpacing;
        clone.text = text;

        return clone;
    }

    private IEnumerator<float> _SetText(TextMeshProUGUI temp, TextMeshProUGUI tmp, LayoutElement layout, string text) {
        // Rounded up, so for example a rendered width of 123.4 becomes a preferredWidth of 124.
        layout.preferredWidth = Mathf.Ceil(temp.GetRenderedValues().x);
        tmp.text = text;

        // The clone keeps its text until it is reused by the next Prepare.
        stack.Push(temp);

        count--;

        if(count == 0) {
            canvas.enabled = false;
        }

        yield break;
    }
}
