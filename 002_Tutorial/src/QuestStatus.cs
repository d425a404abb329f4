/// <summary>
/// Quest states; after Uninitialized and Accepted, the values are explicit powers of two.
/// </summary>
public enum QuestStatus {
	Uninitialized,
	Accepted,
	Declined = 2,
	Acquired = 4,
	Finished = 8
}
