/*
 * Checks that a fresh start loads level 1 with weapon Weapon0_0, shows the level and $1500 coins,
 * and logs START 0001.
 */
using Xunit;

public class StartTests : GameTest
{
    [Fact]
    public void LevelOneLoadsWithItsWeaponAndCounters()
    {
        Run("wait 2");
        var screen = Host.Screen();

        Assert.Equal(1, Game.level);
        Assert.Equal("Weapon0_0(Clone)", Game.weapon.name);
        Assert.Contains("text Level: Level 1", screen);
        Assert.Contains("text Coins: $1500", screen);
        Assert.Contains("START 0001", Log);
    }
}
