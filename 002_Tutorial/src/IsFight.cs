/*
 * Condition true while the session is in its Fight stage.
 */
using ParadoxNotion.Design;

[Category("Session")]
public class IsFight : BTCondition {
    
    protected override bool OnCheck() {
        if(session.stage == SessionStage.Fight) return true;
        return false;
    }
}
