using System.Collections.Generic;
using DarkTonic.MasterAudio;
using MEC;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// Sound effects service. Each child of this object is a sound group named like the sounds the
/// game asks for; its SoundGroupVariation objects (each with an AudioSource) are the takes played.
/// A play returns a token for the variation, which is released when the clip has run out.
/// </summary>
public class V_SoundFX : MonoBehaviour, IRootLoaded
{
    /// <summary>
    /// Group name meaning "no sound", as in the units' serialized sound fields.
    /// </summary>
    public const string NoSound = "[None]";

    [SerializeField] private AudioMixer mixer;
    [SerializeField] private string lowpassParameter = "FXLowpassCutoff";
    [SerializeField] private float openCutoff = 22000f;
    [SerializeField] private float lowpassCutoff = 600f;

    private readonly Dictionary<string, SoundGroupVariation[]> groups = new Dictionary<string, SoundGroupVariation[]>();
    private readonly Dictionary<SoundGroupVariation, CoroutineHandle> endings = new Dictionary<SoundGroupVariation, CoroutineHandle>();
    private float volume = 1f;
    private float cutoff;
    private CoroutineHandle lowpassHandle;

    private void Awake()
    {
        Services.SoundFX = this;
        cutoff = openCutoff;
        foreach (Transform group in transform)
            groups[group.name] = group.GetComponentsInChildren<SoundGroupVariation>(true);
    }

    public void OnRootLoaded(M_Root root)
    {
        root.settings.Get<float>(M_Settings._fxVolume).Subscribe(value => volume = value);
        volume = root.settings.fxVolume;
    }

    public bool IsGroupValid(string group)
    {
        return !string.IsNullOrEmpty(group) && group != NoSound && groups.TryGetValue(group, out var variations) && variations.Length > 0;
    }

    public SoundToken PlayOneShot(string sound) => Play(sound, -1, transform.position);

    public SoundToken PlayOneShot(Vector3 position, string sound) => Play(sound, -1, position);

    public SoundToken PlayOneShot(M_Unit unit, string sound) => PlayOneShot(unit, sound, -1);

    /// <summary>
    /// The index picks the variation (wrapping around the group), e.g. the shot number of a
    /// multi-shot attack; -1 picks one at random.
    /// </summary>
    public SoundToken PlayOneShot(M_Unit unit, string sound, int index)
    {
        var position = unit?.view != null ? unit.view.tr.position : transform.position;
        return Play(sound, index, position);
    }

    /// <summary>
    /// Moves the effects' lowpass cutoff to the muffled or the open value over time seconds.
    /// </summary>
    public void SetLowpassing(bool on, float time)
    {
        Timing.KillCoroutines(lowpassHandle);
        lowpassHandle = Timing.RunCoroutine(_Lowpass(on ? lowpassCutoff : openCutoff, time));
    }

    private SoundToken Play(string sound, int index, Vector3 position)
    {
        if (!IsGroupValid(sound))
            return SoundToken.Empty;

        var variations = groups[sound];
        var variation = variations[index >= 0 ? index % variations.Length : Random.Range(0, variations.Length)];
        // A variation plays one take at a time: a new play cuts the previous one short.
        if (endings.TryGetValue(variation, out var ending))
        {
            Timing.KillCoroutines(ending);
            variation.Stop();
        }

        variation.transform.position = position;
        var source = variation.GetComponent<AudioSource>();
        var length = 0f;
        if (source != null)
        {
            source.volume = volume;
            source.Play();
            if (source.clip != null && source.pitch > 0f)
                length = source.clip.length / source.pitch;
        }

        var token = SoundToken.Get(variation);
        endings[variation] = Timing.CallDelayed(length, () => End(variation, source));
        return token;
    }

    private void End(SoundGroupVariation variation, AudioSource source)
    {
        endings.Remove(variation);
        if (source != null)
            source.Stop();
        variation.Stop();
    }

    private IEnumerator<float> _Lowpass(float target, float time)
    {
        var start = cutoff;
        for (var t = 0f; t < time; t += Timing.DeltaTime)
        {
            SetCutoff(Mathf.Lerp(start, target, t / time));
            yield return Timing.WaitForOneFrame;
        }
        SetCutoff(target);
    }

    private void SetCutoff(float value)
    {
        cutoff = value;
        if (mixer != null)
            mixer.SetFloat(lowpassParameter, value);
    }
}
