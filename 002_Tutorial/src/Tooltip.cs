/*
 * Shows a shared tooltip screen when this object is hovered. The content is an M_Tooltip, which
 * comes from one of three places: a DSL template evaluated into Attach, localized text fetched by
 * key, or an external Attach call. Hovering starts a singleton coroutine that waits `wait` seconds
 * for mouse input and then calls Show. Show writes the tooltip into the screen model and turns on
 * the "tooltip" screen. While the tooltip is active, pointer moves update the model's position. It
 * hides on exit, when the pointer is captured, or on Activate(false).
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class Tooltip : Clickable, IRootLoaded, IActivatable, IReactiveRenderer {
    public float wait = 0.4f;
    public TooltipPosition relativePosition;
    public bool useTemplate;
    public bool useLocalizationKey;
    public string template;
    public StringStringDictionary vars;
    public string key;

    private bool _enabled = true;

    private bool hovered;
    private bool active;

    private MEC.CoroutineHandle handle;
    private M_TooltipScreen model;
    private M_Tooltip tooltip;
    private SubscriptionToken token;

    DSLEvaluator<M_Tooltip> evaluator;
    private Camera mainCamera;

    private bool _showKey() {
        return !useTemplate && useLocalizationKey;
    }

    public void Attach(M_Tooltip _tooltip) {
        if(_tooltip == null) {
            return;
        }

        // The previous dirty subscription is dropped, so only the latest attached tooltip
        // re-renders.
        token.Unsubscribe();

        token = _tooltip.Get<bool>(M_Tooltip._dirty).Subscribe(_ => {
            Render(_tooltip);
        });
        Render(_tooltip);
    }

    /// <summary>
    /// Stores the content, and if the tooltip is currently showing, pushes it straight to the
    /// screen.
    /// </summary>
    private void Render(M_Tooltip _tooltip) {
        tooltip = _tooltip;

        if(active) {
            Show();
        }
    }

    private void Awake() {
        // Template mode takes precedence over key mode.
        if(useTemplate) {
            useLocalizationKey = false;
        }
    }

    private void Start() {
        mainCamera = MainCamera.Instance.camera;

        // The model is read here only if the screens already exist; otherwise OnRootLoaded sets
        // it.
        if(Global.Root != null && Global.Root.uiScreens.Count > 0) {
            model = (M_TooltipScreen)Global.Root.uiScreens["tooltip"];
        }

        if(useTemplate && !string.IsNullOrWhiteSpace(template)) {
            if(vars != null && vars.Count > 0) {
                template = DSLEvaluator.InterpolateTemplate(template, vars);
            }
            
            evaluator = new DSLEvaluator<M_Tooltip>(template, BaseServices.Variables);
            evaluator.Subscribe(Attach);
            evaluator.Evaluate();
        } else if(useLocalizationKey && tooltip == null) {
            Attach(new M_Tooltip());
        }
    }

    public void OnRootLoaded(M_Root root) {
        model = (M_TooltipScreen)root.uiScreens["tooltip"];

        if(useLocalizationKey) {
            if(tooltip == null) {
                Attach(new M_Tooltip());
            }
            tooltip.text = TextUtils.HandleText(BaseServices.Language.Get(key), out _);
            tooltip.Set<bool>(M_Tooltip._dirty, true);

            // Each language change re-fetches the localized text and marks the tooltip dirty so it
            // re-renders.
            BaseServices.Language.Subscribe(iso => {
                tooltip.text = TextUtils.HandleText(BaseServices.Language.Get(key), out _);
                tooltip.Set<bool>(M_Tooltip._dirty, true);
            });
        }
    }

    public override bool OnOver(InputState state) {
        if(!_enabled) {
            return false;
        }

        // Only the first over event of a hover starts the delay. Overwrite cancels any earlier
        // pending _Show.
        if(!hovered) {
            hovered = true;
            handle = MEC.Timing.RunCoroutineSingleton(_Show(), handle, MEC.Segment.RealtimeUpdate, MEC.SingletonBehavior.Overwrite);
        }

        if(active) {
            Vector2 pos = state.viewportMousePos;
            // The position is written only when it changed, so an unmoved pointer triggers no
            // model update.
            if(pos != model.position) {
                model.Set<Vector2>(M_TooltipScreen._position, pos);
            }
        }

        // The tooltip always returns false, whatever the hover state.
        return false;
    }

    public override bool OnOverLeft(InputState state) {
        // A captured pointer hides the tooltip instead of hovering.
        if(state.captured != null) {
            Hide();
            return false;
        }

        return OnOver(state);
    }

    public override bool OnOverRight(InputState state) {
        if(state.captured != null) {
            Hide();
            return false;
        }

        return OnOver(state);
    }

    public override bool OnOverMiddle(InputState state) {
        if(state.captured != null) {
            Hide();
            return false;
        }

        return OnOver(state);
    }

    public override bool OverridesUI { get { return true; }}

    public override void OnExit(InputState state) {
        Hide();
    }

    public void Help(bool on) {
        // & evaluates both operands; the tooltip shows only when nothing is captured and on is
        // true, and hides in every other case.
        if(MouseInput.state.captured == null & on) {
            OnOver(MouseInput.state);
        } else {
            Hide();
        }
    }

    private void Hide() {
        // The screen is turned off only if this tooltip was the one hovered. active is cleared in
        // any case.
        if(hovered) {
            hovered = false;
            Services.UIScreens.Off("tooltip");
        }

        active = false;
    }

    private IEnumerator<float> _Show() {
        // The delay applies only to the mouse; with other devices the tooltip shows at once.
        if(MouseInput.state.device == Device.Mouse) {
            yield return MEC.Timing.WaitForSeconds(wait);
        }

        // The hover may have ended during the wait, in which case nothing is shown.
        if(!hovered) {
            yield break;
        }

        if(tooltip != null) {
            Show();
        }

        yield break;
    }

    private void Show() {
        // A disposed tooltip is not shown, and active stays unchanged.
        if(tooltip.disposed) {
            return;
        }

        active = true;

        model.relativePosition = relativePosition;
        model.tooltip = tooltip;
        model.Set<bool>(M_TooltipScreen._dirty, true);

        // Without a mouse, the pointer position is set to this object's viewport point. OnOver
        // then writes it to the model, which works because active is already true.
        if(MouseInput.state.device != Device.Mouse) {
            MouseInput.state.viewportMousePos = MainCamera.Instance.camera.WorldToViewportPoint(transform.position);
            OnOver(MouseInput.state);
        }
        
        Services.UIScreens.On("tooltip");
    }

    public void Activate(bool _active) {
        if(!_active) {
            Hide();
        } 
        // While disabled, OnOver ignores hovers. Disabling also hides a tooltip that is currently
        // shown.
        _enabled = _active;
    }

    private void OnDestroy() {
        evaluator?.Unsubscribe(Attach);
    }

    void IReactiveRenderer.SetVar(string name, string value) {
        vars[name] = value;
    }

    string IReactiveRenderer.GetVar(string name) {
        return vars[name];
    }
}
