/*
 * Runs a quest scene in a room: Launch finds the matching root bubble, slows game time if needed,
 * pauses the quest audio bus while time is stopped, and zooms the camera to the quest. Once the
 * actors have reached their places, the root bubble is enabled. Clicks on the screen-sized
 * collider advance the current bubble. Finish saves the animator state, zooms back to the room and
 * undoes the speed and pause changes. OnSessionEnd does the same cleanup at once if the session
 * ends while the quest is active.
 */
using Cysharp.Threading.Tasks;
using DarkTonic.MasterAudio;
using UnityEngine;

public class V_Quest : Clickable, ISessionEnd
{
    [SerializeField] float moveDuration = 1f;
    [SerializeField] float moveDurationInsideTheRoom = 0.5f;
    [SerializeField] float zoomDuration = 0.5f;
    [SerializeField] float zoomDurationInsideTheRoom = 0.5f;

    public QuestSettings questSettings;

    [SerializeField] Transform cameraPosition;
    [SerializeField] Vector2Int targetResolution;
    [SerializeField] bool setDefaultSpeed;

    V_Bubble currentBubble;
    V_Bubble nextBubble;
    V_Bubble[] bubbles;

    MainCamera mainCamera;
    BoxCollider2D col;
    Animator anim;

    bool active;
    bool zooming;
    int unzoomOperationCounter;
    M_Room room;
    M_Quest model;

    SoundToken soundToken;
    SubscriptionToken pauseSub;

	void Awake()
    {
        mainCamera = MainCamera.Instance;

        col = gameObject.AddComponent<BoxCollider2D>();
        // The collider covers one screen at the camera anchor and catches clicks anywhere on
        // screen during the quest.
        col.offset = cameraPosition.localPosition;
        col.size = Const.Resolution;

        anim = GetComponentInChildren<Animator>();
        bubbles = GetComponentsInChildren<V_Bubble>();
    }

    public void Init(M_Quest model, M_Room room)
    {
        this.model = model;
        this.room = room;
    }

    public void OnSessionEnd(M_Session _session)
    {
        if (active)
        {
            mainCamera.Zoom(Const.Resolution, 1f, true);

            if (model.speedWasIncreased && setDefaultSpeed)
            {
                Services.GameTime.SpeedUp();
            }

            soundToken?.Interrupt();
            pauseSub.Unsubscribe();
        }
    }

    /// <summary>
    /// Ignored while a quest is already running or the camera is still moving, so two launches
    /// cannot overlap.
    /// </summary>
    public async UniTask Launch(bool fromSameRoom, bool instant = false)
    {
        if (active || zooming)
        {
            return;
        }

        if (ActivateRootBubble())
        {
            active = true;
            model.speedWasIncreased = Global.Root.gameTime.fast;

            if (model.speedWasIncreased && setDefaultSpeed)
            {
                Services.GameTime.SlowDown();
            }

            // The quest audio bus follows the game's stopped state for as long as the quest is
            // active; Finish and OnSessionEnd unsubscribe.
            pauseSub = Global.Root.gameTime.Get(M_GameTime._stopped).Subscribe((bool stopped) =>
            {
                if (stopped)
                {
                    MasterAudio.PauseBus("Quest");
                }
                else
                {
                    MasterAudio.UnpauseBus("Quest");
                }
            });

            SetColliderActive(true);

            await Zoom(fromSameRoom);

            // The quest may have been disposed during the zoom; then the root bubble is never
            // enabled.
            if (model.disposed)
            {
                return;
            }

            EnableRootBubble().Forget();
        }
        else
        {
            SetColliderActive(false);
            // With no matching root bubble, the camera only frames the room. The 1010 ms wait
            // outlasts the 1-second move by 10 ms.
            mainCamera.MoveToRoom(room.view, 1f, instant);
            await UniTask.Delay(1010);
        }
    }

    async UniTaskVoid EnableRootBubble()
    {
        // Checked once per Update frame until the controller reports the actors in place.
        while (!model.controller.HaveActorsReachedPlaces())
        {
            await UniTask.Yield(PlayerLoopTiming.Update);

            if (model.disposed)
            {
                return;
            }
        }

        nextBubble?.Ref().Enable();
        nextBubble = null;
    }

    bool ActivateRootBubble()
    {
        model.controller.BeforeActivation();

        for (int i = 0; i < bubbles.Length; i++)
        {
            // The first bubble that is a root, matches the quest's status and is the controller's
            // next root wins; its animator state plays from the start on layer 0.
            if (bubbles[i].root && bubbles[i].status == model.status && model.controller.IsNextRoot(bubbles[i].rootID))
            {
                bubbles[i].Activate(model);
                anim.Ref()?.Play(bubbles[i].animatorState, 0, 0f);
                return true;
            }
        }

        // Without a root, the animator resumes the state saved by Finish or by a closing bubble.
        anim.Ref()?.Play(model.animationState);

        return false;
    }

