/*
 * Tests the game's ad, analytics, localization and save services, plus small scene scripts and the
 * TMP input validators, by driving the running game and then checking what it logged, what
 * Host.Screen reports and what Data and PlayerPrefs hold. Most ad and analytics checks count
 * substrings of Log with Count. MarkedRestart stores the log length before restarting, so Recent
 * holds only what was logged after that point. PlayToWin brings a level to the Win screen so that
 * Next and Bonus can be clicked. ComponentTests builds bare GameObjects, attaches one script to
 * each, steps frames and compares transforms or states within Near tolerances.
 */
using System;
using System.Globalization;
using System.Linq;
using ByteDance.Union;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>Ads, analytics, localization and saved progress, through a played level where the game uses one.</summary>
public class ServiceTests : GameTest
{
    /// <summary>
    /// Failed loads append the ad id, "failed" and the code to this prefix, so counting the prefix
    /// counts every load attempt, whether it succeeded or failed.
    /// </summary>
    const string RewardedLoad = "[LightGame] LoadRewardVideoAd";

    static int Count(string text, string part)
    {
        int n = 0;
        // Each search restarts one character after the previous match start, so overlapping
        // matches count: Count("aaa", "aa") is 2. Ordinal comparison keeps culture rules out of
        // the match.
        for (int i = text.IndexOf(part, StringComparison.Ordinal); i >= 0; i = text.IndexOf(part, i + 1, StringComparison.Ordinal)) n++;
        return n;
    }

    /// <summary>The C key perfects the blade and goes on to the cut; a long swipe cuts; waits for the Win screen's Next.</summary>
    void PlayToWin(params string[] beforeCut)
    {
        // beforeCut runs after the C key and its wait but before the swipe, so callers can act
        // before the cut, as the save test does with Upgrade.
        Run("key C", "wait 4");
        Run(beforeCut);
        Run("press 900 1400", "drag 200 500 0.2", "release");
        var next = Game.hud.winScreen.nextButton;
        // Polls in six-frame steps for at most 900 frames until Next is both active in the
        // hierarchy and interactable. If that limit runs out first, the assert below fails the
        // test.
        for (int frames = 0; frames < 900 && !(next.gameObject.activeInHierarchy && next.interactable); frames += 6) Host.Step(6);
        Assert.True(next.interactable, "the Win screen's Next is offered");
    }

    /// <summary>
    /// Log length stored by MarkedRestart; Recent starts here, so counts taken after a restart
    /// ignore load lines logged before it.
    /// </summary>
    int mark;

    /// <summary>What the game logged since the last MarkedRestart.</summary>
    string Recent => Log.Substring(mark);

    void MarkedRestart()
    {
        // The mark is set before Restart, so anything the restart itself logs, such as the first
        // rewarded load, falls inside Recent.
        mark = Log.Length;
        Restart();
    }

    void StartAtLevel(int set, int weapon)
    {
        // Set and weapon are saved before the restart, so the game resumes at that level; with
        // five levels per set, (1, 0) is level 6.
        Data.set = set;
        Data.weapon = weapon;
        MarkedRestart();
    }

    /// <summary>
    /// Ten clicks on HiddenButton open the menu that holds TestRewarded.
    /// </summary>
    void OpenHiddenMenu() => Run(Enumerable.Repeat("click HiddenButton", 10).ToArray());

    [Fact]
    public void RewardedAdFromTheWinBonusShowsClosesPaysAndReloadsHalfASecondLater()
    {
        PlayToWin();
        // By the Win screen, only the start-up load has happened.
        Assert.Equal(1, Count(Log, RewardedLoad));

        Run("click Bonus", "wait 0.4");
        Assert.Contains("[LightGame] ShowRewardVideoAd", Log);
        Assert.Contains("Design Ad:Rewarded:Open:0001", Log);
        Assert.Contains("Design Ad:Rewarded:Close:0001", Log);
        // Still one load right after the close, because the reload waits half a second. At 0.4 s
        // it has not fired; the 0.2 s wait below crosses 0.5 s and the count becomes 2.
        Assert.Equal(1, Count(Log, RewardedLoad));

        Run("wait 0.2");
        Assert.Equal(2, Count(Log, RewardedLoad));
        Assert.True(Game.ads.IsRewardedReady);
        Run("wait 2");
        // The reward shows up on screen as Money: $1200 two seconds later.
        Assert.Contains("text Money: $1200", Host.Screen());
    }

