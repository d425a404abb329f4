/*
 * Snapshots parts of a game object's state into an MBProxy so they can be written back later.
 * ConvertMB captures each part only when its flag is set: position, rotation as Euler angles, each
 * Animator layer's current state, all Animator parameters, and the V_UnitAnimator playback data.
 * MBProxy.Restore writes back only the position. RestoreAnim writes back layer states first and
 * then parameters. Parts that were not captured stay null or default, and the animator restore
 * steps skip null fields.
 */
using System.Collections.Generic;
using UnityEngine;

public class MBProxy
{
    public Vector3 pos;
    public Vector3 rotation;
    public List<MBConverter.AnimParam> animParams;
    public Dictionary<int, MBConverter.AnimatorState> stateInfoByLayer;
    public PlayableProxy playable;

    /// <summary>
    /// Sets only the world position. If savePosition was false, pos is Vector3.zero and the object
    /// moves to the origin.
    /// </summary>
    public void Restore( MonoBehaviour mb )
    {
        mb.transform.position = pos;
    }

    public void RestoreAnim( MonoBehaviour mb )
    {
        Animator animator = mb.GetComponent<Animator>();
        RestoreAnim( animator );
    }

    public void RestoreAnim( IMonoBehaviour mb )
    {
        Animator animator = mb.transform.GetComponent<Animator>();
        RestoreAnim( animator );
    }

    /// <summary>
    /// Either part is skipped when it is null. That happens when saveAnimator was off, when the
    /// animator had no parameters, or when the IMonoBehaviour overload found no Animator.
    /// </summary>
    public void RestoreAnim( Animator anim )
    {
        if ( stateInfoByLayer != null )
        {
            RestoreAnimState( anim );
        }

        if(animParams != null)
        {
            RestoreAnimParams( anim );
        }
    }

    /// <summary>
    /// Triggers were captured as a bool: true sets the trigger again and false clears any pending
    /// one. Parameter types outside the four cases are ignored.
    /// </summary>
    private void RestoreAnimParams( Animator anim )
    {
        for ( int j = 0; j < animParams.Count; j++ )
        {
            MBConverter.AnimParam param = animParams[j];
            switch ( param.type )
            {
                case AnimatorControllerParameterType.Int:
                    anim.SetInteger( param.paramName, param.intValue );
                    break;

                case AnimatorControllerParameterType.Float:
                    anim.SetFloat( param.paramName, param.floatValue );
                    break;

                case AnimatorControllerParameterType.Bool:
                    anim.SetBool( param.paramName, param.boolValue );
                    break;

                case AnimatorControllerParameterType.Trigger:
                    if ( param.boolValue )
                    {
                        anim.SetTrigger( param.paramName );
                    }
                    else
                    {
                        anim.ResetTrigger( param.paramName );
                    }

                    break;
            }
        }
    }

    /// <summary>
    /// Each layer jumps to its saved state hash at its saved normalized time. Animator.speed is a
    /// single value for the whole animator, so after the loop it holds the speed saved for the
    /// layer enumerated last.
    /// </summary>
    private void RestoreAnimState( Animator anim )
    {
        foreach ( KeyValuePair<int, MBConverter.AnimatorState> item in stateInfoByLayer )
        {
            int layer = item.Key;
            MBConverter.AnimatorState state = item.Value;
            anim.speed = state.speed;
            anim.Play( state.shortNameHash, layer, state.time );
        }
    }
}

public static class MBConverter
{
    public class AnimParam
    {
        public AnimatorControllerParameterType type;
        public string paramName;
        public int intValue;
        public float floatValue;
        public bool boolValue;

        public AnimParam()
        {

        }

        /// <summary>
        /// Reads the current value of one parameter into the field for its type, and the other
        /// value fields keep their defaults. Triggers are read with GetBool.
        /// </summary>
        public AnimParam( Animator anim, string paramName, AnimatorControllerParameterType type )
        {
            this.type = type;
            this.paramName = paramName;
            switch ( type )
            {
                case AnimatorControllerParameterType.Int:
                    intValue = anim.GetInteger( paramName );
                    break;

                case AnimatorControllerParameterType.Float:
                    floatValue = anim.GetFloat( paramName );
                    break;

                case AnimatorControllerParameterType.Bool:
                case AnimatorControllerParameterType.Trigger:
                    boolValue = anim.GetBool( paramName );
                    break;
            }
        }
    }

