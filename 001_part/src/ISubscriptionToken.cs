/// <summary>
/// Handle whose Unsubscribe call ends the subscription it represents.
/// </summary>
public interface ISubscriptionToken {
	void Unsubscribe();
}
