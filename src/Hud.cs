/*
 * Switches between the game's screens, closing the previous one by the player's stage or by which
 * screen is active before opening the next. It also carries developer shortcuts (R retry, S skip
 * level, C perfect blade), a hidden menu opened by ten clicks with unlock and ad test actions, and
 * a one-time Android rating prompt. CheckAd is the rewarded-ad button poller that GiftScreen
 * drives.
 */
using System.Linq;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Hud : MonoBehaviour {
    public int[] rateLevels;
    public GameObject rateAndroid;

    [Header("Screen Holders")] public OverlayScreen overlayScreen;
    public PlayScreen playScreen;
    public CutScreen cutScreen;
    public WinScreen winScreen;
    public GiftScreen giftScreen;
    public SetsScreen setsScreen;
    public ItemsScreen itemsScreen;
    public UpgradeScreen upgradeScreen;
    public BonusScreen bonusScreen;
    public SettingsScreen settingsScreen;
    public MainScreen mainScreen;

    [Header("Hidden Menu")] public int clickCount;
    public GameObject hiddenMenu;

    private Game game => Game.active;

    private void Awake() {
        setsScreen.Prepare();
        itemsScreen.Prepare();
    }

    private void Start() {
        ResetHud();
        settingsScreen.CreateCredits();
    }

    private void Update() {
        // This uses GetKey, not GetKeyDown, so Retry repeats every frame while R is held.
        if (Input.GetKey(KeyCode.R)) {
            Retry();
        }

        if (Input.GetKeyDown(KeyCode.S)) {
            SkipLevel();
        }

        if (Input.GetKeyDown(KeyCode.C)) {
            game.weapon.blade.Perfect();
            if (game.weapon.bonus) {
                game.player.BonusChestStage();
            } else {
                game.player.UpgradeStage();
            }
        }

        // Escape quits only when neither the settings screen nor the items screen is open.
        if (!settingsScreen.gameObject.activeSelf && !itemsScreen.gameObject.activeSelf && Input.GetKeyDown(KeyCode.Escape)) {
            Application.Quit();
        }
    }

    private void ShowPlayScreen() {
        mainScreen.level.gameObject.SetActive(true);
        mainScreen.level.text = $"{L10n.T("Level")} {Game.level}";
        // The prompt shows only before the player has rated, and only on levels listed in
        // rateLevels.
        if (!Data.rated && rateLevels.Contains(Game.level)) {
            rateAndroid.SetActive(true);
        }

        setsScreen.Outro();
        if (game.weapon.bonus) {
            bonusScreen.Intro();
        } else {
            playScreen.Intro();
        }
    }

    public void RateAndroid() {
        Data.rated = true;
        rateAndroid.SetActive(false);
        // Opens the Android store page by URI for this app's identifier; rated is set first so the
        // prompt stays hidden afterwards.
        Application.OpenURL("market://details?id=" + Application.identifier);
    }

    public void ShowCutScreen() {
        if (playScreen.gameObject.activeSelf) {
            playScreen.Outro();
        } else {
            upgradeScreen.Outro();
        }

        cutScreen.Intro();
    }

    public void ShowWinScreen() {
        // The previous screen is inferred: the play screen while still grinding (a broken blade),
        // otherwise the cut screen.
        if (game.player.stage == PlayerStage.Grind) {
            playScreen.Outro();
        } else {
            cutScreen.Outro();
        }

        winScreen.Intro();
    }

    /// <summary>
    /// Opening the gift screen empties the gift progress bar and its saved value.
    /// </summary>
    public void ShowGiftScreen() {
        mainScreen.giftProgress.fillAmount = 0;
        Data.gift = 0;
        winScreen.Outro();
        giftScreen.Intro();
    }

    public void ShowSetsScreen() {
        mainScreen.level.gameObject.SetActive(false);
        // Only the win, gift and bonus chest stages have a screen to close here; other stages go
        // straight to the sets screen.
        if (game.player.stage == PlayerStage.Win) {
            winScreen.Outro();
        } else if (game.player.stage == PlayerStage.Gift) {
            giftScreen.Outro();
        } else if (game.player.stage == PlayerStage.BonusChest) {
            bonusScreen.Outro();
        }

        setsScreen.Intro();
        game.IncrementLevel();
    }

    public void ShowUpgradesScreen() {
        playScreen.Outro();
        upgradeScreen.Intro();
    }

    public void Next() {
        game.Load();
        ShowPlayScreen();
    }

    public void Retry() {
        // Grinders are moved before reloading; SkipLevel does the same after disabling the player.
        game.player.MoveGrinders();
        game.Load();
        ResetHud();
    }

    private void ResetHud() {
        playScreen.gameObject.SetActive(false);
        winScreen.gameObject.SetActive(false);
        setsScreen.gameObject.SetActive(false);
        giftScreen.gameObject.SetActive(false);
        upgradeScreen.gameObject.SetActive(false);
        bonusScreen.gameObject.SetActive(false);
        ShowPlayScreen();
    }

    public void ClickHiddenButton() {
        clickCount++;
        // The tenth click opens the menu and restarts the count, so clicks 11 to 19 do nothing and
        // click 20 opens it again.
        if (clickCount == 10) {
            ShowHiddenMenu();
            clickCount = 0;
        }
    }

    private void ShowHiddenMenu() {
        Debug.Log("show!");
        hiddenMenu.SetActive(true);
        Debug.Log(hiddenMenu.activeSelf);
    }

    public void ResetAndRestart() {
        game.ResetProgress();
    }

    public void SkipLevel() {
        game.player.enabled = false;
        game.player.MoveGrinders();
        game.IncrementLevel();
        game.Load();
        ResetHud();
    }

    public void TestRewardedAd() {
        FindObjectOfType<Ads>().Rewarded(() => { }, () => { }, "Test");
    }

    public void TestInterstitialAd() {
        FindObjectOfType<Ads>().Interstitial(() => { });
    }

    public void TestSuitAd() {
    }

    public void UnlockItems() {
        foreach (Item item in Game.active.items) {
            item.unlocked = item.count;
        }
    }

    public void UnlockSets() {
        foreach (Set set in Game.active.sets) {
            foreach (Weapon weapon in set.weapons) {
                weapon.unlocked = true;
            }
        }
    }

    /// <summary>
    /// Once the button is interactable this returns at once, leaving its punch loop running;
    /// GiftScreen.Intro sets it back to non-interactable.
    /// </summary>
    public void CheckAd(Button watch, TextMeshProUGUI adText, string label) {
        if (watch.interactable) {
            return;
        }

        watch.interactable = Game.active.ads.IsRewardedReady;
        if (watch.interactable) {
            DOTween.Kill(watch.transform);
            watch.transform.localScale = Vector3.one;
            watch.transform.DOPunchScale(0.2f * Vector3.one, 1, 2).SetLoops(-1);
            adText.text = label;
            return;
        }

        // Cycles the loading dots by one per call, counting every '.' in the current text,
        // including any in the localized word: 0 goes to 1, 1 to 2, 2 to 3, and three or more back
        // to none. At GiftScreen's 0.5 s polling a full cycle takes 2 s.
        int dots = adText.text.Count(d => d == '.');
        switch (dots) {
            case 0:
                adText.text = L10n.T("Loading") + ".";
                break;
            case 1:
                adText.text = L10n.T("Loading") + "..";
                break;
            case 2:
                adText.text = L10n.T("Loading") + "...";
                break;
            default:
                adText.text = L10n.T("Loading");
                break;
        }
    }
}
