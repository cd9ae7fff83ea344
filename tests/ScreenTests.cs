/*
 * Plays the screens around a level through the host and checks them by saved Data, the game's
 * objects, the host's text dump of the screen and the log. A test that needs saved progress writes
 * Data fields or item parts first and then restarts so the new scene reads them. WinLevel reaches
 * the Win screen with the C key and one swipe, and UntilGift polls frames until the gift stage
 * begins. GameTest's LightGameSDK.testLoadError and IAPButton.testPaysNext decide whether a
 * rewarded ad loads and whether a purchase is paid.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ByteDance.Union;
using TMPro;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

/// <summary>Gift, sets, items, bonus chest, settings, no ads, hidden menu and rate panel, played through the host.</summary>
public class ScreenTests : GameTest
{
    private static bool Shown(string name) => Host.Find(name) != null;

    /// <summary>
    /// n picks the n-th object with that name, counting from 1.
    /// </summary>
    private static string Text(string name, int n = 1) => Host.Find(name, n).GetComponent<TextMeshProUGUI>().text;

    /// <summary>
    /// Read through Selectable, so the same check serves Buttons and Toggles.
    /// </summary>
    private static bool Interactable(string name) => Host.Find(name).GetComponent<Selectable>().interactable;

    /// <summary>The cheat key perfects the blade; the swipe cuts the item; the Win screen counts up.</summary>
    private void WinLevel() => Run("wait 1", "key C", "wait 4", "press 900 1400", "drag 200 500 0.2", "release", "wait 8");

    /// <summary>Grinds the blade up to the given height (deeper is more careless), then sharpens it as level1.txt does.</summary>
    private void GrindAndSharpen(int y) => Run("wait 2", "press 540 700", "drag 540 " + y + " 0.5", "release", "wait 2",
        "press 1000 800", "drag 1055 966 0.2", "drag 279 966 1", "drag 279 412 0.5", "drag 1055 412 1", "release", "wait 3");

    /// <summary>Up to six seconds of frames, until the gift stage begins.</summary>
    private void UntilGift()
    {
        // Stops at the first frame of the gift stage, at most 60 waits of 0.1 s. If the gift never
        // comes, the loop just ends and the test's later asserts fail.
        for (int i = 0; i < 60 && Game.player.stage != PlayerStage.Gift; i++) Run("wait 0.1");
    }

    /// <summary>
    /// Items 9 to 17, the mystery ones: Take(9) from the start gives the common items.
    /// </summary>
    private static int MysteryParts => Game.items.Skip(9).Take(9).Sum(i => i.unlocked);

    // Gift.
    [Fact]
    public void FullGiftProgressOpensTheGiftAfterWinAndTheFirstGiftGivesItemFourteen()
    {
        // One short of full, so the 100 gift progress that Next adds (see PlayTests) fills the
        // bar.
        Data.gift = Game.hud.mainScreen.giftMax - 1;
        Restart();
        WinLevel();
        Run("click Next", "wait 3");
        Assert.Equal(PlayerStage.Gift, Game.player.stage);
        // The countdown is read twice, two seconds apart, to show that it is running.
        int count = int.Parse(Text("TimerCount"));
        Run("wait 2");
        Assert.True(int.Parse(Text("TimerCount")) < count);
        Assert.Equal(0, Game.items[14].unlocked);

        Run("click Open", "wait 5");

        Assert.Equal(1, Game.items[14].unlocked);
        Assert.Equal(1, Data.giftOpened);
        Assert.Equal(PlayerStage.Set, Game.player.stage);

        // The next gift of the session counts down from a full bar again.
        Data.gift = Game.hud.mainScreen.giftMax - 1;
        // No Restart here: the gift value is changed in the running scene, and Play starts level
        // 2.
        Run("click Play");
        WinLevel();
        Run("click Next");
        UntilGift();
        // A fill above 0.9 shows that the second gift's timer started again from full.
        Assert.True(Host.Find("TimerFill").GetComponent<Image>().fillAmount > 0.9f);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void LaterGiftGivesAMysteryItemOrThousandCoinsOnceAllAreComplete(bool mysteryComplete)
    {
        // One gift already opened, so this is a later gift and not the first one, which gives item
        // 14.
        Data.giftOpened = 1;
        Data.gift = Game.hud.mainScreen.giftMax;
        if (mysteryComplete)
        {
            // Setting every mystery item to its count leaves none to give, so the gift pays coins
            // instead.
            foreach (var item in Game.items.Skip(9).Take(9)) item.unlocked = item.count;
        }
        Restart();
        WinLevel();
        Run("click Next", "wait 4");
        int coins = Data.coins, parts = MysteryParts;

        Run("click Open", "wait 5");

        // Either 1000 coins or one more mystery part, never both.
        Assert.Equal(mysteryComplete ? 1000 : 0, Data.coins - coins);
        Assert.Equal(mysteryComplete ? 0 : 1, MysteryParts - parts);
        Assert.Equal(2, Data.giftOpened);
    }

    [Fact]
    public void WithoutARewardedAdTheGiftButtonCyclesLoadingDotsAndSkipGoesToTheSets()
    {
        LightGameSDK.testLoadError = 20001;
        Data.gift = Game.hud.mainScreen.giftMax;
        Restart();
        WinLevel();
        Run("click Next");
        UntilGift();
        // The extra 0.25 s puts each 0.5 s sample between label changes, so each one reads a
        // settled label.
        Run("wait 0.25");
        var labels = new List<string>();
        for (int i = 0; i < 5; i++)
        {
            Run("wait 0.5");
            labels.Add(Text("OpenLabel"));
        }
        // The dots cycle 1, 2, 3, 0 and wrap: after "Loading..." comes "Loading".
        Assert.Equal(new[] { "Loading.", "Loading..", "Loading...", "Loading", "Loading." }, labels);
        Assert.False(Interactable("Open"));

        Run("click Skip", "wait 3");

        Assert.Equal(PlayerStage.Set, Game.player.stage);
        Assert.True(Shown("Play"));
        // Skip gives nothing: no gift counted and item 14 untouched.
        Assert.Equal(0, Data.giftOpened);
        Assert.Equal(0, Game.items[14].unlocked);
    }

    // Sets.
    [Fact]
    public void AfterNextTheWeaponJoinsItsSetAndSwipesAndTogglesChangeTheSet()
    {
        WinLevel();
        Run("click Next", "wait 6");
        Assert.True(Game.sets[0].weapons[0].unlocked);
        // 0.2 is 1 of a set's 5 weapons unlocked.
        Assert.Equal(0.2f, Host.Find("SetBar").GetComponent<Slider>().value, 3);
        Assert.Equal("Set 1", Text("SetTitle"));

        // A 100-pixel swipe leaves the set, while a 200-pixel one moves to the next set, and a
        // swipe the other way moves back.
        Run("press 600 960", "drag 500 960 0.2", "release", "wait 1.5");
        Assert.Equal("Set 1", Text("SetTitle"));
        Run("press 600 960", "drag 400 960 0.2", "release", "wait 1.5");
        Assert.Equal("Set 2", Text("SetTitle"));
        Run("press 400 960", "drag 600 960 0.2", "release", "wait 1.5");
        Assert.Equal("Set 1", Text("SetTitle"));
        // Collections hold 4 sets each, so the second collection opens on set 5.
        Run("click Collection 2", "wait 1.5");
        Assert.Equal("Set 5", Text("SetTitle"));

        Run("click Play", "wait 1");
        Assert.Equal(2, Game.level);
        Assert.Equal("Level 2", Text("Level"));
        Assert.Equal(PlayerStage.Grind, Game.player.stage);
    }

    [Fact]
    public void LastWeaponOfACollectionUnlocksItsLevelItem()
    {
        // Set 3, weapon 4 is level 20, the fifth weapon of the fourth set and so the last of the
        // first collection. Winning it unlocks item 18.
        Data.set = 3;
        Data.weapon = 4;
        Restart();
        WinLevel();
        Assert.Equal(0, Game.items[18].unlocked);

        Run("click Next", "wait 12");

        Assert.Equal(1, Game.items[18].unlocked);
        Assert.True(Interactable("Play"));
    }

    // Items.
    [Fact]
    public void ItemsScreenUnlocksARandomCommonItemAndUpgradesTheSelectedOne()
    {
        Run("wait 0.5", "click Items");
        Assert.True(Shown("ItemsScreen"));
        Assert.False(Game.player.enabled);
        Run("click MysteryTab");
        Assert.True(Shown("MysteryPage"));
        Assert.False(Shown("CommonPage"));
        Run("click CommonTab");
        Assert.True(Shown("CommonPage"));

        // Unlock costs 100 coins (1500 → 1400) and gives a first part to a random common item
        // other than item 0, which already has one. It also selects that item.
        Run("click Unlock", "wait 8");
        Assert.Equal(1400, Data.coins);
        Assert.Equal(2, Game.items.Take(9).Count(i => i.unlocked > 0));
        Assert.NotEqual(0, Data.item);
        Assert.Equal(1, Game.items[Data.item].unlocked);
        int other = Data.item;

        // Slots count from 1, so Slot 1 is item 0 and Slot other + 1 is item other.
        Run("click Slot 1");
        Assert.Equal(0, Data.item);
        // Another slot tapped while the coins fly: the item paid for still gets the part.
        Run("click CommonUpgrade", "click Slot " + (other + 1), "wait 2");
        Assert.Equal(other, Data.item);
        Assert.Equal(2, Game.items[0].unlocked);
        Assert.Equal(1, Game.items[other].unlocked);
        // Only item 0's upgradeCost is taken, on top of the 100 for the unlock.
        Assert.Equal(1400 - Game.items[0].upgradeCost, Data.coins);

        Run("click CloseItems");
        Assert.False(Shown("ItemsScreen"));
        Assert.True(Game.player.enabled);
    }

    [Theory]
    [InlineData(1500, 0, true)]
    [InlineData(50, 0, false)]
    [InlineData(1500, 1, true)]
    [InlineData(1500, 9, false)]
    public void NotificationShowsOnlyWhenSomethingCanBeBought(int coins, int commonParts, bool shown)
    {
        Data.coins = coins;
        // Math.Min caps parts at each item's count, so 9 fills every common item whose count is 9
        // or less, and then nothing is left to buy. 0 takes no items and leaves the starting
        // progress.
        foreach (var item in Game.items.Take(commonParts > 0 ? 9 : 0)) item.unlocked = Math.Min(commonParts, item.count);
        Restart();
        Run("wait 0.5");
        Assert.Equal(shown, Shown("Notification"));
    }

    [Theory]
    [InlineData(0, "CommonTab", "CommonPage")]
    [InlineData(12, "MysteryTab", "MysteryPage")]
    [InlineData(20, "LevelTab", "LevelPage")]
    public void ItemsScreenOpensOnTheTabOfTheSavedSelection(int selected, string tab, string page)
    {
        Data.item = selected;
        Restart();
        Run("wait 0.5", "click Items");
        // Host.Screen lists each toggle as "toggle Name: on", so this finds the tab that opened
        // on.
        Assert.Contains("toggle " + tab + ": on", Host.Screen());
        Assert.Equal(new[] { page }, new[] { "CommonPage", "MysteryPage", "LevelPage" }.Where(Shown));
        // The Level tab's last slot is won at the ninth collection: 9 x 5 levels x 4 sets.
        if (page == "LevelPage") Assert.Contains("text Level: Level 180", Host.Screen());
        Run("click CloseItems");
    }

    [Theory]
    [InlineData(-1, -1, 0)]
    [InlineData(-1, 0, -1)]
    [InlineData(5, 0, 5)]
    public void GetRandomPicksAnotherSlotWithProgress(int alsoUnlocked, int exclude, int expected)
    {
        if (alsoUnlocked >= 0) Game.items[alsoUnlocked].unlocked = 1;
        // Only item 0 has progress at the start. Excluding nothing gives 0, and excluding 0 leaves
        // no slot, which gives −1. With item 5 also unlocked, excluding 0 gives 5.
        Assert.Equal(expected, Game.hud.itemsScreen.GetRandom(exclude));
    }

    // Bonus chest.
    [Fact]
    public void KeyOpensTheChestAndItsCoinsAreCollectedThenOneMoreOpensAGoldChest()
    {
        // Weapon 2 is level 3, where the tests show the bonus chest stage replacing Cut and the
        // upgrade offer. The blade is ground by hand to depth 855.
        Data.weapon = 2;
        Restart();
        GrindAndSharpen(855);
        Assert.Equal(PlayerStage.BonusChest, Game.player.stage);
        Assert.True(Shown("TapToOpen"));
        Assert.True(Shown("ChestCommon"));
        Assert.False(Shown("Cut"));
        Assert.False(Shown("UpgradeScreen"));

        // Each chest pays 1000: 1500 → 2500 for the common chest and 2500 → 3500 for the gold
        // chest that OneMore brings.
        Run("tap 540 960", "wait 6");
        Assert.Equal(2500, Data.coins);
        Assert.True(Shown("OneMore"));

        Run("click OneMore", "wait 0.5");
        Assert.True(Shown("ChestGold"));
        Run("tap 540 960", "wait 6");
        Assert.Equal(3500, Data.coins);

        Run("click Proceed", "wait 4");
        Assert.Equal(PlayerStage.Set, Game.player.stage);
        Assert.True(Game.sets[0].weapons[2].unlocked);
    }

    [Fact]
    public void KeyBelowHalfQualityFailsToOpenAndRetryRestartsTheLevel()
    {
        Data.weapon = 2;
        Restart();
        // Grinding to 1140 costs enough quality to drop below 0.5, so the key fails and no coins
        // are paid.
        GrindAndSharpen(1140);
        Assert.True(Game.weapon.blade.quality < 0.5f);

        Run("tap 540 960", "wait 3");
        Assert.True(Shown("Failed"));
        Assert.Equal(1500, Data.coins);

        Run("click BonusRetry", "wait 1");
        Assert.False(Shown("Failed"));
        // BonusRetry restarts the same level 3 at the Grind stage.
        Assert.Equal(3, Game.level);
        Assert.Equal(PlayerStage.Grind, Game.player.stage);
    }

    // Settings.
    [Fact]
    public void SettingsTogglesSaveAndSilenceClicksAndCreditsListEachLine()
    {
        Run("wait 0.5");
        // Only log lines written after this mark are checked, so earlier haptic lines do not
        // count.
        int mark = Log.Length;
        Run("click Settings");
        Assert.True(Shown("SettingsScreen"));
        Assert.True(Effect.active.clickSound.isPlaying);
        Assert.Contains("[NiceVibrations] Haptic", Log.Substring(mark));
        // With sound and vibration both on by default, the On buttons turn them off. The Credits
        // click that follows then makes no sound and logs no haptic.
        Run("click VibroOn", "click SoundOn", "wait 1");
        Assert.False(Data.vibro);
        Assert.False(Data.sound);
        Assert.True(Shown("VibroOff") && Shown("SoundOff"));

        mark = Log.Length;
        Run("click Credits");
        Assert.False(Effect.active.clickSound.isPlaying);
        Assert.DoesNotContain("[NiceVibrations]", Log.Substring(mark));
        var lines = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Data", "credits.txt")).Count(l => l.Trim() != "");
        // Checks one name past the count: with 3 non-blank lines, Credit 1 to 4 are looked up and
        // exactly 3 must exist.
        Assert.Equal(lines, Enumerable.Range(1, lines + 1).Count(n => Host.Find("Credit", n) != null));

        // The first CloseSettings closes only the credits, and the second closes the settings.
        Run("click CloseSettings");
        Assert.False(Shown("CreditsPanel"));
        Assert.True(Shown("SettingsScreen"));
        Run("click CloseSettings");
        Assert.False(Shown("SettingsScreen"));
        // With settings open, Escape closes them and does not quit. The keys test shows that
        // Escape on the plain screen quits.
        Run("click Settings", "key Escape");
        Assert.False(Shown("SettingsScreen"));
        Assert.False(Host.Quit);
    }

    // No ads.
    [Fact]
    public void NoAdsPurchaseAnswersUnpaidAndOnlyAPaidOneRemovesInterstitials()
    {
        // GameTest leaves testPaysNext false, so this purchase is declined and changes nothing.
        Run("wait 0.5", "click NoAds", "wait 0.5");
        Assert.Contains("IAP: purchase noads declined", Log);
        Assert.False(Data.noAds);
        Assert.True(Shown("NoAds"));

        IAPButton.testPaysNext = true;
        Run("click NoAds", "wait 0.5");
        Assert.True(Data.noAds);
        Assert.False(Shown("NoAds"));
        // A paid purchase saves noAds, hides the button and disposes the loaded full-screen ad.
        Assert.Contains("Dispose FullScreenVideoAd", Log);

        int mark = Log.Length;
        Restart();
        Run("wait 0.5");
        // After the restart only the rewarded ad is loaded, and the full-screen ad is not.
        Assert.Contains("LoadRewardVideoAd", Log.Substring(mark));
        Assert.DoesNotContain("LoadFullScreenVideoAd", Log.Substring(mark));
        Assert.False(Shown("NoAds"));
    }

    // Hidden menu.
    [Fact]
    public void TenthTapOpensTheHiddenMenuAndItsCheatsApply()
    {
        Run("wait 0.5");
        // Nine taps leave the menu closed, and the tenth opens it.
        for (int i = 0; i < 9; i++) Run("click HiddenButton");
        Assert.False(Shown("HiddenMenu"));
        Run("click HiddenButton");
        Assert.True(Shown("HiddenMenu"));

        Run("click AddCoins");
        // AddCoins adds 1000 to the starting 1500.
        Assert.Equal(2500, Data.coins);
        Run("click UnlockItems", "click UnlockSets");
        Assert.All(Game.items, i => Assert.Equal(i.count, i.unlocked));
        Assert.All(Game.sets.SelectMany(s => s.weapons), w => Assert.True(w.unlocked));
        Run("click TestRewarded", "click TestInterstitial", "wait 0.5");
        Assert.Contains("[LightGame] ShowRewardVideoAd", Log);
        Assert.Contains("[LightGame] ShowFullScreenVideoAd", Log);
        Run("click NoAdsCheat", "wait 0.5");
        Assert.True(Data.noAds);
        Assert.False(Shown("NoAds"));
        Run("click SkipLevel", "wait 0.5");
        Assert.Equal(2, Game.level);
    }

    [Fact]
    public void ResetProgressReloadsTheSceneWithStartingCoins()
    {
        Run("wait 0.5");
        for (int i = 0; i < 10; i++) Run("click HiddenButton");
        Run("click AddCoins", "click SkipLevel", "wait 0.5");
        var game = Game;

        Run("click ResetProgress", "wait 0.5");

        // Reset builds a new Game object instead of clearing the old one, and starts again at 1500
        // coins on level 1.
        Assert.NotSame(game, Game);
        Assert.Equal(1500, Data.coins);
        Assert.Equal(1, Game.level);
        Assert.Contains("text Coins: $1500", Host.Screen());
    }

    [Fact]
    public void KeysSkipCompleteRetryAndQuit()
    {
        // R while a drag is held restarts the level, and the dump then shows the player back on
        // Grinder0.
        Run("wait 2", "press 540 700", "drag 540 780 0.3", "key R", "release", "wait 0.5");
        Assert.Contains("world Player: Grinder0" + Environment.NewLine, Host.Screen());
        Run("key S", "wait 0.5");
        Assert.Equal(2, Game.level);
        // C perfects the blade and jumps to the Upgrade stage. R afterwards rebuilds the same
        // level 2 with a new weapon.
        Run("key C", "wait 0.5");
        Assert.Equal(PlayerStage.Upgrade, Game.player.stage);
        var weapon = Game.weapon;
        Run("key R", "wait 0.5");
        Assert.Equal(PlayerStage.Grind, Game.player.stage);
        Assert.NotSame(weapon, Game.weapon);
        Assert.Equal(2, Game.level);
        Assert.False(Host.Quit);
        Run("key Escape");
        Assert.True(Host.Quit);
    }

    // Rate panel.
    [Fact]
    public void RateMarksRatedAndOpensTheStore()
    {
        // Weapon 3 is level 4, which shows the rate panel right at the start.
        Data.weapon = 3;
        Restart();
        Run("wait 0.5");
        Assert.True(Shown("RatePanel"));

        Run("click Rate");

        Assert.True(Data.rated);
        Assert.False(Shown("RatePanel"));
        Assert.Contains("OpenURL: market://details?id=", Log);
    }

    [Theory]
    [InlineData(3, true)]
    [InlineData(4, false)]
    public void RatePanelStaysHiddenWhenRatedOrOffTheRateLevels(int weapon, bool rated)
    {
        // Level 4 already rated, or level 5, which is off the rate levels: the panel stays hidden
        // either way.
        Data.weapon = weapon;
        Data.rated = rated;
        Restart();
        Run("wait 0.5");
        Assert.False(Shown("RatePanel"));
    }
}
