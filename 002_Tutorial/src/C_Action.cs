/*
 * Base controller for one unit's fight action: it keeps the action model, finds and checks
 * targets, requests paths, and charges mana and cooldown when a cast is committed. BeforeFight
 * resets per-fight state and fills the candidate list jc through DetermineTargets, which copies
 * the enemy team and subscribes to later insertions. ReadyToAct and FindValidTarget pick from jc.
 * Search asks CS_Paths for paths when no target is in range, and the answer comes back through
 * PathFound or PathFailed, which set the model's target and the unit's path flags. StartExecution,
 * CommitCast and EndAttackAnimation each reach MaybeCommitCast, which charges only at the point
 * chosen by CastCommitPoint.
 */
using Newtonsoft.Json.Linq;
using Pathfinding;
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class C_Action<TSkillModel> : IC_Action<TSkillModel>, IMultiPathRequester where TSkillModel : M_Action
{
	protected M_Session session;
	protected M_Unit unit;
	protected V_Unit view;
	protected C_Unit controller;
	protected virtual TSkillModel _model { get; private set; }
	public abstract string[] animationNames { get; }
	public abstract string BTName { get; }
	public abstract int priority { get; }
	/// <summary>
	/// The cooldown starts full, so the action is ready at once, in King of the Hill mode or for
	/// ally units. Otherwise BeforeFight sets it to zero.
	/// </summary>
	protected virtual bool ResetCooldownBeforeFight => 
		session.mode == GameMode.KingOfTheHill || unit.teamIdentity == Team.Ally;
	/// <summary>
	/// By default mana and cooldown are charged when the first animation ends.
	/// </summary>
	protected virtual CommitPoint CastCommitPoint => CommitPoint.EndFirstAnimation;
	public virtual bool adjustAnimationSpeed => false;
	public virtual float SkillRange => unit.range;
	TSkillModel IC_Action<TSkillModel>.Model => _model;
	/// <summary>
	/// Candidate targets. The list gets enemies from DetermineTargets and new enemies from its
	/// subscription. Dead or disposed units are pruned only in SortByDistance.
	/// </summary>
	protected List<M_Unit> jc = new List<M_Unit>();
	
	private SoundToken _soundToken = SoundToken.Empty;

    /// <summary>
    /// The cooldown is left as stored. Targets are filled here only when the session is already in
    /// the Fight stage; otherwise BeforeFight fills them.
    /// </summary>
    public C_Action(TSkillModel _model, M_Unit _unit, bool fromSave)
	{
		Construct(_model, _unit);
		if (session.stage == SessionStage.Fight)
			DetermineTargets();
		Init();
	}

	/// <summary>
	/// Parameters, when given, overwrite model fields. The elapsed cooldown is then set to the full
	/// cooldown, so a newly created action starts ready.
	/// </summary>
	public C_Action(TSkillModel model, M_Unit _unit, JObject parameters = null)
	{
		Construct(model, _unit);
		if (parameters != default && parameters.Count > 0)
			Model.Populate(_model, parameters);
		_model.elapsedCooldown = _model.cooldown;
		Init();
	}

	void Construct(TSkillModel model, M_Unit _unit)
	{
		_model = model;
		_model.controller = this;
		unit = _unit;
		session = Global.Root.session;
		controller = unit.fightController;
		view = unit.view;
		// The icon is looked up in the ActiveSkills meta first, and in Mutations if that lookup
		// throws. If the model's name is missing, the icon stays default. With a subType the
		// subType's Icon is read; otherwise Icon, then Default.Icon.
		if (_model.icon == default)
		{
			try
			{
				LoadIcon(Loader.data["Meta"]["ActiveSkills"]);
			}
			catch
			{
				LoadIcon(Loader.data["Meta"]["Mutations"]);
			}
		}
		void LoadIcon(JToken meta) => 
			_model.icon = ((JObject)meta).TryGetValue(_model.name, out JToken actionMeta) ?
					(model.subType != null ? actionMeta[model.subType].Value<string>("Icon") : actionMeta.Get("Icon", default(string)) ?? actionMeta.Get("Default.Icon", default(string))) : default;
			
		// Lets subclasses release their own subscriptions through OnDispose when the model is
		// disposed.
		_model.OnDispose += OnDispose;
	}

	protected virtual void Init()
	{

	}

	protected virtual void OnDispose()
	{

	}

	public virtual void SetAnimationParameters()
	{
		
	}

	/// <summary>
	/// The current target is kept if it is still attackable and in range. Otherwise the nearest
	/// valid candidate is taken, but only if it is in range. On false the model's target is left as
	/// it was.
	/// </summary>
	public virtual bool ReadyToAct()
	{
		var target = _model.target;
		if (target != null && target.canBeAttacked && InRange(target))
		{
			_model.searching = false;
			return true;
		}
		target = FindValidTarget();
		if (target != null && InRange(target))
		{
			_model.target = target;
			_model.searching = false;
			return true;
		}
		return false;
	}

	/// <summary>
	/// A cost of zero or less ignores the CantCast trait. A positive cost needs enough mana and no
	/// CantCast.
	/// </summary>
	public virtual bool IsEnoughMana() =>
		unit.mana >= _model.manaCost && (_model.manaCost <= 0 || !unit.traits.HasAny(Traits.CantCast));

	public bool IsNotOnCooldown() => _model.elapsedCooldown >= _model.cooldown;

	protected bool InRange(M_Unit other) => 
		InRange(view.tr.position, other, SkillRange);

	protected bool InRange(Vector3 pos, M_Unit other) => 
		InRange(pos, other, SkillRange);

	/// <summary>
	/// The distance is compared with both units' sizes plus the range. For example, sizes 10 and 12
	/// with range 50 count as in range up to a distance of 72.
	/// </summary>
	bool InRange(Vector3 pos, M_Unit other, float range) => 
		DistanceUtils.Distance(pos, other) <= unit.pixelSize + range + other.pixelSize;

	/// <summary>
	/// Reads the static positionToSortAgainst, which SortByDistance sets just before Sort. That one
	/// field is shared by every instance.
	/// </summary>
	private static int Compare(M_Unit left, M_Unit right)
	{
		var leftSquaredDistance = Vector3.SqrMagnitude(positionToSortAgainst - left.view.tr.position);
		var rightSquaredDistance = Vector3.SqrMagnitude(positionToSortAgainst - right.view.tr.position);
		return leftSquaredDistance > rightSquaredDistance ? 1 : leftSquaredDistance < rightSquaredDistance ? -1 : 0;
	}

	static Vector3 positionToSortAgainst;

	/// <summary>
	/// Invalid units are removed on each call, but the list is re-sorted at most every 0.5 s of
	/// fight time. For example, with the last sort at 3.2, a call at 3.5 returns the old order and
	/// a call at 3.8 sorts again.
	/// </summary>
	protected List<M_Unit> SortByDistance()
	{
		jc.RemoveAll(IsInvalidTarget);
		if (_model.lastSortTime + 0.5f > C_Fight.time)
			return jc;
		positionToSortAgainst = view.tr.position;
		jc.Sort(Compare);
		_model.lastSortTime = C_Fight.time;
		return jc;
	}

	protected virtual bool IsInvalidTarget(M_Unit target) => target.disposed || target.dead;

	/// <summary>
	/// Returns the nearest attackable candidate, or null if there is none. When priority targets
	/// exist, only those qualify.
	/// </summary>
	protected virtual M_Unit FindValidTarget()
	{
		jc = SortByDistance();
		var anyPriorityTargets = _model.priorityTargets.Count > 0;
		for (int i = 0; i < jc.Count; i++)
		{
			if (jc[i].canBeAttacked && (!anyPriorityTargets || _model.priorityTargets.Contains(jc[i])))
				return jc[i];
		}
		return null;
	}

	protected virtual void ApplyManaCost()
	{
		var manaCost = _model.manaCost;
		if (manaCost != 0)
			unit.Set(M_Unit._mana, unit.mana - manaCost);
	}

	public virtual void StartExecution()
	{
		// Recorded so the commit can set the elapsed cooldown to the time since the cast began.
		_model.castStartTime = C_Fight.time;
		view.LookAt(_model.target);
		view.Stop();
		MaybeCommitCast(CommitPoint.StartFirstAnimation);
		PlaySound();
	}

	public virtual void CommitCast() => 
		MaybeCommitCast(CommitPoint.Irrelevant);

	/// <summary>
	/// Irrelevant covers every point, so CommitCast always commits.
	/// </summary>
	[Flags] protected enum CommitPoint { None = 1 << 0, StartFirstAnimation = 1 << 1, EndFirstAnimation = 1 << 2, Irrelevant = None | StartFirstAnimation | EndFirstAnimation }

	/// <summary>
	/// Charges mana and sets the elapsed cooldown only when the given point overlaps
	/// CastCommitPoint. For example, a cast started at 10.0 and committed at 10.6 gets an elapsed
	/// cooldown of 0.6, so time spent animating counts toward the cooldown.
	/// </summary>
	protected void MaybeCommitCast(CommitPoint point)
	{
		if ((point & CastCommitPoint) != 0)
		{
			ApplyManaCost();
			_model.Set(M_Action._elapsedCooldown, C_Fight.time - _model.castStartTime);
		}
	}

	protected virtual void PlaySound() => PlaySound(_model.name);

	protected void PlaySound(string name) => 
		_soundToken = Services.SoundFX.PlayOneShot(unit, name);

	protected void PlaySound(string name, int index) =>
		_soundToken = Services.SoundFX.PlayOneShot(unit, name, index);

	/// <summary>
	/// Clearing the target makes the next ReadyToAct or Search choose again.
	/// </summary>
	public virtual bool IsStillApplicable()
	{
		if (!unit.canAct || _model.target == null || !_model.target.canBeAttacked)
		{
			_model.target = null;
			return false;
		}
		return true;
	}

	public virtual void EndAttackAnimation()
	{
		MaybeCommitCast(CommitPoint.EndFirstAnimation);
		Interact();
	}

	protected virtual void Interact()
	{
		CS_Damage.Apply(CreateDamage()).Dispose();
	}

	/// <summary>
	/// Subclasses that keep the base Interact must override this.
	/// </summary>
	protected virtual M_Damage CreateDamage()
	{
		throw new Exception($"CreateDamage on base {nameof(C_ActiveSkill<M_ActiveSkill>)} class should not be called");
	}

	public virtual void OnFinish()
	{
		
	}

	public virtual void OnAbort()
    {
        // Stops the sound started in StartExecution and leaves the empty token, so a second abort
        // does nothing new.
        _soundToken?.Interrupt();
        _soundToken = SoundToken.Empty;
    }

	/// <summary>
	/// Schedules the next search 0.4 to 0.6 s ahead. Returns true if the unit already has a new
	/// path or a path request was made, and false with the target cleared if there are no usable
	/// candidates. The pooled list is released here only when it is empty; otherwise it goes to
	/// RequestPath.
	/// </summary>
	public bool Search()
	{
		_model.nextSearchTime = C_Fight.time + Global.rnd.Next(.4f, .6f);
		if (unit.hasNewPath)
			return true;
		
		_model.searching = true;

		if (jc.Count == 0)
		{
			_model.target = null;
			return false;
		}
		var pathTargets = FillPathTargetsList();
		if (pathTargets.Count == 0)
		{
			ListPool<M_Unit>.Release(pathTargets);
			_model.target = null;
			return false;
		}
		CS_Paths.RequestPath(unit, pathTargets, this);
		return true;
	}

	/// <summary>
	/// Uses the same filter as FindValidTarget but collects every match, in jc order.
	/// </summary>
	protected virtual List<M_Unit> FillPathTargetsList()
    {
		var pathTargets = ListPool<M_Unit>.Claim(jc.Count);
		bool anyPriorityTargets = _model.priorityTargets.Count > 0;
		for (int i = 0; i < jc.Count; i++)
		{
			if (!anyPriorityTargets || _model.priorityTargets.Contains(jc[i]))
				if (jc[i].canBeAttacked)
					pathTargets.Add(jc[i]);
		}
		return pathTargets;
	}

	/// <summary>
	/// Path i is usable if it has points, still has at least two after CS_Paths.Modify, and its
	/// last point puts the unit in range of the target.
	/// </summary>
	protected bool CheckPath(MultiTargetPath path, M_Unit target, int i)
	{
		var vectorPath = path.vectorPaths[i];
		if (vectorPath == default || vectorPath.Count == 0)
			return false;
		CS_Paths.Modify(vectorPath, path.nodePaths[i], unit, target);
		if (vectorPath == default || vectorPath.Count < 2)
			return false;
		if (!InRange(vectorPath[vectorPath.Count - 1], target))
			return false;
		return true;
	}

	public void BeforeFight()
	{
		_model.target = null;
		_model.searching = false;
		// Negative infinity makes the first search and the first sort of a fight run at once.
		_model.nextSearchTime = _model.lastSortTime = float.NegativeInfinity;
		if (ResetCooldownBeforeFight)
			_model.Set(M_Action._elapsedCooldown, _model.cooldown);
		else
			_model.Set(M_Action._elapsedCooldown, 0);
		DetermineTargets();
	}

	/// <summary>
	/// Adds frame time only while the elapsed cooldown is below the cooldown, so it can end up to
	/// one frame's time above it.
	/// </summary>
	public virtual void Update()
	{
		var time = _model.elapsedCooldown;
		if (time < _model.cooldown)
			_model.Set(M_Action._elapsedCooldown, time + Time.deltaTime);
	}

	/// <summary>
	/// Drops the enemy-insertion subscription and leaves the action ready outside fights.
	/// </summary>
	public virtual void AfterFight()
    {
		_model.target = null;
		targetsSub.Unsubscribe();
		_model.Set(M_Action._elapsedCooldown, _model.cooldown);
		_model.priorityTargets.Clear();
	}

	/// <summary>
	/// If there is no enemy team, the list stays empty and no subscription is made. The lambda's
	/// unit parameter is the inserted enemy, not this action's unit.
	/// </summary>
	protected virtual void DetermineTargets()
    {
		jc.Clear();
        if (unit.team.enemy == default)
            return;
        jc.InsertRange(0, unit.team.enemy.units);
		targetsSub = unit.team.enemy.Get(M_Team._units).Cast<ListObservable<M_Unit>>().SubscribeToInserted((M_Unit unit) =>
        {
            jc.Add(unit);
        });
	}

	protected SubscriptionToken targetsSub;

	protected bool ClipAvailable(string clipName) => view.animator.HasClip(clipName);

	public virtual bool OnChanneling() => true;

	public virtual bool SetTarget() => false;

	/// <summary>
	/// Results are ignored once the model is disposed or no search is pending. The loop starts at
	/// -1 so the pathfinder's chosenTarget is checked first, then every other index; with
	/// chosenTarget 2 and four paths the order is 2, 0, 1, 3. A candidate already in range becomes
	/// the target with no path. Otherwise the first candidate whose path passes CheckPath is chosen
	/// and its path goes to the unit.
	/// </summary>
	void IMultiPathRequester.PathFound(MultiTargetPath path, List<M_Unit> pathTargets)
	{
		if (_model.disposed)
			return;
		if (!_model.searching)
			return;
		_model.searching = false;

		if ((unit.team != null && unit.team.enemy.units.Count == 0) || jc.Count == 0)
		{
			unit.hasValidPath = false;
			return;
		}
		_model.target = null;
		if (unit.cantMove)
			return;
		// Path indices map one to one onto pathTargets, so a size mismatch aborts.
		if (pathTargets.Count != path.vectorPaths.Length)
			return;
		if (AstarPath.active == default)
			return;

		var chosenPath = -1;
		var chosenTarget = path.chosenTarget;
		for (int i = -1; i < path.vectorPaths.Length; i++)
		{
			if (i == chosenTarget)
				continue;
			int index = i == -1 ? chosenTarget : i;
			var candidateTarget = pathTargets[index];
			if (candidateTarget.disposed || !candidateTarget.canBeAttacked)
				continue;
			if (InRange(candidateTarget))
			{
				_model.target = candidateTarget;
				return;
			}
			if (CheckPath(path, pathTargets[index], index))
			{
				chosenPath = index;
				break;
			}				
		}
		if (chosenPath == -1)
		{
			unit.hasValidPath = false;
			return;
		}
		CS_Paths.ChoosePath(path, chosenPath);
		_model.target = pathTargets[chosenPath];

		unit.hasNewPath = unit.hasValidPath = true;
		unit.path = path;
	}

	/// <summary>
	/// Resets the search so a later Search can try again.
	/// </summary>
	void IMultiPathRequester.PathFailed()
	{
		_model.target = null;
		_model.searching = false;
		unit.hasValidPath = false;
	}
}
