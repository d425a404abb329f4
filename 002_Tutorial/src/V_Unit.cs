/*
 * Drives the scene object of one unit. Awake gathers its components, mount points, contact area
 * and projectile origins. Setup then loads the shadow and sizes the tile buffers, and Init binds
 * the view to its model, which must already be assigned because Setup reads model.cellSize.
 * Movement, knockback, death, upgrade and corpse handling pass through OccupyCurrentPosition.
 * While the unit stands still, it registers the model in CS_Paths.nodeSets for each grid node
 * under it across three graphs, and it removes the model when the unit moves. Projectile launches
 * publish fight-controller events before and after the pool creates the effect.
 */
using System.Collections.Generic;
using UnityEngine;
using MEC;
using System.Collections;
using Pathfinding.RVO;
using Pathfinding;
using System;
using UnityEngine.AddressableAssets;
using Cysharp.Threading.Tasks;

public class V_Unit:MonoBehaviour
{
    /// <summary>
    /// Set by StaticSetup, which must run before any knockback raycast uses these masks.
    /// </summary>
    public static LayerMask defaultMask, unitsMask, unitSelectorsMask, defaultWithUnitsMask;
    private readonly Dictionary<UnitPoint, Transform> mountPoints = new Dictionary<UnitPoint, Transform>();
    [System.NonSerialized] public Transform tr;
    [System.NonSerialized] public UnitMovement pathfinder;
    [System.NonSerialized] public RVOController rvo;
    [System.NonSerialized] public V_UnitAnimator animator;
    [System.NonSerialized] public CircleCollider2D col;
    private SpriteRenderer sr;
    [System.NonSerialized] public V_HealthBar healthBar;
    private MaterialPropertyBlock propBlock;
    private V_UnitShadow shadow;
    [System.NonSerialized] public M_Unit model = null;
    [System.NonSerialized] public NodeCanvas.BehaviourTrees.BehaviourTreeOwner tree = null;

    #region Editor Properties
    [SerializeField] private bool flashOnDamage = true;
    [SerializeField] private ShadowSize shadowSize;
    [SerializeField] private bool hideShadow;
    [SerializeField] private bool ranged;
    public AssetReferenceGameObject projectileReference;
    public string critSound="[None]";
    public string attackSound = null;
    public string deathSound = null;
    public string despawnSound = "[None]";
    #endregion

    public static void StaticSetup()
    {
        defaultMask = LayerMask.GetMask("Default");
        unitsMask = LayerMask.GetMask("Units");
        unitSelectorsMask = LayerMask.GetMask("UnitSelectors");
        defaultWithUnitsMask = LayerMask.GetMask("Default", "Units");
    }

    // Contact area
    private Vector3[] contactArea;

    // Projectile origins
    private Dictionary<bool, Dictionary<int, Transform>> projectileOrigins;

    // Flashing
    private CoroutineHandle tintHandle;

    // Knockback  
    RaycastHit2D[] hits = new RaycastHit2D[1];

    // Tile occupation
    private const int graphCount = 3;
    /// <summary>
    /// Number of nodes found per graph at the last stop; the release step walks the same buffer
    /// entries.
    /// </summary>
    private int[] bufferLength = new int[graphCount];
    /// <summary>
    /// True while the model is registered on nodes. OccupyCurrentPosition returns early when asked
    /// for the state it already has.
    /// </summary>
    private bool stopped = false;
    private Bounds bounds;
    private GridNodeBase[][] buffer;

    /// <summary>
    /// Relies on the shadow loaded in Setup.
    /// </summary>
    public bool IsSelected => shadow.IsSelected;

