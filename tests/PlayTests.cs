/*
 * Plays one level through the host's text commands (wait, press, drag, release, key, click) and
 * checks the outcome on the game's objects, on UI objects found by name and in the game's log.
 * Each test begins from GameTest's fresh scene with empty saved progress. The small static helpers
 * read the live blade, the player's stage, shown objects, stage bars and cut parts, and Level
 * writes the saved set and weapon before restarting so another level loads. The tests follow the
 * order of play: grinding, sharpening, the upgrade offer, cutting and the Win screen. The last
 * tests check the blade's quality and stage-progress formulas against its own fields.
 */
using ByteDance.Union;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Grinding, sharpening, the upgrade offer, cutting and the Win screen, played through the host, and the blade rules they rest on.
/// </summary>
public class PlayTests : GameTest
{
    /// <summary>
    /// Read through Host.Game on every call, so after a Restart or a Retry it gives the new
    /// weapon's blade, not the one a test started with.
    /// </summary>
    static Blade Blade => Game.weapon.blade;

    static PlayerStage Stage => Game.player.stage;

    static bool Shown(string name) => Host.Find(name) != null;

    /// <summary>
    /// A name that Host.Find does not find makes this throw instead of giving an empty string, so
    /// it is used only where the object is expected.
    /// </summary>
    static string Text(string name) => Host.Find(name).GetComponent<TextMeshProUGUI>().text;

    /// <summary>
    /// Host.Find counts same-named objects from 1, so Bar(1) is the first stage's slider and Bar(2)
    /// the second's.
    /// </summary>
    static float Bar(int n) => Host.Find("Stage", n).GetComponent<Slider>().value;

    static Sprite Portrait => Host.Find("Portrait").GetComponent<Image>().sprite;

    /// <summary>
    /// The true argument also counts inactive Cuttable children, so the count rises whenever a cut
    /// adds pieces under the item.
    /// </summary>
    static int Parts(string item) => Host.Find(item).GetComponentsInChildren<Cuttable>(true).Length;

    /// <summary>
    /// The level comes from the saved set and weapon, and the case comments below count them as set
    /// × 5 + weapon + 1. Set 1, weapon 1 is level 7. They are written before Restart so the new
    /// scene loads that level.
    /// </summary>
    void Level(int set, int weapon)
    {
        Data.set = set;
        Data.weapon = weapon;
        Restart();
    }

    /// <summary>Drags the blade up from below the stone to the given height and keeps holding.</summary>
    void GrindTo(int y) => Run("wait 2", "press 540 700", $"drag 540 {y} 0.5");

    /// <summary>Grinds and sharpens as a player would (a one-stone blade), ending at release.</summary>
    void GrindAndSharpen()
    {
        // 855 is the depth that finishes the first stage (the next test asserts IsStageDone after
        // it), so the release moves a one-stone blade on to sharpening.
        GrindTo(855);
        Run("release", "wait 2");
        // A loop round the sharpener: down to the lower right corner, left along the bottom, up
        // the left side and right along the top. The sharpening test shows that the first two legs
        // give only part of the progress.
        Run("press 1000 800", "drag 1055 966 0.2", "drag 279 966 1", "drag 279 412 0.5", "drag 1055 412 1", "release");
    }

    /// <summary>Skips grinding and sharpening with the game's own C key (a perfect blade) and waits for the Cut screen.</summary>
    void PerfectToCut() => Run("wait 0.5", "key C", "wait 4");

    /// <summary>
    /// A drag of about 1140 pixels (700 across, 900 up) in 0.2 s. ShortSwipeCancelsTheCut shows
    /// that a 150-pixel drag does not cut.
    /// </summary>
    void Swipe() => Run("press 900 1400", "drag 200 500 0.2", "release");

    // Grinding