    [Theory]
    [InlineData(40026, 60)]
    [InlineData(20001, 10)]
    [InlineData(3, 2)]
    public void FailedRewardedLoadIsRetriedAfterTheDelayOfItsErrorCode(int code, float seconds)
    {
        // The failure code is set before the restart, so the load logged during the restart
        // already reports it.
        LightGameSDK.testLoadError = code;
        MarkedRestart();

        Assert.Equal(1, Count(Recent, RewardedLoad + " " + Ads.RewardedId + " failed " + code));
        // Waiting 0.1 s less than the delay and then 0.2 s more brackets the retry: one load
        // before it, two after. InvariantCulture keeps the command's decimal point a dot, as in
        // 59.9.
        Run("wait " + (seconds - 0.1f).ToString(CultureInfo.InvariantCulture));
        Assert.Equal(1, Count(Recent, RewardedLoad));
        Run("wait 0.2");
        Assert.Equal(2, Count(Recent, RewardedLoad));
    }

    [Fact]
    public void RewardedLoadFailureIsReportedOnceALevelWhileReloadsRepeat()
    {
        LightGameSDK.testLoadError = 7;
        MarkedRestart();
        Run("wait 6.5");

        // Four loads within 6.5 s match a retry about every two seconds after the first load.
        Assert.Equal(4, Count(Recent, RewardedLoad));
        // Although the load fails four times, the Fail7 design event for level 0001 is logged only
        // once.
        Assert.Equal(1, Count(Log, "Design Ad:Rewarded:Fail7:0001"));

        // S moves on to level 2, which is checked next. There the failure is reported once more,
        // tagged 0002, while level 1's count stays at one.
        Run("key S", "wait 2.1");
        Assert.Equal(2, Game.level);
        Assert.Equal(1, Count(Log, "Design Ad:Rewarded:Fail7:0001"));
        Assert.Equal(1, Count(Log, "Design Ad:Rewarded:Fail7:0002"));
    }

    [Fact]
    public void InterstitialOnlyOnEvenLevelsFromSixThirtySecondsAfterARewardedCloseAndNeverWithNoAds()
    {
        // Level 6 is the first level the interstitial gate allows.
        StartAtLevel(1, 0);
        OpenHiddenMenu();
        // The rewarded close starts a 30 s gap: the interstitial is not ready at 29.5 s and is
        // ready at 30 s.
        Run("click TestRewarded", "wait 0.1");
        Assert.Contains("Design Ad:Rewarded:Close:0006", Log);
        Assert.False(Game.ads.IsInterstitialReady);
        Run("wait 29.5");
        Assert.False(Game.ads.IsInterstitialReady);
        Run("wait 0.5");
        Assert.True(Game.ads.IsInterstitialReady);

        // Game.level reads the saved set and weapon, so the gate follows them.
        foreach (var (set, weapon, due) in new[] { (0, 3, false), (1, 1, false), (1, 2, true), (2, 1, true) })
        {
            // (0,3) is level 4, (1,1) is level 7, (1,2) is level 8 and (2,1) is level 12; only the
            // even levels from six upward come out due.
            Data.set = set;
            Data.weapon = weapon;
            Assert.True(due == Game.ads.IsInterstitialReady, "level " + Game.level);
        }

        // noAds turns the gate off even when every other condition holds.
        Data.noAds = true;
        Assert.False(Game.ads.IsInterstitialReady);
    }

