/*
 * Base view of a tutorial tip, bound by tutorialKey to the session's M_Tip and drawn through the
 * parent V_TutorialScreen. OnRootLoaded caches parts and hides the object. OnSessionStart binds to
 * an unfinished model and follows its active flag. OnActiveStateChanged then shows or hides the
 * tip: showing turns on the tutorial UI screen, language updates, light changes and the shop title
 * colour, and hiding undoes each of these. Subclasses move the tip through Position and add
 * behaviour in OnShow and OnHide.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Tutorial {
    public class V_Tip : MonoBehaviour, ISessionStart, ISessionEnd, IRootLoaded {
        [SerializeField]
        private TutorialKey tutorialKey;
        [SerializeField]
        private string sortingLayer;
        [SerializeField]
        private int sortingOrder;
        [SerializeField]
        private float planeDistance = 4f;
        [SerializeField]
        private bool useCustomWidth;
        [SerializeField]
        private float width = 220f;
        [SerializeField]
        private TextAnchor alignment;
        [SerializeField]
        private bool closeOnClick;
        [SerializeField]
        private float allowCloseAfter;
        [SerializeField]
        private bool changeGlobalLightIntensity;
        [SerializeField]
        private float globalLightIntensity = -1f;
        [SerializeField]
        private bool turnOffRoomLight;
        [SerializeField]
        private bool changeShopTitleColor;
        [SerializeField]
        private Color shopTitleColor = Color.white;

        /// <summary>
        /// Text key of the form Tutorial.&lt;tutorialKey&gt;, passed to the controller's GetText.
        /// </summary>
        private string key;

        protected M_Tip model;
        private V_TutorialScreen screen;
        private RectTransform rect;

        private RectTransform positionRect;
        private RectTransform objectToPositionRect;

        /// <summary>
        /// Uses unscaled time, so the close delay still counts down when the game's time scale is
        /// changed.
        /// </summary>
        private float activationTime;

        /// <summary>
        /// When a child named Position exists, its offset is added to the tip's own position: own
        /// (100, 50) and child (20, -10) give (120, 40). Without that child, the tip's own
        /// anchoredPosition is used.
        /// </summary>
        protected virtual Vector2 Position => positionRect != null ? ((RectTransform)transform).anchoredPosition + positionRect.anchoredPosition : rect.anchoredPosition;

        public void OnRootLoaded(M_Root root)
        {
            key = $"Tutorial.{tutorialKey}";
            screen = GetComponentInParent<V_TutorialScreen>();
            rect = (RectTransform)transform;
            // Both children are optional; when one is absent its field is null, and Position and
            // the show path skip it.
            positionRect = transform.Find("Position").Ref()?.GetComponent<RectTransform>();
            objectToPositionRect = transform.Find("ObjectToPosition").Ref()?.GetComponent<RectTransform>();
            gameObject.SetActive(false);
        }

        public void OnSessionStart(M_Session session)
        {
            // With no model for this key, or a finished one, the view stays unbound and hidden for
            // the whole session.
            if (!session.tutorial.tips.TryGetValue(tutorialKey, out model) || model.finished) {
                return;
            }

            model.view = this;

            model.Get(M_Tip._active).Subscribe(OnActiveStateChanged);

            // A tip restored as active shows on the first notification of _began rather than at
            // once. The token is declared before the lambda so the handler can unsubscribe itself,
            // which makes it fire only once.
            if (model.active) {
                SubscriptionToken sub = default;
                sub = session.Get(M_Session._began)[value => {
                    sub.Unsubscribe();
                    OnActiveStateChanged(true);
                }];
            }
        }

        // A tip shown when its session ends (a dialog's restart) hides, so that its screen's collider
        // takes no clicks of the next session.
        public void OnSessionEnd(M_Session session)
        {
            if (gameObject.activeSelf)
                OnActiveStateChanged(false);
        }

        public void OnActiveStateChanged(bool value)
        {
            if (value) {
                screen.Show(this, model.controller.GetText(key), Position, alignment.ToVector(), sortingLayer, sortingOrder, planeDistance, useCustomWidth ? width : (float?)null);

                if (objectToPositionRect != null) {
                    // The positioned child takes its anchors and pivot from the alignment and sits
                    // at Position relative to the tip. With a Position child, it therefore lands
                    // on that child's anchoredPosition.
                    objectToPositionRect.anchorMax = objectToPositionRect.anchorMin = objectToPositionRect.pivot = alignment.ToVector();
                    objectToPositionRect.anchoredPosition = Position - rect.anchoredPosition;
                }

                // The screen's collider takes clicks only for tips that close on click.
                screen.SetColliderActive(closeOnClick);

                Services.UIScreens.On("tutorial");

                activationTime = Time.unscaledTime;

                gameObject.SetActive(true);
                // The language subscription re-renders the text while the tip is shown and is
                // removed on hide.
                BaseServices.Language.Subscribe(OnLanguageChanged);

                if (changeGlobalLightIntensity) {
                    Global.Root.visuals.Set(M_Visuals._globalLightIntensity, globalLightIntensity);
                }
                if (turnOffRoomLight) {
                    Global.Root.visuals.Set(M_Visuals._turnOffRoomLight, true);
                }
                if (changeShopTitleColor) {
                    screen.SetShopTitleColor(shopTitleColor);
                }
                OnShow();
            } else {
                // Hiding calls OnHide first, then reverses each show step; the light intensity
                // goes back to -1.
                OnHide();
                screen.SetColliderActive(false);

                Services.UIScreens.Off("tutorial");

                gameObject.SetActive(false);
                BaseServices.Language.Unsubscribe(OnLanguageChanged);

                if (changeGlobalLightIntensity) {
                    Global.Root.visuals.Set(M_Visuals._globalLightIntensity, -1f);
                }
                if (turnOffRoomLight) {
                    Global.Root.visuals.Set(M_Visuals._turnOffRoomLight, false);
                }
                if (changeShopTitleColor) {
                    screen.ResetShopTitleColor();
                }
            }
        }

        protected virtual void OnShow()
        {

        }

        protected virtual void OnHide()
        {

        }

        private void OnLanguageChanged(string iso)
        {
            screen.Show(this, model.controller.GetText(key), Position, alignment.ToVector(), sortingLayer, sortingOrder, planeDistance, useCustomWidth ? width : (float?)null);
        }

        public bool CloseOnClick()
        {
            // Example: with allowCloseAfter at 1.5 and the tip shown at 10.0, a click at 11.0 is
            // refused and a click at 11.6 closes the tip and returns true.
            if (!closeOnClick) {
                return false;
            }

            if (Time.unscaledTime < activationTime + allowCloseAfter) {
                return false;
            }

            model.controller.Close();
            return true;
        }
    }
}
