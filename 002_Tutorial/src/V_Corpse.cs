using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Playables;

/// <summary>
/// What stays of a dead unit in its room: the last frame of the clip the unit died in, facing the
/// way it faced, on the walls layer. Rebuilt from M_Corpse when a saved room is entered again.
/// </summary>
public class V_Corpse : MonoBehaviour
{
    private SpriteRenderer sr;
    private PlayableGraph graph;

    private void Awake()
    {
        sr = GetComponent<SpriteRenderer>();
    }

    public async UniTask Init(M_Corpse corpse)
    {
        corpse.view = this;
        transform.position = corpse.pos;
        sr.flipX = corpse.flip;
        sr.sortingLayerName = "Walls";

        // Clips are found like V_UnitAnimator finds them: by the unit type, the prefab name before
        // its first '_', with the universal clips as fallback.
        var delimiter = corpse.prefabName.IndexOf('_');
        var type = delimiter != -1 ? corpse.prefabName.Substring(0, delimiter) : corpse.prefabName;
        var own = MultiAssetContainer<AnimationClip>.Get($"UnitAnimations/{type}");
        var universal = MultiAssetContainer<AnimationClip>.Get("UnitAnimations/Universal");
        await UniTask.WhenAll(own.LoadAsync(), universal.LoadAsync());

        // The room may have been left, or the corpse removed, while the clips loaded.
        if (this == null || corpse.disposed)
            return;

        var clip = own.Find(corpse.clipName) ?? universal.Find(corpse.clipName);
        if (clip == null)
            return;

        graph = PlayableGraph.Create();
        var output = AnimationPlayableOutput.Create(graph, "Corpse", GetComponent<Animator>());
        var playable = AnimationClipPlayable.Create(graph, clip);
        output.SetSourcePlayable(playable);
        playable.SetTime(clip.length);
        playable.Pause();
        graph.Evaluate();
    }

    private void OnDestroy()
    {
        if (graph.IsValid())
            graph.Destroy();
    }
}
