/*
 * Wraps a playing MasterAudio SoundGroupVariation in a pooled handle that puts itself back into a
 * static queue when the sound finishes or is interrupted. Get reuses a queued token or makes a new
 * one, then hooks the token's cached delegate to the variation's SoundFinished event. Release
 * removes that hook, clears PlayingVariation and enqueues the token. A caller's token can be
 * handed out again for another sound once it has been released.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;

public class SoundToken {
    /// <summary>
    /// Shared by every token; it grows by one entry per release and is never trimmed.
    /// </summary>
    static Queue<SoundToken> pool = new Queue<SoundToken>();
    public static readonly SoundToken Empty = null;

    SoundGroupVariation.SoundFinishedEventHandler soundFinishedDelegate;

    public static SoundToken Get(SoundGroupVariation variation) {
        var result = pool.Count > 0 ? pool.Dequeue() : new SoundToken();
        result.Construct(variation);
        return result;
    }

    public SoundGroupVariation PlayingVariation { get; private set; }

    SoundToken() {
        // One delegate instance is kept per token so the same object can be both added to and
        // removed from SoundFinished.
        this.soundFinishedDelegate = new SoundGroupVariation.SoundFinishedEventHandler(OnSoundFinished);
    }

    /// <summary>
    /// A null variation leaves the token unsubscribed with PlayingVariation null, so Interrupt,
    /// AdjustVolume and Release all do nothing.
    /// </summary>
    void Construct(SoundGroupVariation variation) {
        this.PlayingVariation = variation;
        if(variation != null) {
            variation.SoundFinished += this.soundFinishedDelegate;
        }
    }

    void OnSoundFinished(SoundGroupVariation sender) {
        Release();
    }

    public void Interrupt() {
        if(this.PlayingVariation == null) return;
        this.PlayingVariation.Stop(false, false);
        Release();
    }
    public void AdjustVolume(float percent) {
        if(this.PlayingVariation == null) return;
        this.PlayingVariation.AdjustVolume(percent);
    }
    void Release() {
        // This guard keeps a second Release (finish after interrupt) from enqueuing the token
        // twice.
        if(this.PlayingVariation == null) return;
        // The SoundFinished handler is removed here, so the variation no longer keeps a reference to
        // this token.
        this.PlayingVariation.SoundFinished -= this.soundFinishedDelegate;
        this.PlayingVariation = null;
        pool.Enqueue(this);
    }
}