    [Fact]
    public void GrindingNarrowsTheStageFillsItsBarAndPleasesTheClient()
    {
        GrindTo(830);
        // stageMax is the untouched width of the current stage, and grinding lowers stageDelta
        // from it.
        float max = Blade.stageMax;

        Assert.True(Blade.stageDelta < max - 0.1f, "stage width " + Blade.stageDelta + " of " + max);
        Assert.True(Bar(1) > 0.1f && Bar(1) < 0.98f, "bar " + Bar(1));
        // The first stage bar mirrors stageProgress to three decimals while the drag is still
        // held.
        Assert.Equal(Blade.stageProgress, Bar(1), 3);
        Run("wait 1");
        // Assert.Same compares sprite references: after a second of good grinding the portrait
        // shows the client's happy sprite.
        Assert.Same(Game.client.happy, Portrait);

        // Let go before the stage is done: the blade stays on its stone.
        Run("release", "wait 1");
        Assert.Equal(PlayerStage.Grind, Stage);
        // stageIndex 0 means the blade is still on its first stone.
        Assert.Equal(0, Blade.stageIndex);
    }

    [Fact]
    public void ReleaseOnADoneStageMovesOnAndFlipsADoubleEdgedBlade()
    {
        // Set 0, weapon 1 is level 2, the double-edged blade of this test.
        Level(0, 1);
        GrindTo(855);
        Assert.True(Blade.IsStageDone());
        // Before the release the weapon's face looks along +z.
        Assert.True(Game.weapon.transform.forward.z > 0.99f);

        Run("release", "wait 2");

        Assert.Equal(PlayerStage.Grind, Stage);
        Assert.Equal(1, Blade.stageIndex);
        // The finished first bar stays full, the second starts empty, and the new stage's width is
        // reset to its full stageMax.
        Assert.Equal(1f, Bar(1));
        Assert.Equal(0f, Bar(2));
        Assert.Equal(Blade.stageMax, Blade.stageDelta);
        // Turned 180 degrees about X: its face now looks the other way, its blade still points across.
        Assert.True(Game.weapon.transform.forward.z < -0.99f, "forward " + Game.weapon.transform.forward);
        Assert.True(Mathf.Abs(Game.weapon.transform.up.x) > 0.99f, "up " + Game.weapon.transform.up);
        // The player stays enabled, so grinding of the second stage can follow at once.
        Assert.True(Game.player.enabled);
    }

    [Fact]
    public void GrindingThroughTheBladeBreaksItAndLoses()
    {
        // 1100 lies well past the 855 that finishes the stage. The break disables the player while
        // the drag is still held, before any release.
        GrindTo(1100);
        Assert.True(Game.weapon.broken);
        Assert.False(Game.player.enabled);

        Run("release", "wait 3");

        // A broken blade still ends on the Win stage, but with quality 0, the lose ribbon, no
        // money, the sad portrait, Next disabled and only Retry left.
        Assert.Equal(PlayerStage.Win, Stage);
        Assert.Equal(0f, Blade.quality);
        Assert.True(Shown("LoseRibbon"));
        Assert.False(Shown("WinRibbon"));
        Assert.Equal("$0", Text("Money"));
        Assert.Same(Game.client.sad, Host.Find("WinPortrait").GetComponent<Image>().sprite);
        Assert.False(Host.Find("Next").GetComponent<Button>().interactable);
        Assert.True(Host.Find("Retry").GetComponent<Button>().interactable);
        Assert.Contains("Win:Break", Log);
    }

    // Sharpening

    [Fact]
    public void SharpeningRaisesProgressAndReleaseWhenDoneFitsTheHandle()
    {
        GrindTo(855);
        Run("release", "wait 2");
        Assert.Equal(PlayerStage.Sharpen, Stage);
        // The handle is hidden while sharpening and comes back once the sharpened blade is
        // released (see below).
        Assert.False(Game.weapon.handle.gameObject.activeSelf);

        // Half a sweep: progress rises, but a release leaves the blade on the sharpener.
        Run("press 1000 800", "drag 1055 966 0.2", "drag 279 966 1");
        // Half a loop leaves progress strictly between 0.2 and 0.9, and the second bar shows the
        // same value.
        float half = Blade.stageProgress;
        Assert.True(half > 0.2f && half < 0.9f, "progress " + half);
        Assert.Equal(half, Bar(2), 3);
        Run("release", "wait 0.5");
        Assert.Equal(PlayerStage.Sharpen, Stage);

        // The press starts where the last drag ended, at the lower left corner, so the loop
        // continues from there.
        Run("press 279 966", "drag 279 412 0.5", "drag 1055 412 1");
        Assert.True(Blade.stageProgress > half);
        Assert.True(Blade.IsStageDone());
        Run("release");
        // On this first level the Upgrade stage is passed without an offer, and four seconds later
        // the Cut screen replaces Play.
        Assert.Equal(PlayerStage.Upgrade, Stage);
        Assert.True(Game.weapon.handle.gameObject.activeSelf);

        Run("wait 4");
        Assert.Equal(PlayerStage.Cut, Stage);
        Assert.True(Shown("Cut"));
        Assert.False(Shown("Play"));
    }

