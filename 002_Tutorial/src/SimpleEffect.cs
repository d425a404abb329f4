/*
 * Pooled sprite-animation effect. Each instance plays one clip through its own override of a
 * shared animator controller, is placed relative to a transform by Init, and goes back to its
 * SimpleEffectPool through DoDestroy. Init depends on the override controller and sprite renderer
 * that Awake sets up.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;

public class SimpleEffect : MonoBehaviour, IDestroyable
{
    public RuntimeAnimatorController animatorController;

    #region Backing fields
    private Animator anim;

    private AnimatorOverrideController overrideController;
    [System.NonSerialized] public SimpleEffectPool pool;
    private SpriteRenderer sr;
    #endregion

    #region Unity Events
    void Awake()
    {
        anim = GetComponent<Animator>();
        // A per-instance override lets each effect swap in its own clip without altering the
        // shared controller.
        overrideController = new AnimatorOverrideController(animatorController);
        anim.runtimeAnimatorController = overrideController;

        sr = GetComponent<SpriteRenderer>();
    }
    #endregion

    #region Configuration
    public void Init(AnimationClip clip, Transform tParent, bool parent, string layer, int order, Material mat)
    {
        // Replaces whatever clip the controller uses under the name SimpleEffectAnimation with the
        // requested clip.
        overrideController["SimpleEffectAnimation"] = clip;

        if (parent)
        {
            transform.parent = tParent;
        }
        else
        {
            // Unparented effects are detached and moved into the scene Loader registers as Fight.
            // They still start at tParent's position below.
            this.transform.parent = null;

            SceneManager.MoveGameObjectToScene(this.gameObject, Loader.scenes["Fight"]);
        }
        
        transform.position = tParent.position;

        gameObject.SetActive(true);

        sr.sortingLayerName = layer;
        sr.sortingOrder = order;
        sr.material = mat;
    }
    #endregion

    #region API
    public void DoDestroy()
    {
        gameObject.SetActive(false);
        // Reparenting under the pool before Release keeps idle effects grouped under the pool, the
        // same place ReclaimAll puts them.
        this.transform.parent = pool.transform;
        pool.Release(this);
    }
    #endregion
}