    private void Awake()
    {
        if(projectileReference != null && !string.IsNullOrWhiteSpace(projectileReference.AssetGUID))
            projectileReference.LoadAssetAsync();

        MBUtils.Components(this, out pathfinder, out rvo, out tree, out animator, out sr, out col, out tr);
        // Clears the sprite and sets the flash strength here; damage later toggles only the _Flash
        // value.
        sr.sprite = null;
        propBlock = new MaterialPropertyBlock(); sr.GetPropertyBlock(propBlock);
        propBlock.SetFloat("_FlashAmount", 0.2f); sr.SetPropertyBlock(propBlock);

        // NOTE: Assumes units hierarchy is /root/point/[UnitPoint]
        var pointsRoot = tr.Find("Points");
        if (pointsRoot)
        {
            EnumUtils.ForEach<UnitPoint>(unit =>
            {
                // Each UnitPoint value is looked up as a child named after it under Points, and
                // absent points are skipped.
                var point = pointsRoot.Find(EnumUtils.ToString(unit));
                if (!point)
                    return;
                mountPoints.Add(unit, point);
            });

            if (mountPoints.ContainsKey(UnitPoint.Contact))
            {
                // The Contact point needs children named BL and TR; their local positions bound
                // the random contact points.
                contactArea = new Vector3[2] {
                    mountPoints[UnitPoint.Contact].Find("BL").localPosition,
                    mountPoints[UnitPoint.Contact].Find("TR").localPosition
                };
            }
        }

        // Get projectile origins list if exists
        if (ranged && mountPoints.TryGetValue(UnitPoint.ProjectileOrigins, out var projParent))
        {
            projectileOrigins = DictionaryPool<bool, Dictionary<int, Transform>>.Claim(2);
            projectileOrigins.Add(true, DictionaryPool<int, Transform>.Claim(4));
            projectileOrigins.Add(false, DictionaryPool<int, Transform>.Claim(4));
            foreach (Transform proj in projParent)
            {
                var stringName = proj.name;
                // Origins whose name starts with attack-L go in the true bucket and all others in
                // false, indexed by the last character parsed as a digit, so attack-L2 becomes
                // [true][2]. LaunchProjectile picks the bucket by animator.flip.
                projectileOrigins[stringName.StartsWith("attack-L")]
                    .Add(int.Parse(stringName.Substring(stringName.Length - 1)), proj);
            }
        }
    }

    public async UniTask Setup()
    {
        await LoadShadow();
        // The radius is tripled for one-cell units and doubled otherwise. With pathfinder radius 4
        // and cellSize 1, the radius is 12, giving a buffer of (12/6 + 2)^2 = 16 nodes per graph.
        var radius = pathfinder.radius * (2 + (model.cellSize == 1 ? 1 : 0));
        bounds = new Bounds(tr.position, new Vector3(radius, radius, 1));
        var bufferSize = Mathf.RoundToInt( Mathf.Pow(((Mathf.RoundToInt(radius) / 6) + 2), 2));
        buffer = new GridNodeBase[3][];
        for (var i = 0; i < graphCount; i++)
            buffer[i] = new GridNodeBase[bufferSize];
    }

    private async UniTask LoadShadow()
    {
        var shadowPrefab = await AssetContainer<GameObject>.Get($"Shadows/{shadowSize}").LoadAsync();
        // Unity's overloaded equality makes a destroyed component compare equal to null, so a view
        // destroyed during the load stops here.
        if (this == null)
            return;
        shadowPrefab = Instantiate(shadowPrefab, transform);
        shadow = shadowPrefab.GetComponent<V_UnitShadow>();
    }

    public void Init()
    {
        healthBar = Services.HealthBars.Create(this, model);
        // Enemies of a player class get the palette swap, which requires the component; other
        // units unswap only if the component exists.
        if (model.teamIdentity == Team.Enemy && model.isPlayerClass)
            GetComponent<PaletteSwap>().Swap();
        else GetComponent<PaletteSwap>()?.Unswap();
        if(Utils.IsTestUnit(model))
            Utils.ShowAsTestUnit(this).Forget();
        var owner = model;
        model.Get<Traits>(M_Unit._traits).Cast<EnumObservable<Traits>>().Subscribe(Traits.Hidden, hidden =>
        {
            // The captured owner lets a reused view ignore trait changes from a model it no longer
            // shows.
            if (model != owner)
                return;
            gameObject.SetActive(!hidden);
        });
        model.Get<Traits>(M_Unit._traits).Cast<EnumObservable<Traits>>().Subscribe(Traits.Unrendered, hidden => 
        {
            if (model != owner)
                return;
            sr.enabled = !hidden;
        });
        gameObject.SetActive(!model.hidden);
        shadow.Init(this, !hideShadow);
        GetComponentInChildren<V_UnitSelector>().Init();
        GetComponent<V_AnimationEventReceiver>()?.Init();
        col.enabled = true;
    }

    public void LookAt(M_Unit target)
    {
        if (target != null)
            animator.SetDirection(tr.transform.position, target.view.tr.position);
    }

