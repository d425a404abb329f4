/// <summary>
/// Game modes; Default is zero, so an unset field reads as Default.
/// </summary>
public enum GameMode {
    Default,
    Prologue,
    KingOfTheHill
}