    [Fact]
    public void InterstitialShowsOnNextWhereDueAndTheLevelGoesOn()
    {
        StartAtLevel(1, 0);
        float start = Time.time;
        PlayToWin();
        // The gap counts from the last rewarded close, or from time 0: 30 s of game time since this start covers both.
        Run("wait " + (30.1f - (Time.time - start)).ToString(CultureInfo.InvariantCulture));

        // On level 6, with thirty seconds passed, Next shows the interstitial and logs its close
        // tagged 0006.
        Run("click Next", "wait 0.1");
        Assert.Contains("[LightGame] ShowFullScreenVideoAd", Log);
        Assert.Contains("Design Ad:Interstitial:Close:0006", Log);
        Run("wait 0.5");
        // Two full-screen loads since the restart show that the ad was loaded again after it
        // closed.
        Assert.Equal(2, Count(Recent, "[LightGame] LoadFullScreenVideoAd"));

        Run("wait 7");
        var screen = Host.Screen();
        // The main menu with Play comes back afterwards, so the ad does not halt the level flow.
        Assert.Contains("button Play", screen);
        Assert.Contains("text Coins: $1700", screen);
    }

    [Fact]
    public void PlayedLevelReportsProgressionAndDesignEvents()
    {
        // Progression Start for level 1 is logged at start-up, before any play.
        Assert.Contains("[GameAnalytics] Progression Start 0001", Log);
        PlayToWin();
        Assert.Contains("[GameAnalytics] Design Item:Hit:item_0:0001", Log);

        // Next completes the level: Flurry's level event, Progression Complete with score 100 and
        // the level time are logged. Level 1 is below six, so no interstitial shows.
        Run("click Next", "wait 1");
        Assert.Contains("[Flurry] Event Level 0001", Log);
        Assert.Contains("[GameAnalytics] Progression Complete 0001 score 100", Log);
        Assert.Contains("[GameAnalytics] Design LevelTime:0001 ", Log);
        Assert.DoesNotContain("ShowFullScreenVideoAd", Log);

    }

    [Theory]
    [InlineData(SystemLanguage.ChineseSimplified, "关卡 1", "¥1500", "去广告")]
    [InlineData(SystemLanguage.ChineseTraditional, "關卡 1", "¥1500", "去廣告")]
    public void SystemLanguagePicksItsColumnAndCoinSign(SystemLanguage language, string level, string coins, string noAds)
    {
        Application.systemLanguage = language;
        MarkedRestart();
        Run("wait 1");
        var screen = Host.Screen();

        Assert.Contains("text Level: " + level, screen);
        Assert.Contains("text Coins: " + coins, screen);
        Assert.Contains("text NoAdsLabel: " + noAds, screen);
        // No missing-key message in Recent means every key shown had a value in that language's
        // column.
        Assert.DoesNotContain("No translation", Recent);
    }

    [Fact]
    public void LocalizationKeysMatchTrimmedInAnyCaseAndUnknownKeysStayAsTheyAre()
    {
        // The key is trimmed and matched without regard to case. An unknown key is returned as
        // given and logs a No translation line.
        Assert.Equal("Loading", Localization.Translate("  LOADING "));
        Assert.Equal("no such key", Localization.Translate("no such key"));
        Assert.Contains("No translation: no such key", Log);
    }

    [Fact]
    public void CoinsLevelItemsGiftAndSettingsSurviveARestart()
    {
        // Upgrade is clicked before the cut, so item progress is changed and saved along with
        // coins and level.
        PlayToWin("click Upgrade", "wait 2");
        Run("click Next", "wait 7", "click Settings", "click SoundOn", "click CloseSettings", "wait 1");
        Assert.Contains("text Coins: $1600", Host.Screen());

        // A plain Restart is enough here, since only screen state is checked afterwards.
        Restart();
        Run("wait 1");
        var main = Host.Screen();
        Assert.Contains("text Level: Level 2", main);
        Assert.Contains("text Coins: $1600", main);
        Assert.Contains("fill GiftProgress: 0.43", main);
        // SoundOn was clicked before the restart; finding SoundOff in the settings panel
        // afterwards shows that the sound setting was kept.
        Assert.Contains("button SoundOff", Run("click Settings", "screen", "click CloseSettings"));
        Assert.Contains("slider Progress: 0.67", Run("click Items", "wait 1", "screen", "click CloseItems"));
    }