    // The upgrade offer

    [Theory]
    [InlineData(0, 1, false)] // level 6
    [InlineData(1, 1, true)] // level 7, item 0 partly unlocked (1 of 3 parts)
    [InlineData(1, 3, false)] // level 7, no item partly unlocked
    public void UpgradeOfferFollowsTheHandleOnOfferLevelsWithAPartlyUnlockedItem(int weapon, int itemParts, bool offered)
    {
        // item_0 is saved before Level restarts. As the case comments count it, item 0 has 3
        // parts: 1 leaves it partly unlocked, so the offer appears, and 3 completes it, so no
        // offer appears.
        Data.Set("item_0", itemParts);
        Level(1, weapon);
        PerfectToCut();

        Assert.Equal(offered, Shown("UpgradeScreen"));
        if (offered)
        {
            Assert.Equal(PlayerStage.Upgrade, Stage);
            // Skipping leaves item 0 at the 1 part it had and goes on to the Cut stage.
            Run("click SkipUpgrade", "wait 2");
            Assert.Equal(1, Game.items[0].unlocked);
        }
        Assert.Equal(PlayerStage.Cut, Stage);
        Assert.True(Shown("Cut"));
        Assert.False(Shown("UpgradeScreen"));
    }

    [Fact]
    public void WatchingTheOfferUnlocksAnotherPartOfTheItem()
    {
        // GameTest leaves testLoadError at 0, so the rewarded ad loads and the watch button is
        // interactable. Item 0 starts at 1 part with no saved progress and the ad raises it to 2.
        Level(1, 1);
        PerfectToCut();
        Assert.True(Host.Find("WatchUpgrade").GetComponent<Button>().interactable);

        Run("click WatchUpgrade", "wait 3");

        Assert.Equal(2, Game.items[0].unlocked);
        Assert.Contains("Item:AdUpgrade:item_0", Log);
        Assert.Equal(PlayerStage.Cut, Stage);
        Assert.True(Shown("Cut"));
    }

    // Cutting

    [Fact]
    public void LongSwipeSwingsTheWeaponAndSlicesTheItem()
    {
        PerfectToCut();
        int before = Parts("Item0Apple");
        // The weapon's position before the swipe: 0.6 s later it must be more than 0.3 away, which
        // proves the swing.
        var pose = Game.weapon.transform.position;

        Swipe();
        Run("wait 0.6");
        Assert.True(Vector3.Distance(pose, Game.weapon.transform.position) > 0.3f, "the weapon did not swing");
        Run("wait 2");

        Assert.True(Parts("Item0Apple") > before, "parts " + before + " -> " + Parts("Item0Apple"));
        Assert.Contains("Item:Hit:item_0", Log);
        // Four more seconds after the cut the level ends on the Win screen.
        Run("wait 4");
        Assert.Equal(PlayerStage.Win, Stage);
        Assert.True(Shown("Win"));
    }

    [Fact]
    public void ShortSwipeCancelsTheCut()
    {
        PerfectToCut();
        int before = Parts("Item0Apple");

        // Only 150 pixels straight up: the cut is cancelled, no part is added, nothing is logged
        // as a hit and the player can swipe again.
        Run("press 900 1400", "drag 900 1250 0.2", "release", "wait 3");

        Assert.Equal(PlayerStage.Cut, Stage);
        Assert.True(Game.player.enabled);
        Assert.Equal(before, Parts("Item0Apple"));
        Assert.DoesNotContain("Item:Hit", Log);
        Assert.True(Shown("Cut"));
    }

