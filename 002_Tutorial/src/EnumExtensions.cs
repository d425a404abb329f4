
/// <summary>
/// Adds Has and HasAny flag tests to six enums. Has is true only when every bit of flag is also set
/// in self; HasAny is true when any bit overlaps. For example, with self 0b0101 and flag 0b0110,
/// Has is false and HasAny is true. A zero flag makes Has true and HasAny false.
/// </summary>
public static class EnumExtensions
{
    #region For Traits
    public static bool Has(this Traits self, Traits flag)
    {
        // Comparing with flag rather than with zero means a flag of several bits needs all of
        // them.
        return (self & flag) == flag;
    }
    public static bool HasAny(this Traits self, Traits flag)
    {
        return ((int)self & (int)flag) > 0;
    }
    #endregion For Traits


    #region For Attributes
    public static bool Has(this Attributes self, Attributes flag)
    {
        return (self & flag) == flag;
    }
    public static bool HasAny(this Attributes self, Attributes flag)
    {
        return ((int)self & (int)flag) > 0;
    }
    #endregion For Attributes


    #region For RoomType
    public static bool Has(this RoomType self, RoomType flag)
    {
        return (self & flag) == flag;
    }
    public static bool HasAny(this RoomType self, RoomType flag)
    {
        return ((int)self & (int)flag) > 0;
    }
    #endregion For RoomType


    #region For DamageType
    public static bool Has(this DamageType self, DamageType flag)
    {
        return (self & flag) == flag;
    }
    public static bool HasAny(this DamageType self, DamageType flag)
    {
        return ((int)self & (int)flag) > 0;
    }
    #endregion For DamageType


    #region For StatusScope
    public static bool Has(this StatusScope self, StatusScope flag)
    {
        return (self & flag) == flag;
    }
    public static bool HasAny(this StatusScope self, StatusScope flag)
    {
        return ((int)self & (int)flag) > 0;
    }
    #endregion For StatusScope

    #region For SessionStage
    public static bool Has(this SessionStage self, SessionStage flag)
    {
        return (self & flag) == flag;
    }
    public static bool HasAny(this SessionStage self, SessionStage flag)
    {
        return ((int)self & (int)flag) > 0;
    }
    #endregion For SessionStage
}
