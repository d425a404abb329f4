/// <summary>
/// Empty subtype of M_SplashSkill; percent and radius are inherited.
/// </summary>
public class M_SplashAroundSkill : M_SplashSkill
{
}
