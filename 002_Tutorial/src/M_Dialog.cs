/*
 * Plain data for one dialog: weight, title, text, choices, weight sums, outcomes, events, and
 * enabled and hidden flags.
 */
using Dialogs.Events;

public class M_Dialog {
	public float weight;
	public string title;
    public string text;

	public string[] choices;
	public float[] weightSums;
	public float[][] cSums;
	public M_Dialog[][] outcomes;

	public M_Event[] events;
    public bool[] enableds;
    public bool[] hiddens;
}
