/*
 * Turns mouse and keyboard input into calls on scene objects that implement IClickable. Each
 * object's handler is either the object itself or a controller that Services.ControllerPool
 * returns for its type. Each frame, Update moves the shared static InputState into mouse mode when
 * the pointer moves inside the view, then raycasts both the UI event system and 2D physics. Only
 * one of the left, right or middle buttons can be held at a time. A handler that returns true
 * blocks the objects after it, and a button-down that returns true captures its object in
 * state.captured for later click, drop and drag calls. Hover enter and exit come from comparing
 * this frame's hovered list with the last one, and the chosen cursor is applied at the end.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using Newtonsoft.Json;
using UnityEngine.UI;
using Cysharp.Threading.Tasks;
using System.Linq;
using ParadoxNotion;
using UnityEngine.InputSystem;

public class MouseInput : MonoBehaviour
{
    /// <summary>
    /// Starts true, so Update does nothing until OnLoading has delivered a loading value of false.
    /// </summary>
    private bool loading = true;

    /// <summary>
    /// Static and shared: Navigable reads its device and captured fields, and every handler
    /// receives this same instance.
    /// </summary>
    public static InputState state;

    /// <summary>
    /// Holds the objects hovered this frame, while oldHovered holds last frame's; the two lists are
    /// swapped at the end of Update.
    /// </summary>
    private List<IClickable> hovered = new List<IClickable>();
    private List<IClickable> oldHovered = new List<IClickable>();

    private Camera mainCamera;
    private EventSystem eventSystem;

    [SerializeField] private V_Cursor cursor;
    private Vector2 prevMousePos;

    private bool pressedLeft;
    private bool pressedRight;
    private bool pressedMiddle;
    private UnityEngine.UI.Selectable uiCaptured;

    /// <summary>
    /// Holds at most 32 hits, because the non-allocating raycast fills only up to the array's
    /// length.
    /// </summary>
    private RaycastHit2D[] hits = new RaycastHit2D[32];
    private int hitCount;

    private List<RaycastResult> uiRaycastResults = new List<RaycastResult>();
    private PointerEventData pointerData;

    /// <summary>
    /// Keyed by collider, so GetComponents&lt;IClickable&gt; runs only when the cache returns null
    /// for that collider.
    /// </summary>
    private LRUCache<Collider2D, IClickable[]> clickablesCache = new LRUCache<Collider2D, IClickable[]>(1000);

    private void Start () {
        state = new InputState();
        mainCamera = MainCamera.Instance.camera;
        Global.Root.Get<bool>(M_Root._isLoading).Subscribe(OnLoading);
    }

    /// <summary>
    /// When loading starts, every hovered object gets OnExit, the hover history is emptied, the
    /// cursor is reset and the UI capture is dropped. This means no hover or UI press carries over
    /// the load.
    /// </summary>
    private void OnLoading(bool loading) {
        this.loading = loading;
        if (loading) {
            for (int i = 0; i < oldHovered.Count; i++) {
                if (oldHovered[i] != null) {
                    ((oldHovered[i] as IHoverHandler) ?? Services.ControllerPool.LookForController(oldHovered[i].GetType()) as IHoverHandler).OnExit(oldHovered[i], state);
                }
            }
            oldHovered.Clear();
            cursor.Set(Cursor.Default, state.viewportMousePos);
            uiCaptured = null;
        }
    }

    /// <summary>
    /// Caches what RaycastUI resolves for each GameObject, including null when that object has no
    /// Selectable.
    /// </summary>
    private Dictionary<GameObject, Selectable> selectablesByGameObject = new Dictionary<GameObject, Selectable>();

    private void Update ()
    {
        if (loading) 
            return;

        // The EventSystem is looked up lazily, and pointerData is created once for it; Update
        // skips each frame until an EventSystem exists.
        if (eventSystem == null) {
            eventSystem = EventSystem.current;
            if (eventSystem != null) {
                pointerData = new PointerEventData(eventSystem);
                pointerData.pointerId = -1;
            } else 
                return;
        }
        
        var mouse = Mouse.current;

        var screenMousePos = mouse.position.ReadValue();
        // Viewport coordinates run from 0 to 1 across the camera's view, so the range check below
        // means the pointer is inside the view.
        Vector2 mousePos = mainCamera.ScreenToViewportPoint(screenMousePos);

        // Focus switches back to the mouse only when the pointer moves inside the view: the
        // navigator's current focus is released first, then the device and setting are updated and
        // the cursor is shown.
        if (mousePos != prevMousePos) {
            prevMousePos = mousePos;
            state.viewportMousePos = mousePos;
            if (state.device != Device.Mouse
             && prevMousePos.x >= 0 && prevMousePos.y >= 0
             && prevMousePos.x <= 1 && prevMousePos.y <= 1) {
                Services.Navigator.NavigateFrom();
                state.device = Device.Mouse;
                Global.Root.settings.Set(M_Settings._deviceIsMouse, true);
                this.cursor.Show();
            }
        }
        // While another device is active, the cursor stays hidden and no mouse handling happens.
        if (state.device != Device.Mouse) {
            this.cursor.Hide();
            Global.Root.settings.Set(M_Settings._deviceIsMouse, false);
            return;
        }

        var keyboard = Keyboard.current;
        state.ctrl = keyboard.ctrlKey.isPressed;
        state.shift = keyboard.shiftKey.isPressed;
        state.alt = keyboard.altKey.isPressed;

        // This local shadows the field; this.cursor is the V_Cursor that the chosen value is
        // applied to at the end.
        var cursor = Cursor.Default;
        // The UI raycast is skipped while a scene object is captured, so dragging over UI is not
        // treated as a UI hit.
        var contextSelectable = state.captured == null ? RaycastUI(screenMousePos) : null;
        var uiHit = contextSelectable != null && contextSelectable.interactable;
        Raycast(screenMousePos);
        
        // These flags mark the button edges that scene objects may receive this frame.
        var passedLeftPressed = false;
        var passedLeftReleased = false;
        var passedRightPressed = false;
        var passedRightReleased = false;
        var passedMiddlePressed = false;
        var passedMiddleReleased = false;

        // A left press counts only when no other button is held. Over interactable UI, the UI
        // takes it through uiCaptured and the scene never sees the press.
        if (mouse.leftButton.wasPressedThisFrame && !pressedRight && !pressedMiddle) {
            pressedLeft = true;
            if (uiHit) {
                uiCaptured = contextSelectable;
            } else
                passedLeftPressed = true;
        }
        // A release counts only after an accepted press; a release that ends a UI capture is
        // consumed here as well.
        if (pressedLeft && mouse.leftButton.wasReleasedThisFrame) {
            pressedLeft = false;
            if (uiCaptured != null) {
                uiCaptured = null;
            } else
                passedLeftReleased = true;
        }
        // Right and middle presses are ignored over interactable UI or while another button is
        // held. For example, pressing right while holding left leaves pressedRight false, so the
        // later right release is ignored too.
        if (!pressedLeft && !pressedMiddle && !uiHit) {
            passedRightPressed = mouse.rightButton.wasPressedThisFrame;
            if (passedRightPressed)
                pressedRight = true;
        }
        if (pressedRight) {
            passedRightReleased = mouse.rightButton.wasReleasedThisFrame;
            if (passedRightReleased)
                pressedRight = false;
        }
        if (!pressedRight && !pressedLeft && !uiHit) {
            passedMiddlePressed = mouse.middleButton.wasPressedThisFrame;
            if (passedMiddlePressed)
                pressedMiddle = true;
        }
        if (pressedMiddle) {
            passedMiddleReleased = mouse.middleButton.wasReleasedThisFrame;
            if (passedMiddleReleased)
                pressedMiddle = false;
        }

        // The pointer cursor shows over interactable UI and for as long as the UI holds the left
        // press.
        if (uiHit || uiCaptured != null) {
            cursor = Cursor.Pointer;
        }

        var uiBlock = false;

        // The scene is skipped while the UI holds the left press, unless a scene object already
        // holds a capture.
        if (uiCaptured == null || state.captured != null) {
            for (var i = 0; i < hitCount; i++) {
                var hit = hits[i];

                var clickables = clickablesCache.Get(hit.collider);
                if (clickables == null) {
                    clickables = hit.collider.GetComponents<IClickable>();
                    clickablesCache.Add(hit.collider, clickables);
                }
                // The point is set per hit, so handlers see the position on the collider they
                // belong to.
                state.point = hit.point;
                for (var j = 0; j < clickables.Length; j++) {
                    var clickable = clickables[j];

                    var clickHandler = (clickable as IClickHandler) ?? Services.ControllerPool.LookForController(clickable.GetType()) as IClickHandler;

                    // Over interactable UI, objects whose handler does not set OverridesUI are
                    // skipped completely; they get no hover tracking either.
                    if (uiHit && !clickHandler.OverridesUI && uiCaptured == null)
                        continue;
                    var hoverHandler = clickHandler as IHoverHandler;
                    var leftHandler = clickHandler as ILeftClickHandler;
                    var rightHandler = clickHandler as IRightClickHandler;
                    var middleHandler = clickHandler as IMiddleClickHandler;
                    

                    // An object is added to hovered before the block check, so objects behind a
                    // blocking one still get OnEnter and OnExit but no button or OnOver calls.
                    if (hoverHandler != null && !hovered.Contains(clickable))
                        hovered.Add(clickable);

                    // Once any handler has returned true, every later clickable on this hit and on
                    // later hits is skipped.
                    if (uiBlock)
                        continue;

                    if (leftHandler != null) {
                        if (passedLeftPressed) {
                            uiBlock = leftHandler.OnLeftDown(clickable, state);
                            if (uiBlock) {
                                state.captured = clickable;
                            }
                        }
                        // On a left release during a capture, the captured object gets OnLeftClick
                        // and any other object under the pointer gets OnLeftDrop. A true result
                        // from either clears the capture, so the drag-end step below is not
                        // reached.
                        if (passedLeftReleased && state.captured != null) {
                            if (clickable == state.captured) {
                                uiBlock = leftHandler.OnLeftClick(clickable, state);
                            } else {
                                uiBlock = leftHandler.OnLeftDrop(clickable, state);
                            }
                            if (uiBlock) {
                                state.captured = null;
                            }
                        }
                    }
                    if (rightHandler != null) {
                        if (passedRightPressed) {
                            uiBlock = rightHandler.OnRightDown(clickable, state);
                            if (uiBlock) {
                                state.captured = clickable;
                            }
                        }
                        // For a right release, only the captured object is called, and only with
                        // OnRightClick; right buttons have no drop.
                        if (passedRightReleased && state.captured != null) {
                            if (clickable == state.captured) {
                                uiBlock = rightHandler.OnRightClick(clickable, state);
                                if (uiBlock) {
                                    state.captured = null;
                                }
                            }
                        }
                    }
                    if (middleHandler != null) {
                        if (passedMiddlePressed) {
                            uiBlock = middleHandler.OnMiddleDown(clickable, state);
                            if (uiBlock) {
                                state.captured = clickable;
                            }
                        }
                        if (passedMiddleReleased && state.captured != null) {
                            if (clickable == state.captured) {
                                uiBlock = middleHandler.OnMiddleClick(clickable, state);
                                if (uiBlock) {
                                    state.captured = null;
                                }
                            }
                        }
                    }
                    if (hoverHandler != null) {
                        // Plain hovering happens with no button held or released. A true result
                        // from OnOver blocks later objects, and the cursor changes only if the
                        // object provides one.
                        if (!pressedLeft && !pressedRight && !pressedMiddle && !passedLeftReleased && !passedRightReleased && !passedMiddleReleased) {
                            if (hoverHandler.OnOver(clickable, state)) {
                                uiBlock = true;
                                if (clickable.ProvidesCursor) {
                                    cursor = clickable.OverCursor;
                                }
                            }
                        } else if (pressedLeft && state.captured != null) {
                            if (hoverHandler.OnOverLeft(clickable, state)) {
                                uiBlock = true;
                                cursor = clickable.OverLeftCursor;
                            } else {
                                cursor = state.captured.CapturedCursor;
                            }
                        } else if (pressedRight && state.captured != null) {
                            if (hoverHandler.OnOverRight(clickable, state) && state.captured != null)
                                uiBlock = true;
                        } else if (pressedMiddle && state.captured != null && hoverHandler.OnOverMiddle(clickable, state) && state.captured != null)
                            uiBlock = true;
                    }
                }
            }
        }     

        // A capture still held here means nobody handled the release. A left release then ends the
        // drag with OnLeftDragEnd(false), and right or middle releases just drop the capture.
        // While the left button is held, the captured object gets OnLeftDrag every frame.
        if (state.captured != null) {
            // The casts below expect the captured object's handler to implement the matching
            // button interface.
            var captured = state.captured as IClickHandler ?? Services.ControllerPool.LookForController(state.captured.GetType()) as IClickHandler;

            if (passedLeftReleased) {
                ((ILeftClickHandler)captured).OnLeftDragEnd(state.captured, false);
                state.captured = null;
            } else if (passedRightReleased || passedMiddleReleased) {
                state.captured = null;
            } else if (pressedLeft)
                ((ILeftClickHandler)captured).OnLeftDrag(state.captured, state);

            if (pressedMiddle && state.captured != null)
                ((IMiddleClickHandler)captured).OnMiddleDrag(state.captured, state);
        }

        // Objects hovered now but not last frame get OnEnter; the next loop gives OnExit to those
        // hovered last frame but not now.
        for (var i = 0; i < hovered.Count; i++) {
            var clickable = hovered[i];

            if (!oldHovered.Contains(clickable) && clickable != null) {
                var handler = clickable as IHoverHandler ?? Services.ControllerPool.LookForController(clickable.GetType()) as IHoverHandler;
                handler.OnEnter(clickable, state);
            }
        }

        for (var i = 0; i < oldHovered.Count; i++) {
            var clickable = oldHovered[i];

            if (!hovered.Contains(clickable) && clickable != null) { 
                var handler = clickable as IHoverHandler ?? Services.ControllerPool.LookForController(clickable.GetType()) as IHoverHandler;
                handler.OnExit(clickable, state);
            }
        }

        // The lists are swapped so no new list is allocated. oldHovered keeps this frame's set,
        // and hovered starts empty next frame.
        var temp = oldHovered;
        oldHovered = hovered;
        hovered = temp;
        hovered.Clear();

        this.cursor.Set(cursor, state.viewportMousePos);
    }

    /// <summary>
    /// Casts a ray from the camera through the screen point against 2D colliders, and records how
    /// many hits fit in the array.
    /// </summary>
    private void Raycast(Vector2 mouse) {
        var ray = mainCamera.ScreenPointToRay(mouse);
        this.hitCount = Physics2D.GetRayIntersectionNonAlloc(ray, hits);
    }

    /// <summary>
    /// Looks only at the first UI raycast result and maps it to the Selectable that owns it. A
    /// result is stored per GameObject, so the component search runs once per object.
    /// </summary>
    private Selectable RaycastUI(Vector3 mouse) {
        pointerData.position = mouse;
        uiRaycastResults.Clear();
        eventSystem.RaycastAll(pointerData, uiRaycastResults);
        if (uiRaycastResults.Count > 0) {
            var go = uiRaycastResults[0].gameObject;
            Selectable selectable;
            if (selectablesByGameObject.TryGetValue(go, out selectable)) {
                return selectable;
            }

            // Text sub-meshes sit under a text object, so the Selectable is looked for on the
            // parent, then the grandparent.
            if (go.GetComponent<TMPro.TMP_SubMeshUI>() != null) {
                selectable = go.transform.parent.GetComponent<Selectable>() ?? go.transform.parent.parent.GetComponent<Selectable>();
                selectablesByGameObject[go] = selectable;
                return selectable;
            }
            else if (go.GetComponent<TMPro.TextMeshProUGUI>() != null || go.GetComponent<Image>() != null) {
                selectable = go.GetComponent<Selectable>() ?? go.transform.parent.GetComponent<Selectable>();
                selectablesByGameObject[go] = selectable;
                return selectable;
            }
            
            selectable = go.GetComponent<Selectable>();
            selectablesByGameObject[go] = selectable;
            return selectable;
        } else
            return null;
    }
}

/// <summary>
/// Because this class implements the handler interfaces itself, MouseInput never looks up a
/// controller for it. Each interface call drops the sender and forwards to a virtual method; these
/// do nothing and return false by default, so a subclass overrides only the events it uses.
/// </summary>
public class Clickable : MonoBehaviour, IClickable, ILeftClickHandler, IClickHandler, IRightClickHandler, IMiddleClickHandler, IHoverHandler
{
    bool ILeftClickHandler.OnLeftDown   (IClickable sender, InputState state) => OnLeftDown(state);
    public virtual bool OnLeftDown   (InputState state) => false;
    bool IRightClickHandler.OnRightDown(IClickable sender, InputState state) => OnRightDown(state);
    public virtual bool OnRightDown(InputState state) => false;
    bool IMiddleClickHandler.OnMiddleDown(IClickable sender, InputState state) => OnMiddleDown(state);
    public virtual bool OnMiddleDown(InputState state) => false;

    bool ILeftClickHandler.OnLeftClick   (IClickable sender, InputState state) => OnLeftClick(state);
    public virtual bool OnLeftClick   (InputState state) => false;
    bool IRightClickHandler.OnRightClick(IClickable sender, InputState state) => OnRightClick(state);
    public virtual bool OnRightClick(InputState state) => false;
    bool IMiddleClickHandler.OnMiddleClick(IClickable sender, InputState state) => OnMiddleClick(state);
    public virtual bool OnMiddleClick(InputState state) => false;


    void ILeftClickHandler.OnLeftDrag    (IClickable sender, InputState state) => OnLeftDrag(state);
    public virtual void OnLeftDrag    (InputState state) { }

    void IMiddleClickHandler.OnMiddleDrag(IClickable sender, InputState state) => OnMiddleDrag(state);
    public virtual void OnMiddleDrag(InputState state) { }


    bool ILeftClickHandler.OnLeftDrop    (IClickable sender, InputState state) => OnLeftDrop(state);
    public virtual bool OnLeftDrop    (InputState state) => false;

    /// <summary>
    /// MouseInput passes false when a left drag ends with no click or drop accepted.
    /// </summary>
    void ILeftClickHandler.OnLeftDragEnd (IClickable sender, bool success) => OnLeftDragEnd(success);
    public virtual void OnLeftDragEnd (bool success) { }


    bool  IHoverHandler.OnOver       (IClickable sender, InputState state) => OnOver(state);
    public virtual  bool OnOver(InputState state) => false;
    bool  IHoverHandler.OnOverLeft   (IClickable sender, InputState state) => OnOverLeft(state);
    public virtual  bool OnOverLeft(InputState state) => false;
    bool  IHoverHandler.OnOverRight  (IClickable sender, InputState state) => OnOverRight(state);
    public virtual  bool OnOverRight(InputState state) => false;
    bool  IHoverHandler.OnOverMiddle (IClickable sender, InputState state) => OnOverMiddle(state);
    public virtual  bool OnOverMiddle(InputState state) => false;
    void  IHoverHandler.OnEnter      (IClickable sender, InputState state) => OnEnter(state);
    public virtual  void OnEnter(InputState state) { }
    void  IHoverHandler.OnExit       (IClickable sender, InputState state) => OnExit(state);
    public virtual  void OnExit(InputState state) { }


    /// <summary>
    /// Only consulted for plain hovering; OverLeftCursor is applied without this check.
    /// </summary>
    public virtual bool ProvidesCursor => true;
    public virtual Cursor OverCursor => Cursor.Default;
    public virtual Cursor OverLeftCursor => Cursor.Default;
    public virtual Cursor CapturedCursor => Cursor.Default;
    public virtual bool OverridesUI => false;
}