    public void LookAt(Vector3 target)
    {
        animator.SetDirection(tr.transform.position, target);
    }

    public void Stop()
    {
        // Local avoidance stays on while stopped during a fight and is switched off in any other
        // stage.
        if(Global.Root.session.stage != SessionStage.Fight)
            rvo.enabled = false;
        OccupyCurrentPosition(stop: true);
        pathfinder.Stop();
    }

    public void Move(Path path, bool enableRVO = true)
    {
        rvo.enabled = enableRVO;
        // Releases the node registration before the unit follows the path.
        OccupyCurrentPosition(false);
        pathfinder.SetPath((ABPath)path);
    }

    public void LaunchProjectile(M_Damage damage)
    {
        // Relies on projectile origins having been found in Awake; the direction flip picks the
        // side and variantIndex picks the origin index.
        var origin = projectileOrigins[animator.flip][animator.variantIndex];
        var projEffect = M_Effect.Get<M_ProjectileEffect>();
        // This overload sets no source or target, only damage.
        projEffect.source = projEffect.target = null;
        projEffect.damage = damage;
        model.fightController.PublishBeforeProjectileCreated(projEffect);
        Services.PrefabEffectPool.Create(projEffect, projectileReference, origin.position);
        model.fightController.PublishProjectileCreated(projEffect);
    }

    public M_ProjectileEffect LaunchProjectile(M_Unit destination, string projectileAddress = null)
    {
        // Non-ranged units launch from their own transform; ranged units need the origins found in
        // Awake.
        var origin = ranged ? projectileOrigins[animator.flip][animator.variantIndex] : transform;
        var projEffect = M_Effect.Get<M_ProjectileEffect>();
        projEffect.damage = null;
        projEffect.source = model;
        projEffect.target = destination;
        model.fightController.PublishBeforeProjectileCreated(projEffect);
        projEffect = (projectileAddress == null) ?
            Services.PrefabEffectPool.Create(projEffect, projectileReference, origin.position) as M_ProjectileEffect :
            Services.PrefabEffectPool.Create(projEffect, projectileAddress, origin.position) as M_ProjectileEffect;
        model.fightController.PublishProjectileCreated(projEffect);
        return projEffect;
    }

    public void Die()
    {
        pathfinder.Stop();
        // Units with the DeSpawning trait play the despawn sound instead of the death sound.
        var sfx = model.traits.Has(Traits.DeSpawning) ?
            despawnSound : deathSound;
        Services.SoundFX.PlayOneShot(model, sfx);
    }

    public void Corpse()
    {
        OccupyCurrentPosition(stop: false);
        rvo.enabled = false;
        col.enabled = false;
        ReleaseHealthBar();
        sr.sortingLayerName = "Walls";
        sr.enabled = true;
        var pos = tr.position;
        // Rounds to whole units; for example, (3.6, -1.2, 0) becomes (4, -1, 0).
        tr.position = new Vector3(Mathf.Round(pos.x), Mathf.Round(pos.y), Mathf.Round(pos.z));
    }

    public void StartUpgrade()
    {
        Services.SoundFX.PlayOneShot(model, "upgrade");
    }

    public void FinishUpgrade()
    {
        OccupyCurrentPosition(false);
        Services.UnitPool.Release(model.prefabName, this);
    }

    private void ReleaseHealthBar()
    {
        MBUtils.Ref(healthBar)?.Release();
        healthBar = null;
    }

    public void DoDestroy()
    {
        ReleaseHealthBar();
        // Clearing stopped lets the next OccupyCurrentPosition(true) on a reused view run instead
        // of returning early.
        stopped = false;
    }

    private void OnDestroy()
    {
        DoDestroy();
    }

    public void OnRelease()
    {
        DoDestroy();
        // Restores defaults that Corpse and combat change, so the pooled view is ready for another
        // model.
        sr.sortingLayerName = "World";
        shadow.Deselect();
        MBUtils.Ref(tree)?.StopBehaviour();
        Destroy(tree);
        animator.Stop();
        rvo.enabled = true;
        pathfinder.Stop();
        tree = null;
        model = null;
    }

    public void StartKnockbackFly()
    {
        OccupyCurrentPosition(false);
        pathfinder.Stop();
    }

