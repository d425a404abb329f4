using UnityEngine;

/// <summary>
/// The mutations icon of the top bar: it plays its "new" animation when the team gains a mutation,
/// except while block is set, when a shrine or a quest outcome hands the mutation over with its own
/// presentation.
/// </summary>
public class V_MutationIcon : MonoBehaviour, ISessionStart, ISessionEnd
{
    /// <summary>
    /// Shared by every icon; whoever sets it releases it when its presentation ends.
    /// </summary>
    public static bool block;

    private Animator anim;
    private SubscriptionToken insertedSub;

    private void Awake()
    {
        anim = GetComponent<Animator>();
    }

    public void OnSessionStart(M_Session session)
    {
        block = false;
        insertedSub.Unsubscribe();
        insertedSub = session.team.mutations.Get(M_Mutations._simpleMutations).Cast<ListObservable<M_Mutation>>().SubscribeToInserted(OnInserted);
    }

    public void OnSessionEnd(M_Session session)
    {
        insertedSub.Unsubscribe();
    }

    private void OnInserted(M_Mutation mutation)
    {
        if (block || anim == null)
            return;
        anim.SetTrigger("new");
    }
}
