/// <summary>
/// Tooltip placements, with Default as the zero value.
/// </summary>
public enum TooltipPosition {
    Default,
    Top,
    Bottom,
    RelativeHalf
}