    [Theory]
    [InlineData(0, 0, 0, 1, 0, 0, 1)]
    [InlineData(0, 0, 4, 5, 0, 1, 0)]
    [InlineData(0, 7, 4, 40, 1, 0, 0)]
    public void LevelCountsFivePerSetAndIncrementWrapsToTheNextSetAndRound(int round, int set, int weapon, int level, int nextRound, int nextSet, int nextWeapon)
    {
        (Data.round, Data.set, Data.weapon) = (round, set, weapon);
        Assert.Equal(level, Game.level);

        Game.IncrementLevel();

        // The weapon just finished is marked unlocked.
        Assert.True(Game.sets[set].weapons[weapon].unlocked);
        Assert.Equal((nextRound, nextSet, nextWeapon), (Data.round, Data.set, Data.weapon));
        // level + 1 holds across the round wrap too, so round 1, set 0, weapon 0 reads as level
        // 41.
        Assert.Equal(level + 1, Game.level);
    }

    [Fact]
    public void DataKeysCarryTheVersionPrefixExceptNoAdsAndClearWipesAll()
    {
        Data.coins = 42;
        Data.noAds = true;
        // Coins live under the 1.12_ prefix, while noAds is stored under a bare key and not under
        // the prefixed one.
        Assert.Equal(42, PlayerPrefs.GetInt("1.12_coins", -1));
        Assert.Equal(1, PlayerPrefs.GetInt("noAds", -1));
        Assert.Equal(-1, PlayerPrefs.GetInt("1.12_noAds", -1));

        // Clear removes both kinds of key; reads then fall back to the defaults of 1500 coins and
        // noAds false.
        Data.Clear();
        Assert.Equal(-1, PlayerPrefs.GetInt("1.12_coins", -1));
        Assert.Equal(-1, PlayerPrefs.GetInt("noAds", -1));
        Assert.Equal(1500, Data.coins);
        Assert.False(Data.noAds);
    }
}

/// <summary>Small scripts on objects made in the running scene, and the TMP input validators.</summary>
public class ComponentTests : GameTest
{
    static GameObject Make(string name, Vector3 position = default)
    {
        var go = new GameObject(name);
        go.transform.position = position;
        return go;
    }

    /// <summary>
    /// Compares by absolute difference; on failure, the message shows both values.
    /// </summary>
    static void Near(float expected, float actual, float tolerance = 0.01f) =>
        Assert.True(Math.Abs(expected - actual) <= tolerance, $"expected {expected}, got {actual}");

    [Fact]
    public void DigitValidatorAcceptsOnlyAsciiDigits()
    {
        var validator = new TMP_DigitValidator();
        string text = "12";
        int pos = 2;

        // Accepted digits are inserted at pos and pos moves past them: "12" at 2 becomes "1209" at
        // 4.
        Assert.Equal('0', validator.Validate(ref text, ref pos, '0'));
        Assert.Equal('9', validator.Validate(ref text, ref pos, '9'));
        Assert.Equal("1209", text);
        Assert.Equal(4, pos);
        // The ASCII neighbours of the digits ('/' and ':'), a letter, a space, a minus and a
        // non-Latin digit each return '\0' and leave text and pos unchanged.
        foreach (char c in "/:a -٣")
            Assert.Equal('\0', validator.Validate(ref text, ref pos, c));
        Assert.Equal("1209", text);
        Assert.Equal(4, pos);
    }

    [Fact]
    public void PhoneNumberValidatorFormatsTenDigits()
    {
        var validator = new TMP_PhoneNumberValidator();
        string text = "";
        int pos = 0;
        // Each digit comes back as accepted while the validator adds parentheses, a space and a
        // hyphen, so ten digits make 14 characters.
        foreach (char c in "1234567890")
            Assert.Equal(c, validator.Validate(ref text, ref pos, c));
        Assert.Equal("(123) 456-7890", text);
        Assert.Equal(14, pos);

        // Once the number is full, a letter is rejected, and an extra digit is returned but leaves
        // the text unchanged.
        Assert.Equal('\0', validator.Validate(ref text, ref pos, 'x'));
        Assert.Equal('5', validator.Validate(ref text, ref pos, '5'));
        Assert.Equal("(123) 456-7890", text);
    }

