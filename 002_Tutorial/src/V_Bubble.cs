/*
 * One dialogue bubble in a quest's chain of speech. V_Quest activates a root bubble, and Activate
 * either enables it at once or waits for an animation state, a quest event, or the quest's root
 * start. Enable shows the text and any choice bubbles and registers the bubble as the quest's
 * current one, so a click on the quest calls Deactivate. Deactivate hides the bubble and runs
 * Continue, which activates the next bubble and applies the configured trigger, status, function,
 * outcome, sound and quest closing. Choice bubbles instead continue through Choose.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

[ExecuteInEditMode]
public class V_Bubble : MonoBehaviour
{
    public enum PlaySoundPoint
    {
        OnActivation = 0,
        OnEnable,
        OnEnd,
    }

    public TextAnchor anchor;
    public BubbleType style;
    [SerializeField] string localizationKey;
    [SerializeField] bool invisible;

    /// <summary>
    /// Root bubbles are candidates for V_Quest.ActivateRootBubble, which matches them by status and
    /// rootID.
    /// </summary>
    [SerializeField] public bool root;
    [SerializeField] public QuestStatus status;
    [SerializeField] public int rootID;

    [SerializeField] public string animatorState;

    [SerializeField] bool playSound;
    [SerializeField] string sound;
    [SerializeField] public PlaySoundPoint playSoundPoint;

    [SerializeField] bool useActor;
    [SerializeField] int actor;

    [SerializeField] protected V_Bubble next;
    /// <summary>
    /// When true, a click on the quest does not advance this bubble; one of its choices must be
    /// chosen.
    /// </summary>
    public bool hasChoices;

    [FormerlySerializedAs("siblings")]
    [SerializeField] protected V_Bubble[] choices;

    [SerializeField] protected bool waitForAnimationState;
    [SerializeField] protected bool waitForEvent;
    [SerializeField] protected bool setTrigger;
    [SerializeField] protected string triggerName = "continue"; 
    [SerializeField] protected bool closeQuest;

    [SerializeField] protected bool updateAnimatorState;
    [SerializeField] protected string newAnimatorState;

    [SerializeField] protected bool setStatus;
    [SerializeField] protected QuestStatus statusToSet = QuestStatus.Accepted;

    [SerializeField] protected bool callFunction;
    [SerializeField] protected string functionName;

    [SerializeField] protected bool applyOutcome;
    [SerializeField] protected int outcome;

    protected V_Quest quest;
    protected M_Quest model;
    /// <summary>
    /// Cleared by Hide, so a text callback that finishes after the bubble was hidden does not show
    /// it again.
    /// </summary>
    bool active; 

    bool _ShowChoices => GetType() == typeof(V_Bubble);

	void Awake()
    {
        quest = GetComponentInParent<V_Quest>();

        // ExecuteInEditMode makes Awake run in the editor too; there it only caches the quest and
        // leaves the object as it is.
        if (Application.isPlaying)
        {
            gameObject.SetActive(false);

            ApplyStyle();

            GetComponentInChildren<TextMeshProUGUI>().alignment = quest.questSettings.alignmentByAnchor[anchor];
        }
    }

    public void Activate(M_Quest model)
    {
        this.model = model;

        // The two waiting modes and the root case all wait: an animation-state wait and a root
        // bubble both park in the quest's single nextBubble slot.
        if (waitForAnimationState)
        {
            quest.Subscribe(this);
        }
        else if (waitForEvent)
        {
            model.controller.OnQuestEvent += Enable;
        }
        else if (root)
        {
            quest.Subscribe(this);
        }
        else
        {
            Enable();
        }

        if (playSound && playSoundPoint == PlaySoundPoint.OnActivation)
        {
            quest.PlaySound(sound);
        }
    }

    public void Enable()
    {
        // Removing the handler first stops a later quest event from enabling the bubble a second
        // time; removing a handler that was never added does nothing.
        model.controller.OnQuestEvent -= Enable;

        Show(model);

        // Registering as current is what lets V_Quest.OnLeftClick deactivate this bubble.
        quest.Show(this);

        if (choices != null)
        {
            for (int i = 0; i < choices.Length; i++)
            {
                choices[i].Show(model);
            }
        }

        if (playSound && playSoundPoint == PlaySoundPoint.OnEnable)
        {
            quest.PlaySound(sound);
        }
    }

    public void Show(M_Quest model)
    {
        active = true;
        this.model = model;

        if (useActor)
        {
            // A choice bubble moves its parent, so the whole group of choices goes beside the
            // actor.
            if (this is V_ChoiceBubble)
            {
                transform.parent.position = GetActorPosition(actor, UnitPoint.OnTheRight);
            }
            else
            {
                transform.position = GetActorPosition(actor, UnitPoint.AboveHead);
            }
        }

        GetComponentInChildren<TextSetter>().SetText(TextUtils.HandleText(BaseServices.Language.Get(localizationKey), out _, model.variables), () =>
        {
            if (active)
            {
                // An invisible bubble still becomes the current one and can be clicked through,
                // but its object stays hidden.
                gameObject.SetActive(!invisible);
            }
        });
    }

    public void Deactivate()
    {
        if (choices != null)
        {
            for (int i = 0; i < choices.Length; i++)
            {
                choices[i].Hide();
            }
        }

        Hide();
        // Clearing the current bubble before Continue lets the next bubble register itself in its
        // place.
        quest.Show(null);
        Continue();
    }

    protected void Continue()
    {
        // The next bubble is activated first, so it is in place before any animator trigger or
        // status change below takes effect.
        next.Ref()?.Activate(model);

        if (setTrigger)
            quest.SetTrigger(triggerName);

        if (setStatus)
            quest.SetStatus(statusToSet);

        if (callFunction)
            model.controller.CallFunction(functionName);

        if (applyOutcome)
            model.controller.ApplyOutcome(outcome);

        if (playSound && playSoundPoint == PlaySoundPoint.OnEnd)
        {
            quest.PlaySound(sound);
        }

        if (closeQuest)
        {
            quest.Finish().Forget();

            // Finish stores the animator's current state synchronously before its first await, so
            // this assignment comes later and wins.
            if (updateAnimatorState)
            {
                model.animationState = Animator.StringToHash(newAnimatorState);
            }
        }
    }

    public void Hide()
    {
        gameObject.SetActive(false);
        active = false;
    }

    protected Vector3 GetActorPosition(int actor, UnitPoint p)
    {
        // actor is 1-based, so actor 1 reads actors[0].
        var model = this.model.actors[actor - 1];
        Vector3 position;

        if (model.view.TryGetUnitPoint(p, out var unitPoint))
        {
            position = unitPoint.position;
        }
        else
        {
            position = model.view.tr.position;
        }

        // Rounded to whole units so the bubble does not sit between pixels.
        position.x = Mathf.Round(position.x);
        position.y = Mathf.Round(position.y);

        return position;
    }

	void ApplyStyle()
	{
        var rect = GetComponent<RectTransform>();
        var sprite = GetComponent<Image>();
        var text = GetComponentInChildren<TextMeshProUGUI>();

        quest = quest.Ref() ?? GetComponentInParent<V_Quest>();

        if (quest == null)
        {
            return;
        }

        // Anchors and pivot move together, so the world position is saved and restored to stop the
        // bubble jumping.
        var pos = rect.position;
        rect.anchorMax = rect.anchorMin = rect.pivot = EnumUtils.ToVector(anchor);
        rect.position = pos;

        sprite.sprite = quest.questSettings.spritesByAnchor[anchor];

        var button = GetComponent<CButton>();
        var settings = quest.questSettings.styles[style];

        if (button == null)
        {
            sprite.color = settings.spriteColors.normalColor;
        }
        else
        {
            button.colors = settings.spriteColors;
            button.defaultTextColor = settings.defaultTextColor;
            button.hoverTextColor = settings.hoverTextColor;
            button.pressedTextColor = settings.pressedTextColor;
            button.disabledTextColor = settings.disabledTextColor;

            // With a button, its colour block tints the image, so the base colour is white so it
            // does not double the tint.
            sprite.color = Color.white;
        }

        text.color = settings.defaultTextColor;
    }
}

public class V_ChoiceBubble : V_Bubble
{
    [SerializeField] V_Bubble parent;

    /// <summary>
    /// The parent's Deactivate hides every choice, including this one, and runs the parent's
    /// Continue; this choice's own Continue then runs its next bubble and effects after it.
    /// </summary>
    public void Choose()
    {
        parent.Deactivate();
        Continue();
    }
}
