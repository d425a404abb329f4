/// <summary>
/// KOTH stages in declaration order, from None through GotGuid.
/// </summary>
public enum KOTHStage {
    None,
    Starting,
    PlacingUnits,
    PlacedUnits,
    RequestedGuid,
    GotGuid
}