    [Fact]
    public void AutoRotateTurnsByItsDegreesPerSecond()
    {
        var rotate = Make("Rotor").AddComponent<CFX_AutoRotate>();
        rotate.rotation = new Vector3(0, 90, 0);
        // The test takes sixty steps as one second, so 90 degrees per second turns y by 90.
        Host.Step(60);
        Near(90, rotate.transform.eulerAngles.y, 0.1f);
    }

    [Fact]
    public void AutoStopLoopedEffectStopsItsSystemAndTranslateAfterItsDuration()
    {
        var go = Make("Looped");
        var ps = go.AddComponent<ParticleSystem>();
        ps.loop = true;
        var move = go.AddComponent<CFX_Demo_Translate>();
        go.AddComponent<CFX_AutoStopLoopedEffect>();

        // The effect is still playing after 144 frames and stopped by 156, which at sixty frames a
        // second puts the stop between 2.4 s and 2.6 s.
        Host.Step(144);
        Assert.True(ps.isPlaying);
        Assert.True(move.enabled);
        Host.Step(12);
        Assert.False(ps.isPlaying);
        Assert.False(move.enabled);
    }

    [Fact]
    public void AutoDestructShurikenDestroysOrDeactivatesOnceItsParticlesAreGone()
    {
        var destroyed = Make("Burst").AddComponent<ParticleSystem>().gameObject;
        destroyed.AddComponent<CFX_AutoDestructShuriken>();
        var kept = Make("Kept").AddComponent<ParticleSystem>().gameObject;
        kept.AddComponent<CFX_AutoDestructShuriken>().OnlyDeactivate = true;

        // Both objects survive the first 90 frames. By 180, the plain one is destroyed and the
        // OnlyDeactivate one is only switched off.
        Host.Step(90);
        Assert.True(destroyed != null && kept.activeSelf);
        Host.Step(90);
        Assert.True(destroyed == null);
        Assert.False(kept.activeSelf);
        Assert.True(kept != null);
    }

    [Fact]
    public void DemoScriptsTurnAndMoveTheirObjects()
    {
        var random = Make("RandomDir").AddComponent<CFX_Demo_RandomDir>();
        (random.min, random.max) = (new Vector3(10, 100, 200), new Vector3(20, 110, 210));
        var fall = Make("Fall").AddComponent<CFX_Demo_RandomDirectionTranslate>();
        (fall.speed, fall.axis, fall.baseDir, fall.gravity) = (2, Vector3.zero, Vector3.forward, true);
        var ahead = Make("Ahead").AddComponent<CFX_Demo_Translate>();
        (ahead.speed, ahead.rotation) = (3, Vector3.zero);
        var orbit = Make("Orbit", new Vector3(1, 0, 0)).AddComponent<CFX_Demo_RotateCamera>();
        (orbit.rotationCenter, orbit.speed) = (Make("Center").transform, 90);

        // After one second: each random angle lies within min to max, fall moves 2 along z and
        // drops 9.81 under gravity, ahead moves 3 along z, and orbit turns 90 degrees about
        // Center, from (1,0,0) to (0,0,-1).
        Host.Step(60);

        var e = random.transform.eulerAngles;
        Assert.True(e.x >= 10 && e.x <= 20 && e.y >= 100 && e.y <= 110 && e.z >= 200 && e.z <= 210, e.ToString());
        Near(2, fall.transform.position.z);
        Near(-9.81f, fall.transform.position.y);
        Near(3, ahead.transform.position.z);
        Near(0, orbit.transform.position.x);
        Near(-1, orbit.transform.position.z);
    }