    async UniTask Zoom(bool fromSameRoom)
    {
        // A quest whose target resolution equals the default needs no zoom, so zooming stays false
        // and the UI is not disabled.
        if (targetResolution == Const.Resolution)
        {
            return;
        }

        zooming = true;

        Global.Root.Set(M_Root._disableUI, true);

        float _zoomDuration = fromSameRoom ? zoomDurationInsideTheRoom : zoomDuration; 
        float _moveDuration = fromSameRoom ? moveDurationInsideTheRoom : moveDuration;

        mainCamera.Move(cameraPosition.position, _moveDuration, false, () =>
        {
            if (model.disposed)
            {
                return;
            }

            // The collider is recentred on where the camera ended up, so it still covers the
            // screen.
            col.offset = mainCamera.transform.position - transform.position;
        });

        ZoomVolume(_moveDuration).Forget();

        // Delays the zoom so it ends with the move: a 1 s move with a 0.5 s zoom waits 0.5 s, then
        // zooms.
        if (_moveDuration > _zoomDuration)
        {
            await UniTask.Delay((int)((_moveDuration - _zoomDuration) * 1000f));
        }

        mainCamera.Zoom(targetResolution, _zoomDuration);
        // The extra 10 ms lets the camera zoom finish before zooming is cleared.
        await UniTask.Delay((int)(_zoomDuration * 1000f + 10f));

        Services.HealthBars.Enable(false);

        zooming = false;
    }

    async UniTaskVoid ZoomVolume(float duration, bool up = true, bool setNull = false)
    {
        float startTime = Time.time;

        // Ramps the volume linearly each frame: with duration 0.5, at 0.25 s it is 0.5 going up or
        // down; the exact end value is set after the loop.
        for (float time = startTime; time - duration < startTime; time = Time.time)
        {
            soundToken?.AdjustVolume(up ? (time - startTime) / duration : 1f - (time - startTime) / duration);
            await UniTask.Yield(PlayerLoopTiming.Update);
        }

        soundToken?.AdjustVolume(up ? 1f : 0f);

        if (setNull)
        {
            soundToken?.Interrupt();
            soundToken = SoundToken.Empty;
        }
    }

    public async UniTaskVoid Finish()
    {
        if (!active || zooming)
        {
            return;
        }

        // Saves the current animator state so the next launch without a root bubble resumes it.
        if (anim != null)
        {
            model.animationState = anim.GetCurrentAnimatorStateInfo(0).shortNameHash;
        }

        // Cleared before Unzoom so Unzoom's check can enable the UI again.
        active = false;

        await Unzoom();

        if (model.disposed)
        {
            return;
        }

        SetColliderActive(false);

        if (model.speedWasIncreased && setDefaultSpeed)
        {
            Services.GameTime.SpeedUp();
        }

        pauseSub.Unsubscribe();

        V_MutationIcon.block = false;
    }

    public async UniTask Unzoom()
    {
        // The sound fades out even when the quest has no zoom to undo.
        if (soundToken != null)
        {
            ZoomVolume(moveDurationInsideTheRoom, false, true).Forget();
        }

        if (targetResolution == Const.Resolution)
        {
            return;
        }

        zooming = true;

        // Only the latest unzoom may re-enable the UI, and only if the quest has not been launched
        // again meanwhile.
        var count = ++unzoomOperationCounter;

        mainCamera.MoveToRoom(room.view, moveDurationInsideTheRoom);
        mainCamera.Zoom(Const.Resolution, zoomDurationInsideTheRoom);
        await UniTask.Delay((int)(moveDurationInsideTheRoom * 1000f));

        if (!active && count == unzoomOperationCounter)
        {
            Global.Root.Set(M_Root._disableUI, false);
        }

        Services.HealthBars.Enable(true);

        zooming = false;
    }

    public void SetColliderActive(bool value)
    {
        col.enabled = value;
    }

    public void Show(V_Bubble bubble)
    {
        currentBubble = bubble;
    }

    public void Subscribe(V_Bubble bubble)
    {
        nextBubble = bubble;
    }

    public override bool OnLeftDown(InputState state)
    {
        return true;
    }

    public override bool OnLeftClick(InputState state)
    {
        if (!zooming && currentBubble != null && !currentBubble.hasChoices)
        {
            // Choice bubbles are skipped here; they advance through their own choice bubbles.
            currentBubble.Deactivate();
        }

        return true;
    }

    public override bool OnRightDown(InputState state)
    {
        return true;
    }

    public void AnimationStateChanged()
    {
        // Consumes the waiting bubble once, so a later state change enables nothing until another
        // bubble subscribes.
        nextBubble.Ref()?.Enable();
        nextBubble = null;
    }

    public void SetTrigger(string name)
    {
        anim.Ref()?.SetTrigger(name);
    }

    public void SetStatus(QuestStatus status)
    {
        model.Set(M_Quest._status, status);
    }

    public void PlaySound(string sound)
    {
        // The Empty sentinel is never interrupted; only a real token is.
        if (soundToken != SoundToken.Empty)
        {
            soundToken?.Interrupt();
        }

        soundToken = SoundToken.Empty;

        // A null sound leaves the token as Empty, so the next call interrupts nothing.
        if (sound != null)
        {
            soundToken = Services.SoundFX.PlayOneShot(sound);
        }
    }
}
