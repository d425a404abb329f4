/*
 * Drives Unity's global Time.timeScale from a game-time model. The model keeps a stored speed, and
 * the stopped flag is recomputed as paused or modal whenever either changes. While stopped, time
 * is frozen at zero. Speed changes commit the model but only reach Time.timeScale when not
 * stopped, so resuming restores the last chosen speed. The constructor registers the instance in
 * Services and in the session subscribers, so OnSessionStart can later hook stage changes that
 * reapply the stored speed.
 */
using System;
using System.Linq;
using MEC;
using UnityEngine;

public class C_GameTime : ISessionStart
{
    M_GameTime model;
    /// <summary>
    /// Null until OnSessionStart runs.
    /// </summary>
    M_Session session;

    public C_GameTime(M_GameTime _model)
    {
        Services.GameTime = this;
        model = _model;

        Services.RootLoader.sessionSubs.Add(this);

        model.timeScale = 1f;

        model.Get(M_GameTime._paused).Subscribe(OnPauseStateChanged);
        model.Get(M_GameTime._modal).Subscribe(OnPauseStateChanged);
    }

    public void OnSessionStart(M_Session _session)
    {
        session = _session;
        session.Get(M_Session._stage).Subscribe(OnStageChange);
    }

    private void OnStageChange(SessionStage stage)
    {
        // A stage change during pause or modal must not unfreeze time.
        if (model.stopped) return;
        SetTimeScale();
    }

    private void OnPauseStateChanged(bool a)
    {
        model.Set(M_GameTime._stopped, model.paused || model.modal);
    }

    private void SetTimeScale()
    {
        Time.timeScale = model.timeScale;
    }

    public void SpeedUp()
    {
        model.fast = true;
        // Doubles the stored speed, e.g. 1 becomes 2; SlowDown halves it back.
        model.timeScale *= 2;

        model.Commit();
        if (!model.stopped)
        {
            SetTimeScale();
        }
    }

    public void SlowDown()
    {
        model.fast = false;
        model.timeScale /= 2f;

        model.Commit();
        if (!model.stopped)
        {
            SetTimeScale();
        }
    }

    public void IncreaseSpeed()
    {
        // The step is 1 at or above 1 and 0.1 below it, e.g. 0.5 becomes 0.6 and 2 becomes 3.
        model.timeScale += (model.timeScale >= 1) ? 1 : 0.1f;

        model.Commit();
        if (!model.stopped)
        {
            SetTimeScale();
        }
    }

    public void DecreaseSpeed()
    {
        // Mirrors IncreaseSpeed, with 0.1 as the floor: 2 becomes 1, 1 becomes 0.9, and 0.1 stays
        // 0.1.
        model.timeScale = Mathf.Max(model.timeScale - (model.timeScale > 1 ? 1 : 0.1f), 0.1f);

        model.Commit();
        if (!model.stopped)
        {
            SetTimeScale();
        }
    }

    public void Pause()
    {
        if (model.paused) return;

        // Only Time.timeScale is zeroed; model.timeScale keeps the speed that Resume restores.
        Time.timeScale = 0;
        model.Set(M_GameTime._paused, true);
    }

    public void Resume()
    {
        if (!model.paused) return;

        model.Set(M_GameTime._paused, false);
        // A modal still open keeps time frozen after unpausing.
        if (model.stopped) return;
        SetTimeScale();
    }

    public void ModalOn()
    {
        if (model.modal) return;
        Time.timeScale = 0;
        model.Set(M_GameTime._modal, true);
    }

    public void ModalOff()
    {
        if (!model.modal) return;
        model.Set(M_GameTime._modal, false);
        if (model.stopped) return;
        SetTimeScale();
    }
}
