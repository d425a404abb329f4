/*
 * Tracks the team's food and hunger. Each Move spends one move, and as moves run out the hunger
 * level climbs through the thresholds in model.moves. Each step applies damage and armor penalties
 * to team units through one combined status per unit. Feed spends food equal to the team size to
 * refill moves and lift the penalties. Subscriptions on the team's unit list give inserted units
 * the current hunger status and keep the feeding cost equal to the unit count, both ignored during
 * a fight.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;

public class C_Food {
    private M_Food model;
    private M_Session session;
    private static readonly IC_Status<M_CombinedStatus> _statusController = M_Status.LookForController<M_CombinedStatus>();

    /// <summary>
    /// New game only, after the chained constructor has wired subscriptions: moves[0] is the full
    /// move budget, the last entry becomes movesPerStage, and three ratios start full.
    /// </summary>
    public C_Food(M_Food _model) : this(_model, false) {
        model.maxMoves = model.moves[0];
        model.movesLeft = model.maxMoves;
        model.canMove = true;
        model.movesPerStage = model.moves[model.moves.Count - 1];

        model.ratios.Add(1f);
        model.ratios.Add(1f);
        model.ratios.Add(1f);
    }

    public C_Food(M_Food _model, bool fromSave) {
        model = _model;
        model.controller = this;
        session = Global.Root.session;
        var units = session.team.Get(M_Team._units).Cast<ListObservable<M_Unit>>();
        units.SubscribeToInserted(OnUnitsChange);
        units.SubscribeToCount(OnCountChanged);
        new C_HungerTooltip(model);
        new C_SacrificeTooltip(model);
    }

    /// <summary>
    /// The first child is the damage penalty and the second the armor penalty; Move depends on that
    /// child order when it updates them.
    /// </summary>
    private M_CombinedStatus ConstructStatus(M_Unit unit) {
        var hungerStatus = _statusController.CreateStatus(
            statusOwner: unit,
            scope: StatusScope.Permanent,
            priority: StatusPriority.Permanent,
            referenceModel: model,
            source: "Hunger"
        );
        
        M_StatBonusStatus status = M_Status.LookForController<M_DamageBonusStatus>().CreateStatus(
            statusOwner: unit,
            scope: StatusScope.None,
            priority: StatusPriority.None,
            referenceModel: null,
            source: "Hunger"
        );
        status.Setup(-model.damagePenalty, true);
        hungerStatus.AddChild(status);
        
        status = M_Status.LookForController<M_ArmorBonusStatus>().CreateStatus(
            statusOwner: unit,
            scope: StatusScope.None,
            priority: StatusPriority.None,
            referenceModel: null,
            source: "Hunger"
        );
        status.Setup(-model.armorPenalty, true);
        hungerStatus.AddChild(status);
        unit.Commit(M_Unit._statuses);

        return hungerStatus;
    }
    
    private void OnUnitsChange(M_Unit unit) {
        if (session.stage == SessionStage.Fight) { return; }
        // Reuses the unit's existing hunger status for this food model or builds one, but
        // activates it only while hunger is above 0.
        var status = _statusController.GetStatus(unit, model) ?? ConstructStatus(unit);
        if (model.hungerLevel > 0) {
            _statusController.Activate(status);
        }
    }
    
    public void OnCountChanged(int count) {
        if (session.stage == SessionStage.Fight) { return; }
        // The food needed for one feeding equals the number of units in the team.
        model.needed = count;
        // Feeding needs enough food and at least one spent move, so a full move budget cannot be
        // refilled.
        model.canFeed = model.amount >= model.needed && model.movesLeft < model.maxMoves;
        model.Commit();
    }

    public bool CanMove() {
        return model.canMove;
    }

    public void Move() {
        model.movesLeft -= 1;
        // At 0 moves left, moving is blocked until Feed.
        model.canMove = model.movesLeft > 0;
        model.canFeed = model.amount >= model.needed && model.movesLeft < model.maxMoves;
        var prevHungerLevel = model.hungerLevel;
        // Takes the highest index whose threshold is at or above movesLeft; with moves = [10, 6,
        // 3] and 5 moves left, indices 0 and 1 match, so hunger becomes 1. If nothing matches, the
        // level stays as it was.
        for (var i = 0; i < model.moves.Count; ++i) {
            if (model.movesLeft <= model.moves[i]) {
                model.hungerLevel = i;
            }
        }
        // Penalties are re-applied only on a level change: each live unit's status is deactivated,
        // its two children get the new penalties, and it is activated again.
        if (prevHungerLevel != model.hungerLevel) {
            model.damagePenalty = model.damagePenalties[model.hungerLevel];
            model.armorPenalty = model.armorPenalties[model.hungerLevel];
            for (int i = 0; i < session.team.unitCount; ++i) {
                if (session.team.units[i].disposed) {
                    continue;
                }
                var status = _statusController.GetStatus(session.team.units[i], model);
                if (status == null) {
                    status = ConstructStatus(session.team.units[i]);
                } else {
                    _statusController.Deactivate(status);
                    ((M_StatBonusStatus)status.children[0]).Setup(-model.damagePenalty);
                    ((M_StatBonusStatus)status.children[1]).Setup(-model.armorPenalty);
                }
                _statusController.Activate(status);
            }
            session.team.Commit(M_Team._units);
        }
        if (model.hungerLevel == 2) {
            Global.Root.triggers.Set(M_RootTriggers._foodWarning, true);
        }
        CalculateRatios();
        model.Commit();
    }

    private void CalculateRatios() {
        var count = model.ratios.Count;
        var moves = model.moves;
        var movesLeft = model.movesLeft;
        for (int i = 0; i < count; ++i) {
            int end = i < count - 1 ? moves[i + 1] : 0;
            // Ratio i is how full the span between moves[i] and the next threshold (0 for the
            // last) is; with moves = [10, 6, 3] and 5 left, (5-6)/4 clamps to 0, (5-3)/3 is about
            // 0.67, and 5/3 clamps to 1. model.moves needs at least as many entries as ratios.
            model.ratios[i] = Mathf.Clamp01((float)(movesLeft - end) / (float)(moves[i] - end));
        }
    }
    
    public void AddFood(float food) {
        model.amount += food;
        // canFeed is a stored flag, so it is recomputed after every change to the amount or the
        // moves.
        model.canFeed = model.amount >= model.needed && model.movesLeft < model.maxMoves;
        model.Commit();
    }
    
    public void Feed() {
        // The trigger fires on every click, even when feeding is not allowed.
        session.triggers.Set(M_SessionTriggers._feedClicked, true);
        if (!model.canFeed) {
            return;
        }
        Services.SoundFX.PlayOneShot("eat");
        model.amount -= model.needed;
        model.movesLeft = model.maxMoves;
        model.canMove = true;
        
        model.hungerLevel = 0;
        foreach (var unit in session.team.units) {
            // Each unit's health modifier is updated with 0, and its hunger status is deactivated
            // but kept, so a later level change reuses it.
            unit.healthModifier.Update(0f);
            var status = _statusController.GetStatus(unit, model);
            if (status != null) {
                _statusController.Deactivate(status);
            }
        }
        session.team.Commit(M_Team._units);

        model.damagePenalty = model.damagePenalties[0];
        model.armorPenalty = model.armorPenalties[0];
        // Recomputed after spending; with the move budget full again this stays false until
        // another move is made.
        model.canFeed = model.amount >= model.needed && model.movesLeft < model.maxMoves;
        CalculateRatios();
        model.Commit();
    }
    
    public void Sacrifice(M_Unit unit) {
        // Adds foodPerSacrifice to the amount through Set.
        model.Set(M_Food._amount, model.amount + model.foodPerSacrifice);
    }
}
