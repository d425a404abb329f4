/*
 * A prefab effect built from an M_Effect model through Init. It applies addons, plays sounds, sets
 * named bool, float, int and trigger parameters, and can be detached or ended. CouldBePooled and
 * AssignToPool link it to a PrefabEffectPool.
 */
using UnityEngine;

public interface IPrefabEffect : IMonoBehaviour, IDestroyable
{
    M_Effect Model { get; }
    bool CouldBePooled { get; }

    void AssignToPool(PrefabEffectPool pool);
    void AnimationEventCallback(int eventID);
    void Detach();

    void Init(M_Effect _model);

    void ApplyAddons();

    void PlaySound(string sound=null);

    void SetBool(string name, bool value);
    void SetFloat(string name, float value);
    void SetInt(string name, int value);
    void SetTrigger(string trigger);

    void End();
    float StartTime { get; }

    bool DisableRendering { get; }
}
