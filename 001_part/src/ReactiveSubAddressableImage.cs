/*
 * Shows a sprite picked by name from an addressable sprite container, with the name built from a
 * string expression. A sprite name is the value wrapped in nameStart and nameEnd when either is
 * set, and the value alone otherwise. On the first value the container is loaded asynchronously.
 * Later values are drawn at once. currentValue tracks the newest requested value and renderedValue
 * tracks the last one drawn, so a load that finishes late draws only the newest value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using PribeTor;


public class ReactiveSubAddressableImage : MonoBehaviour, IReactiveRenderer
{
    // Serialized

    public string address;
    public AssetPackType packedInto;

    public string nameStart;
    public string nameEnd;
    /// <summary>
    /// True when nameStart or nameEnd holds text; it decides whether names are composed.
    /// </summary>
    private bool nameIsComposed;

    public bool useCache = true;
    /// <summary>
    /// Only the initial capacity of the cache; entries are never removed, so it grows with each new
    /// distinct value.
    /// </summary>
    public int cacheSize = 8;

    public Sprite defaultSprite;

    public string template;

    public StringStringDictionary vars;

    [SerializeField]
    private Image img;

    [SerializeField]
    private SpriteRenderer sr;

    // Normal

    private DSLStringEvaluator evaluator;
    private MultiAssetContainer<Sprite> ac;
    private string currentValue, renderedValue;

    Dictionary<string, string> cache;

    private void Awake()
    {
        if (img == null)
            img = GetComponent<Image>();
        if (sr == null)
            sr = GetComponent<SpriteRenderer>();

        nameIsComposed = !string.IsNullOrWhiteSpace(nameStart) || !string.IsNullOrWhiteSpace(nameEnd);
        // Caching is turned off when names are not composed, because the name then equals the
        // value.
        useCache = useCache && nameIsComposed;
        if (useCache)
            cache = new Dictionary<string, string>(cacheSize);
    }

    void Start()
    {
        if (!string.IsNullOrWhiteSpace(template))
        {
            if (vars != null && vars.Count > 0)
                template = PribeTor.DSLEvaluator.InterpolateTemplate(template, vars);
            evaluator = new DSLStringEvaluator(template, BaseServices.Variables);
            evaluator.Subscribe(Render);
            evaluator.Evaluate();
        }
    }

    public void Render(string value)
    {

        if (value == null)
        {
            // Both fields are reset so that repeating the earlier value after a null draws it
            // again.
            currentValue = renderedValue = null;
            SetSprite(null);
            return;
        }

        // A repeated value is skipped, including one still waiting on the load.
        if (value == currentValue)
            return;

        currentValue = value;

        // A missing container, or one whose asset is not loaded yet, goes through the async path.
        if (ac == null || ac.asset == null)
            _RenderAsync().Forget();
        else
            ActuallyRender(value);
    }

    async UniTaskVoid _RenderAsync()
    {
        if (ac == null)
            ac = MultiAssetContainer<Sprite>.Get(address, packedInto);
        await ac.LoadAsync();
        // Checked after the await because the object may have been destroyed while loading.
        if (gameObject == null) return;
        // The latest value is drawn, not the one that started the load, and nothing is drawn again
        // if an earlier load already showed it.
        if (renderedValue != currentValue)
            ActuallyRender(currentValue);
    }

    void ActuallyRender(string value)
    {
        // Set before the lookup so a pending async render sees this value as already drawn.
        renderedValue = value;

        if (value == null)
        {
            SetSprite(null);
            return;
        }
        string key = null;

        if (useCache)
        {
            // For example, nameStart "icon_", value "7" and nameEnd "_s" give "icon_7_s", which is
            // stored under "7".
            if (!cache.TryGetValue(value, out key))
            {
                key = string.Concat(nameStart, value, nameEnd);
                cache.Add(value, key);
            }
        }
        else
        {
            if (nameIsComposed)
                key = string.Concat(nameStart, value, nameEnd);
            else
                key = value;
        }

        // When the container has no sprite by that name, SetSprite gets null and shows the
        // fallback.
        Sprite sp = ac.Find(key);
        SetSprite(sp);
    }

    void SetSprite(Sprite sprite)
    {
        if (img != null)
        {
            // A null sprite shows defaultSprite, or hides the renderer when none is set.
            if (sprite == null)
            {
                if (defaultSprite == null)
                    img.enabled = false;
                else
                    img.sprite = defaultSprite;
                return;
            }
            // Re-enables a renderer that an earlier fallback may have hidden.
            img.sprite = sprite;
            img.enabled = true;
        }
        else if (sr != null)
        {
            if (sprite == null)
            {
                if (defaultSprite == null)
                    sr.enabled = false;
                else
                    sr.sprite = defaultSprite;
                return;
            }
            sr.sprite = sprite;
            sr.enabled = true;
        }
    }

    private void OnDestroy()
    {
        evaluator?.Unsubscribe(Render);
    }

    void IReactiveRenderer.SetVar(string name, string value) => vars[name] = value;
    string IReactiveRenderer.GetVar(string name) => vars[name];
}
