/// <summary>
/// Passive skill data: icon, mana cost, name and subtype on top of IM_Skill.
/// </summary>
public interface IM_PassiveSkill : IM_Skill {
	string icon { get; set; }

	float manaCost { get; set; }

	string name { get; set; }

	string subType { get; set; }
}
