/// <summary>
/// Setup stores the value and, optionally, the percentage flag, then refreshes the icon from the
/// controller because some icons depend on the value's sign, and commits.
/// </summary>
public static class StatBonusStatusExtensions
{
	public static void Setup(this M_StatBonusStatus status, float value, bool percentage)
	{
		status.percentage = percentage;
		Setup(status, value);
	}

	public static void Setup(this M_StatBonusStatus status, float value)
	{
		status.value = value;
		status.icon = M_Status.LookForController(status.GetType()).GetIcon(status);

		status.Commit();
	}
}