    [Fact]
    public void CutScreenUpgradeSpendsCoinsAndUnlocksAPart()
    {
        PerfectToCut();
        // Starting coins are 1500 (see RetryReloadsTheSameLevel), so the $100 upgrade leaves 1400
        // and raises item 0 from 1 to 2 parts.
        Assert.Equal("$100", Text("Cost"));
        Assert.True(Host.Find("Upgrade").GetComponent<Button>().interactable);

        Run("click Upgrade", "wait 3");

        Assert.Equal(1400, Data.coins);
        Assert.Equal(2, Game.items[0].unlocked);
        Assert.Contains("Item:CutUpgrade:item_0", Log);
        Assert.True(Shown("Upgrade"));
        // NextItem stays hidden while the current item is only part unlocked and an Upgrade is
        // still possible.
        Assert.False(Shown("NextItem"));
    }

    [Fact]
    public void NextItemSwapsAWholeItemForAnotherUnlockedOne()
    {
        // Item 0 complete at 3 parts hides Upgrade. Item 5 with 1 part is another unlocked item
        // for NextItem to switch to, and its upgrade then shows again.
        Data.Set("item_0", 3);
        Data.Set("item_5", 1);
        Restart();
        PerfectToCut();
        Assert.False(Shown("Upgrade"));

        Run("click NextItem", "wait 2");

        Assert.Equal(5, Data.item);
        Assert.NotNull(Host.Find("Item5Log"));
        Assert.Null(Host.Find("Item0Apple"));
        Assert.True(Shown("Upgrade"));
        Assert.Equal(PlayerStage.Cut, Stage);
    }

    // The Win screen

    [Theory]
    [InlineData(2.6f, "$100", "WinRibbon")] // quality 0.75
    [InlineData(6.1f, "$0", "LoseRibbon")] // quality 0.4
    public void WinPaysFourHundredCoinsPerUnitOfQualityAboveHalf(float delta, string money, string ribbon)
    {
        PerfectToCut();
        // Set after the perfect blade but before the swipe, so the Win screen rates this delta. By
        // the quality rule below, 2.6 gives 1 − (0.26 − 0.01) = 0.75 and 400 × (0.75 − 0.5) =
        // $100. 6.1 gives 1 − 0.6 = 0.4, which is below half, so it pays $0 and shows the lose
        // ribbon.
        Blade.delta = delta;

        Swipe();
        Run("wait 7");

        Assert.Equal(PlayerStage.Win, Stage);
        Assert.Equal(money, Text("Money"));
        Assert.True(Shown(ribbon));
        Assert.Equal(Blade.quality, Host.Find("Quality").GetComponent<Slider>().value, 3);
        Assert.Equal(ribbon == "WinRibbon", Host.Find("Next").GetComponent<Button>().interactable);
        if (ribbon == "LoseRibbon")
        {
            Assert.Contains("Win:LowScore", Log);
        }
    }

    [Fact]
    public void BonusAdPaysSixTimesAndNextAddsCoinsAndGiftProgress()
    {
        PerfectToCut();
        Swipe();
        Run("wait 7");
        // A perfect blade has quality 1, so it pays 400 × 0.5 = $200.
        Assert.Equal("$200", Text("Money"));
        // The comparison: the client's reference stands left of the played weapon.
        var reference = Game.hud.playScreen.client.weapon.transform;
        // The client's reference weapon hangs under the Comparer object at x −0.25, and the played
        // weapon sits at x 0.25.
        Assert.Same(Host.Find("Comparer").transform, reference.parent);
        Assert.Equal(-0.25f, reference.position.x, 2);
        Assert.Equal(0.25f, Game.weapon.transform.position.x, 2);
        Assert.True(Host.Find("Bonus").GetComponent<Button>().interactable);

        Run("click Bonus", "wait 2");
        Assert.Equal("$1200", Text("Money"));
        // The bonus raises only the shown sum to 6 × $200 = $1200. Saved coins stay at 1500 until
        // Next adds it, which gives the 2700 below, together with 100 gift progress and level 2.
        Assert.Equal(1500, Data.coins);

        Run("click Next", "wait 3.5");

        Assert.Equal(2700, Data.coins);
        Assert.Equal(100, Data.gift);
        Assert.Equal(PlayerStage.Set, Stage);
        Assert.Equal(2, Game.level);
        Assert.Contains("COMPLETE 0001", Log);
    }

