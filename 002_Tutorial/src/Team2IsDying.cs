/*
 * Condition that reports the dying flag of the current fight's second team.
 */
using ParadoxNotion.Design;

[Category("Session")]
public class Team2IsDying : BTCondition {
    
    protected override bool OnCheck() {
        return session.fight.team2.dying;
    }
}