    [Fact]
    public void DemoCubeBobsWithTimeAndTurnsOnEachAxis()
    {
        var cube = Make("Cube").AddComponent<DemoCube>().transform;
        // A single frame turns the cube 1.5 degrees on each axis.
        Host.Step(1);
        Assert.True(Quaternion.Angle(Quaternion.Euler(1.5f, 1.5f, 1.5f), cube.rotation) < 0.01f);
        Host.Step(29);
        // Height follows 2 * sin(Time.time), while x and z stay at 0.
        Near(2 * Mathf.Sin(Time.time), cube.position.y, 0.001f);
        Assert.Equal(0, cube.position.x);
        Assert.Equal(0, cube.position.z);
    }

    [Fact]
    public void RotateFlareHolderTurnsAboutThreeAxes()
    {
        var flare = Make("Flare").AddComponent<RotateFlareHolder>().transform;
        Host.Step(1);
        // One frame turns -1 degree about y, -0.5 about x and -0.2 about z, combined in that
        // order.
        var expected = Quaternion.Euler(0, -1, 0) * Quaternion.Euler(-0.5f, 0, 0) * Quaternion.Euler(0, 0, -0.2f);
        Assert.True(Quaternion.Angle(expected, flare.rotation) < 0.01f);
        Host.Step(59);
        Near(68.1f, Quaternion.Angle(Quaternion.identity, flare.rotation), 0.5f);
    }

    [Fact]
    public void ButtonBlinkSweepsAfterItsDelayAndHidesWhenDisabled()
    {
        var mask = new GameObject("Mask", typeof(RectTransform));
        ((RectTransform)mask.transform).sizeDelta = new Vector2(200, 100);
        var blink = (RectTransform)new GameObject("Blink", typeof(RectTransform)).transform;
        blink.sizeDelta = new Vector2(40, 100);
        blink.SetParent(mask.transform, false);
        mask.AddComponent<ButtonBlink>();

        // The blink waits at -120, which is -(200 + 40) / 2, or just outside the mask's left edge,
        // until its delay ends and it sweeps right.
        Host.Step(55);
        Near(-120, blink.anchoredPosition.x);
        Host.Step(29);
        Assert.True(blink.anchoredPosition.x > 0 && blink.anchoredPosition.x < 120, blink.anchoredPosition.x.ToString());
        mask.SetActive(false);
        // Deactivating the mask puts the blink back at its start position at once.
        Near(-120, blink.anchoredPosition.x);
    }

    [Fact]
    public void AnimationEventProxyForwardsTriggerAndPlaysSoundsOnlyWithSoundOn()
    {
        var lid = Make("Lid");
        var clip = new AnimationClip("Shake", 1.2f);
        foreach (var (time, name) in new[] { (0f, "Shake"), (0.6f, "Open"), (1.2f, "Trigger") })
            clip.AddEvent(new AnimationEvent { time = time, functionName = name });
        var animator = lid.AddComponent<Animator>();
        animator.clips.Add(clip);
        var proxy = lid.AddComponent<AnimationEventProxy>();
        proxy.trigger = new UnityEngine.Events.UnityEvent();
        int triggered = 0;
        proxy.trigger.AddListener(() => triggered++);
        AudioSource Sound(string name)
        {
            var a = Make(name).AddComponent<AudioSource>();
            a.clip = new AudioClip(name, 0.5f);
            return a;
        }
        (proxy.shakeSound, proxy.openSound) = (Sound("ShakeSound"), Sound("OpenSound"));

        animator.Play("Shake");
        // The Shake event at time 0 plays shakeSound; Open at 0.6 s (about 36 frames) plays
        // openSound; Trigger at the clip's end at 1.2 s invokes trigger once.
        Host.Step(6);
        Assert.True(proxy.shakeSound.isPlaying && !proxy.openSound.isPlaying);
        Host.Step(36);
        Assert.True(proxy.openSound.isPlaying);
        Host.Step(36);
        Assert.Equal(1, triggered);

        // With sound off, the same events still fire: trigger reaches 2, but neither sound plays.
        Data.sound = false;
        animator.Play("Shake");
        Host.Step(80);
        Assert.False(proxy.shakeSound.isPlaying || proxy.openSound.isPlaying);
        Assert.Equal(2, triggered);
    }
}