    public bool KnockbackFly(Vector2 dir, float speed)
    {
        // Flying ignores other units, since only the default layer can stop it. A hit returns true
        // without moving.
        var delta = RaycastForKnockback(dir, speed * Time.deltaTime, defaultMask, out var collision);
        if (collision)
            return true;
        var pos = tr.position + ((Vector3)dir * delta);
        tr.position = pos;
        return false;
    }

    public bool KnockbackPush(Vector2 dir, float speed)
    {
        // A push is blocked by units as well, unless the knockback overrides attributes.
        var delta = RaycastForKnockback(dir, speed * Time.deltaTime, model.knockback.overrideAttributes ? defaultMask : defaultWithUnitsMask, out var collision);
        if (collision)
            return true;
        var pos = tr.position + ((Vector3)dir * delta);
        tr.position = pos;
        // Releasing and then re-occupying moves the registration to the new position; a single
        // call would return early because the state is unchanged.
        OccupyCurrentPosition(false);
        OccupyCurrentPosition(true);
        return false;
    }

    private float RaycastForKnockback(Vector2 dir, float delta, LayerMask mask, out bool collision)
    {
        // The ray runs from the centre to pixelSize past the step. With pixelSize 8 and delta 2 it
        // casts 10, and a hit at 9 gives min(2, 9 - 8) = 1. The hits array holds only the first
        // hit.
        var raySize = model.pixelSize + delta;
        var hitCount = Physics2D.RaycastNonAlloc(tr.position, dir, hits, raySize, mask);
        collision = false;
        if (hitCount > 0)
        {
            collision = true;
            raySize = Mathf.Min(raySize, hits[0].distance);
        }
        return Mathf.Min(delta, raySize - model.pixelSize);
    }

    public void GetDamage()
    {
        if (!flashOnDamage)
            return;
        if (Global.Root.settings.flash)
        {
            sr.GetPropertyBlock(propBlock);
            propBlock.SetFloat("_Flash", 1);
            sr.SetPropertyBlock(propBlock);
            // Overwrite restarts the 0.2 second reset on each hit, so the flash lasts until 0.2
            // seconds after the latest one.
            tintHandle = Timing.RunCoroutineSingleton(_TintBack(), tintHandle, SingletonBehavior.Overwrite);
        }
    }

    private IEnumerator<float> _TintBack()
    {
        yield return Timing.WaitForSeconds(0.2f);
        sr.GetPropertyBlock(propBlock);
        propBlock.SetFloat("_Flash", 0);
        sr.SetPropertyBlock(propBlock);
    }

    public void Select()
    {
        shadow.Select();
    }

    public void Deselect()
    {
        if (model == null || model.disposed)
            return;
        shadow.Deselect();
    }

    public void OccupyCurrentPosition(bool stop)
    {
        if (stopped == stop)
            return;
        stopped = stop;
        // Only a stop recentres the bounds and queries nodes; a release reuses the nodes found at
        // that stop.
        if(stop)
            bounds.center = tr.position;
        for (var i = 0; i < graphCount; i++)
        {
            if (stop)
                bufferLength[i] = CS_Paths.graphs[i].GetNodesInRegion(
                    CS_Paths.graphs[i].GetRectFromBounds(bounds),
                    buffer[i]);
            for (var x = 0; x < bufferLength[i]; x++)
            {
                var node = buffer[i][x];
                if (!CS_Paths.nodeSets.TryGetValue(node, out var set))
                {
                    set = HashSetPool<M_Unit>.Claim();
                    CS_Paths.nodeSets.Add(node, set);
                }
                // Node sets are claimed from a pool on first use and released once their last unit
                // leaves.
                if (stop)
                    set.Add(model);
                else
                {
                    set.Remove(model);
                    if (set.Count == 0)
                    {
                        CS_Paths.nodeSets.Remove(node);
                        HashSetPool<M_Unit>.Release(set);
                    }
                }
            }
        }
    }

    public Vector3 GetContactPoint()
    {
        // Bounds are truncated to int, so -2.7 becomes -2, and z is always 0. This needs the
        // contact area built in Awake.
        var min = contactArea[0];
        var max = contactArea[1];
        return new Vector3(
            Global.rnd.NextInclusive((int)min.x, (int)max.x), 
            Global.rnd.NextInclusive((int)min.y, (int)max.y), 0);
    }

    public bool TryGetUnitPoint(UnitPoint pointType, out Transform point)
    {
        return mountPoints.TryGetValue(pointType, out point);
    }
}