    /// <summary>
    /// Per-layer snapshot. time is AnimatorStateInfo.normalizedTime, so 1.5 means one and a half
    /// passes through the state. speed is 1 when an instance is built without it.
    /// </summary>
    public class AnimatorState
    {
        public int shortNameHash;
        public float time;
        public float speed = 1;
    }

    /// <summary>
    /// By default only position is captured. Every other part needs its flag and otherwise stays
    /// null or zero in the proxy.
    /// </summary>
    public static MBProxy ConvertMB( MonoBehaviour mb, bool savePosition = true, bool saveAnimator = false, bool saveRotation = false, bool savePlayable = false )
    {
        MBProxy proxy = new MBProxy();
        if(savePosition) proxy.pos = mb.transform.position;
        if(saveRotation) proxy.rotation = mb.transform.rotation.eulerAngles;
        if ( saveAnimator )
        {
            Animator animator = mb.GetComponent<Animator>();
            proxy.stateInfoByLayer = SaveAnimState( animator );
            proxy.animParams = SaveAnimParams( animator );
        }

        if ( savePlayable )
        {
            proxy.playable = SavePlayable( mb.GetComponent<V_UnitAnimator>() );
        }

        return proxy;
    }

    public static MBProxy ConvertMB( IMonoBehaviour mb, bool savePosition = true, bool saveAnimator = false, bool saveRotation = false, bool savePlayable = false )
    {
        MBProxy proxy = new MBProxy();
        if ( savePosition ) proxy.pos = mb.transform.position;
        if ( saveRotation ) proxy.rotation = mb.transform.rotation.eulerAngles;
        if ( saveAnimator )
        {
            Animator animator = mb.transform.GetComponent<Animator>();
            // When the transform has no Animator, both animator fields stay null, and RestoreAnim
            // then has nothing to restore.
            if ( animator != null )
            {
                proxy.stateInfoByLayer = SaveAnimState( animator );
                proxy.animParams = SaveAnimParams( animator );
            }
        }

        if ( savePlayable )
        {
            proxy.playable = SavePlayable( mb.transform.GetComponent<V_UnitAnimator>() );
        }

        return proxy;
    }

    private static List<AnimParam> SaveAnimParams( Animator anim )
    {
        // Returns null rather than an empty list for an animator without parameters, which matches
        // the null check in MBProxy.RestoreAnim.
        if ( anim.parameters.Length == 0 ) return null;
        List<AnimParam> paramList = new List<AnimParam>();
        for ( int j = 0; j < anim.parameters.Length; j++ )
        {
            AnimatorControllerParameter ctrParam = anim.parameters[j];
            AnimParam param = new AnimParam( anim, ctrParam.name, ctrParam.type );
            paramList.Add( param );
        }

        return paramList;
    }

    /// <summary>
    /// Keys are layer indices from 0 to layerCount - 1; an animator with two layers yields keys 0
    /// and 1.
    /// </summary>
    private static Dictionary<int, AnimatorState> SaveAnimState( Animator anim )
    {
        Dictionary<int, AnimatorState> dic = new Dictionary<int, AnimatorState>();
        for ( int n = 0; n < anim.layerCount; n++ )
        {
            AnimatorStateInfo info = anim.GetCurrentAnimatorStateInfo( n );
            dic[n] = new AnimatorState
            {
                shortNameHash = info.shortNameHash,
                time = info.normalizedTime,
                speed = info.speed
            };
        }

        return dic;
    }

    /// <summary>
    /// Copies the index, name, time, speed, flip and event counters from the V_UnitAnimator and its
    /// current object.
    /// </summary>
    private static PlayableProxy SavePlayable( V_UnitAnimator playable )
    {
        return new PlayableProxy
        {
            index = playable.current.currentIndex,
            name = playable.currentName,
            time = playable.current.GetTime(),
            speed = playable.speed,
            flip = playable.flip,
            eventIndex = playable.current.eventIndex,
            eventCount = playable.current.eventCount,
            accumulatedLength = playable.current.accumulatedLength,
        };
    }
}

/// <summary>
/// Plain data filled by SavePlayable. time is a double because it comes from current.GetTime().
/// </summary>
public class PlayableProxy
{
    public string name;
    public int index;
    public double time;
    public float speed;
    public bool flip;
    public int eventIndex;
    public int eventCount;
    public float accumulatedLength;
}
