/// <summary>
/// The stage of a level the player is in; Player.Update picks its input handling by it.
/// </summary>
public enum PlayerStage
{
    Grind,
    Sharpen,
    Upgrade,
    Cut,
    Win,
    Set,
    Gift,
    BonusChest
}