    [Fact]
    public void BonusIsOfferedOnlyWhenARewardedAdIsReady()
    {
        // Set before Restart so that the new scene's rewarded-ad load fails. Bonus is then
        // disabled, but Next still works.
        LightGameSDK.testLoadError = 20001;
        Restart();
        PerfectToCut();
        Swipe();
        Run("wait 7");

        Assert.True(Shown("WinRibbon"));
        Assert.False(Host.Find("Bonus").GetComponent<Button>().interactable);
        Assert.True(Host.Find("Next").GetComponent<Button>().interactable);
    }

    [Fact]
    public void RetryReloadsTheSameLevel()
    {
        PerfectToCut();
        Swipe();
        Run("wait 7");
        // Kept so the test can prove that Retry builds a new weapon instead of reusing the played
        // one.
        var played = Game.weapon;

        Run("click Retry", "wait 2");

        Assert.Equal(1, Game.level);
        Assert.Equal(PlayerStage.Grind, Stage);
        Assert.NotSame(played, Game.weapon);
        Assert.Equal(Blade.stageMax, Blade.stageDelta);
        // Retry pays nothing: coins stay at the starting 1500 and gift progress at 0.
        Assert.Equal(1500, Data.coins);
        Assert.Equal(0, Data.gift);
        Assert.True(Shown("Play"));
        Assert.False(Shown("Win"));
    }

    // Rules: quality and stage progress as the blade computes them

    [Fact]
    public void QualityAndStageProgressFollowTheBladeDuringAGrind()
    {
        Run("wait 1");
        Assert.Equal(0f, Blade.stageProgress);
        float startQuality = Blade.quality;

        GrindTo(830);

        // stageProgress = 1 − stageDelta / stageMax. For example, a stage ground from width 1 down
        // to 0.25 reads 0.75.
        Assert.Equal(1 - Blade.stageDelta / Blade.stageMax, Blade.stageProgress, 4);
        // quality = 1 − clamp01(0.1 × delta − 0.01). Any delta up to 0.1 gives 1, and delta 10.1
        // or more gives 0.
        Assert.Equal(1 - Mathf.Clamp01(0.1f * Blade.delta - 0.01f), Blade.quality, 4);
        Assert.True(Blade.quality > startQuality, "quality " + startQuality + " -> " + Blade.quality);

        // Ground past the stage: its width cannot go below nothing, and the extra depth costs quality.
        Run("drag 540 1000 0.5");
        Assert.Equal(1f, Blade.stageProgress, 4);
        // A quality under 0.75 means delta has passed 2.6, since 0.1 × 2.6 − 0.01 = 0.25.
        Assert.True(Blade.quality < 0.75f, "quality " + Blade.quality);
        Assert.False(Game.weapon.broken);
    }

    [Theory]
    [InlineData(20)] // near the tip: the tip beyond is trimmed
    [InlineData(4)] // near the base: the stub below is trimmed
    public void ACutThroughNearAnEndTrimsItAndCountsTheTrimmedColumnsInDelta(int column)
    {
        Run("wait 2");
        // A point at x −1 on the first face's local frame, column − 2 steps up the blade: column
        // 20 is 18 steps up and column 4 is 2 steps up. Grind is expected to return a positive
        // count.
        Vector3 through = Blade.faces[0].transform.TransformPoint(new Vector3(-1f, (column - 2) * Blade.step, 0f));
        Assert.True(Blade.Grind(through, true) > 0);
        Assert.False(Game.weapon.broken);

        // delta stays the distance of both edges from the finished shape, the trimmed columns included.
        Blade.UpdateMesh(false);
        // shape comes from the weapon prefab's blade, the finished shape the existing comment
        // names.
        Vector3[] v = Blade.blade.vertices, shape = Game.weaponPrefab.GetComponentInChildren<Blade>(true).blade.vertices;
        int n = Blade.pointsCount;
        float distance = 0f;
        for (int i = 0; i < n; i++)
            distance += Mathf.Abs(v[i].x - shape[i].x) + Mathf.Abs(v[5 * n + i].x - shape[5 * n + i].x);
        Assert.Equal(distance, Blade.delta, 3);
    }
}
