/*
 * Condition true in any session stage other than Fight.
 */
using ParadoxNotion.Design;

[Category("Session")]
public class IsNotFight : BTCondition {
    
    protected override bool OnCheck() {
        if(session.stage != SessionStage.Fight) return true;
        return false;
    }
}
