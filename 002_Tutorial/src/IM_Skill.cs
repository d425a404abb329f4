/// <summary>
/// Base skill data: a refresh call, a source mutation and a tooltip.
/// </summary>
public interface IM_Skill {
	void Refresh( bool complete = false );

	M_Mutation sourceMutation { get; set; }

	M_Tooltip tooltip { get; set; }
}
