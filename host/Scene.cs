// The scene in code, as the Unity scene and its prefabs would hold it: every object a src field names, wired as
// the inspector would (persistent listeners on buttons and toggles), with blank placeholder art.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static partial class SceneBuilder
{
    /// <summary>The UI root of the last built scene.</summary>
    public static Hud Hud { get; private set; }

    /// <summary>Images whose fill the screen listing shows.</summary>
    public static readonly HashSet<string> Fills = new HashSet<string> { "GiftProgress", "ItemProgress", "TimerFill" };

    /// <summary>
    /// Derived from the camera set up in Build: at a 60° field of view and 1 unit away, the visible
    /// height is 2 × tan(30°) × 1 ≈ 1.1547 units, and 1.1547 / 1920 ≈ 0.000601. The Hud root sits
    /// at z -0.5 and the camera at z -1.5, both at y 0.4. Moving either one, or changing the field
    /// of view, means recomputing this value.
    /// </summary>
    const float UiScale = 0.000601f; // 1 px of the 1080x1920 screen on the UI plane, 1 unit before the camera
    /// <summary>
    /// The inactive root that holds every prefab (weapons, items, chests, the gift, the set and
    /// upgrade holders, spawned effects). Build assigns it first, because all the Make and Build
    /// helpers parent under it. The Grinder pass at the end of Build finds stones only beneath it.
    /// </summary>
    static Transform prefabs;

    /// <summary>
    /// With ui set, the object is created with a RectTransform so Ui can cast its transform.
    /// SetParent with worldPositionStays false makes pos a local offset. A null parent leaves it as
    /// a scene root, which is how Build's top-level objects get created.
    /// </summary>
    public static GameObject Go(string name, Transform parent = null, Vector3 pos = default, bool active = true, bool ui = false)
    {
        var go = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = pos;
        go.SetActive(active);
        return go;
    }

    static Material Mat(string name, Color color) => new Material { name = name, color = color };

    static Sprite Sprite(string name) => new Sprite { name = name };

    /// <summary>
    /// The target method is named only by its string, so it must match a method on the target as
    /// that class declares it. arg is the fixed argument stored with the listener; when it is null,
    /// no fixed argument is passed.
    /// </summary>
    static void On(UnityEventBase e, Object target, string method, object arg = null) => e.AddPersistentListener(target, method, arg);

    // UI: positions are screen pixels (origin bottom left) for children of full-screen panels.
    static RectTransform Ui(string name, Transform parent, float x = 540, float y = 960, bool active = true, float w = 300, float h = 100)
    {
        // Pixels become an offset from the parent's centre: x 880, y 1850 gives a local position
        // of (340, 890). This reads as screen pixels only under a full-screen panel centred on the
        // screen. Children of smaller elements pass 540, 960 so they sit exactly on their parent's
        // centre.
        var rt = (RectTransform)Go(name, parent, new Vector3(x - 540, y - 960), active, true).transform;
        // The default size is 300 x 100 pixels unless a caller passes w and h.
        rt.sizeDelta = new Vector2(w, h);
        return rt;
    }

    /// <summary>
    /// A panel is 1080 x 1920 and centred, so it covers the whole screen, and its children can use
    /// screen-pixel positions.
    /// </summary>
    static RectTransform Panel(string name, Transform parent, bool active = true) => Ui(name, parent, active: active, w: 1080, h: 1920);

    static Image Img(string name, Transform parent, float x = 540, float y = 960, bool active = true)
    {
        var image = Ui(name, parent, x, y, active).gameObject.AddComponent<Image>();
        // The sprite carries the object's name, which is what Host.Screen prints after "image".
        image.sprite = Sprite(name);
        return image;
    }

    /// <summary>A text; one that code fills (not a translation key) is tagged IgnoreTranslate.</summary>
    static TextMeshProUGUI Text(string name, Transform parent, string text, float x = 540, float y = 960, bool key = true, bool active = true)
    {
        var t = Ui(name, parent, x, y, active).gameObject.AddComponent<TextMeshProUGUI>();
        t.text = text;
        // Translation is left to keyed texts. Texts that code overwrites at runtime pass key false
        // so their contents are not looked up.
        if (!key) t.tag = "IgnoreTranslate";
        return t;
    }

    static Button Btn(string name, Transform parent, float x, float y, string label, Object target = null, string method = null, object arg = null)
    {
        var image = Img(name, parent, x, y);
        var b = image.gameObject.AddComponent<Button>();
        b.targetGraphic = image;
        // The label is placed at 540, 960, which is its parent's centre, so it sits on the button.
        if (label != null) Text(name + "Label", b.transform, label, 540, 960);
        // Without a target, no click listener is added. BuildItems relies on this for its upgrade
        // buttons, which get a listener with a different argument afterwards.
        if (target != null) On(b.onClick, target, method, arg);
        return b;
    }

    static Toggle Tgl(string name, Transform parent, float x, float y, string label, ToggleGroup group = null)
    {
        var image = Img(name, parent, x, y);
        var t = image.gameObject.AddComponent<Toggle>();
        t.targetGraphic = image;
        t.group = group;
        // The slot prefab in BuildItems passes a null label, so it gets no label child.
        if (label != null) Text(name + "Label", t.transform, label, 540, 960);
        return t;
    }

    static Slider Bar(string name, Transform parent, float x, float y, bool active = true)
    {
        var s = Ui(name, parent, x, y, active).gameObject.AddComponent<Slider>();
        // Bars are display-only progress indicators; the player cannot drag them.
        s.interactable = false;
        return s;
    }

    static T Fx<T>(string name, Transform parent) where T : Component
    {
        var go = Go(name, parent);
        // Audio sources return early with a 0.5 s clip named after the object. Every other request
        // builds a particle system.
        if (typeof(T) == typeof(AudioSource))
        {
            var a = go.AddComponent<AudioSource>();
            a.clip = new AudioClip(name, 0.5f);
            return a as T;
        }
        var ps = go.AddComponent<ParticleSystem>();
        // The particles wait to be played by code. Host.Screen's Visible only counts a particle
        // renderer while its system is alive, so idle effects don't show in the listing.
        ps.playOnAwake = false;
        go.AddComponent<ParticleSystemRenderer>().sharedMaterial = Mat(name, Color.white);
        return ps as T;
    }

    /// <summary>Builds the whole scene; Engine.LoadScene runs it with the lifecycle held back.</summary>
    public static void Build()
    {
        // This must run before anything below, since the effect, weapon, item, gift, set-holder,
        // upgrade and chest builders all parent objects under prefabs.
        prefabs = Go("Prefabs", null, active: false).transform;

        var cam = Go("Main Camera", null, new Vector3(0, 0.4f, -1.5f));
        // The tag makes this camera Camera.main. Host.Screen's visibility test uses Camera.main,
        // and when it is null the test treats everything as visible.
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>().fieldOfView = 60;

        var loc = Go("Localization").AddComponent<Localization>();
        // The file is read from a Data folder beside the executable. File.ReadAllText throws if
        // the file is missing, which aborts the whole build.
        loc.file = new TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "localization.csv")));
        Go("Analytics").AddComponent<Analytics>();
        var ads = Go("Ads").AddComponent<Ads>();
        Go("Data").AddComponent<Data>();
        Go("Comparer").AddComponent<Comparer>();
        // The effect and the player are built before Game and the Hud, because BuildHud takes both
        // of them.
        var fx = BuildEffect();
        var player = BuildPlayer();

        var game = Go("Game").AddComponent<Game>();
        game.player = player;
        game.ads = ads;
        game.background = Mat("Background", Color.gray);
        game.lockedMaterial = Mat("Locked", Color.black);
        game.stageMaterial = Mat("Stage", Color.white);
        game.clients = new Client[3];
        for (int i = 0; i < 3; i++)
            game.clients[i] = new Client { happy = Sprite("Client" + i + "Happy"), normal = Sprite("Client" + i + "Normal"), sad = Sprite("Client" + i + "Sad") };
        game.sets = new Set[8];
        for (int s = 0; s < 8; s++)
        {
            var bg = Mat("Set" + s + "Background", Color.white);
            // Shader properties for the set's background: the two colours shift with the set
            // index, and _DirX alternates 0 and 1 between even and odd sets. For s = 3: _Color1 is
            // (0.5, 0.3, 0.6), _Color2 is (0.1, 0.3, 0.3), _DirX is 1 and _Intensity is 1.3.
            bg.SetColor("_Color1", new Color(0.2f + 0.1f * s, 0.3f, 0.6f));
            bg.SetColor("_Color2", new Color(0.1f, 0.1f * s, 0.3f));
            bg.SetFloat("_DirX", s % 2);
            bg.SetFloat("_DirY", 1);
            bg.SetFloat("_Intensity", 1 + 0.1f * s);
            bg.SetFloat("_Exponent", 2);
            var set = game.sets[s] = new Set { title = "Set " + (s + 1), background = bg, weapons = new Weapon[5] };
            for (int w = 0; w < 5; w++)
            {
                // Per set: a plain blade, a double edge (flip), the key, a slanted edge, then a trident or an axe.
                bool odd = s % 2 == 1;
                // Worked through for the five slots: w0 gets "R", w1 "RL", w2 "R" (the key), w3
                // "RC", and w4 gets "RLR" on even sets or "RL" on odd sets. Set 0 therefore ends
                // with a three-stage trident, and set 1 ends with a two-stage axe.
                string sides = w == 1 ? "RL" : w == 3 ? "RC" : w == 4 ? (odd ? "RL" : "RLR") : "R";
                // Three faces go to the even-set w4 trident and to the odd-set w3 slanted blade;
                // every other weapon has one face.
                int faces = (w == 4 && !odd) || (w == 3 && odd) ? 3 : 1;
                // Only odd-set w4 is an axe, and only w2 is a key.
                set.weapons[w] = MakeWeapon("Weapon" + s + "_" + w, prefabs, faces, sides, w == 4 && odd, w == 2);
            }
        }
        game.items = new Item[27];
        // MakeItem cycles its nine names with index % 9, so each name appears three times. The
        // colour is derived from index % 3, index / 3 % 3 and index / 9, which gives each of the
        // 27 items its own colour. Only item 0 starts unlocked.
        for (int i = 0; i < 27; i++) game.items[i] = MakeItem(i, prefabs);
        // The Hud comes last among Game's fields, because BuildItems receives the game and the
        // screens target objects built above.
        game.hud = Hud = BuildHud(game, player, fx);

        // Prefabs keep the stone data Grinder.Generate left in them when the editor validated them.
        var generate = typeof(Grinder).GetMethod("Generate", BindingFlags.Instance | BindingFlags.NonPublic);
        // includeInactive is true because the stones sit under inactive Grinders parents inside
        // the inactive prefabs root. The player's sharpener is not under prefabs, so this loop
        // never reaches it.
        foreach (var g in prefabs.GetComponentsInChildren<Grinder>(true)) generate.Invoke(g, null);
    }

    static Effect BuildEffect()
    {
        var fx = Go("Effect").AddComponent<Effect>();
        var t = fx.transform;
        fx.grind = Fx<ParticleSystem>("GrindSparks", t);
        fx.frontal = Fx<ParticleSystem>("FrontalSparks", t);
        fx.sharpen = Fx<ParticleSystem>("SharpenSparks", t);
        fx.unlock = Fx<ParticleSystem>("UnlockBurst", t);
        fx.handleSparks = Fx<ParticleSystem>("HandleSparks", t);
        // The cut and liquid effects go under prefabs rather than under Effect. They are the only
        // two given CFX_AutoDestructShuriken below.
        fx.cut = Fx<ParticleSystem>("CutPieces", prefabs);
        fx.liquid = Fx<ParticleSystem>("LiquidSplash", prefabs);
        // The liquid splash also gets a trail material on its renderer.
        fx.liquid.GetComponent<ParticleSystemRenderer>().trailMaterial = Mat("LiquidTrail", Color.white);
        fx.cut.gameObject.AddComponent<CFX_AutoDestructShuriken>();
        fx.liquid.gameObject.AddComponent<CFX_AutoDestructShuriken>();
        fx.grindSound = Fx<AudioSource>("GrindSound", t);
        fx.slashSound = Fx<AudioSource>("SlashSound", t);
        fx.cutSound = Fx<AudioSource>("CutSound", t);
        fx.sharpenSound = Fx<AudioSource>("SharpenSound", t);
        fx.handleSound = Fx<AudioSource>("HandleSound", t);
        fx.clickSound = Fx<AudioSource>("ClickSound", t);
        fx.closeSound = Fx<AudioSource>("CloseSound", t);
        fx.lockedSound = Fx<AudioSource>("LockedSound", t);
        fx.rewardSound = Fx<AudioSource>("RewardSound", t);
        fx.moneySound = Fx<AudioSource>("MoneySound", t);
        fx.victorySound = Fx<AudioSource>("VictorySound", t);
        fx.failSound = Fx<AudioSource>("FailSound", t);
        fx.moneyTextSound = Fx<AudioSource>("MoneyTextSound", t);
        fx.unlockSound = Fx<AudioSource>("UnlockSound", t);
        return fx;
    }

    static Player BuildPlayer()
    {
        var player = Go("Player").AddComponent<Player>();
        // ToolsY is the same constant MakeWeapon uses to place each stone's rim when it computes
        // the target edge. Moving the tools vertically without changing ToolsY would make the
        // precomputed blade shapes disagree with where the stones actually stand.
        var tools = player.tools = Go("Tools", player.transform, new Vector3(2, ToolsY, 0)).transform;
        var slot = Go("SharpenerSlot", tools).transform;
        // The sharpener gets a one-value curve, so Curve puts its single key at time 0 and the
        // profile is flat at 0.15. With rotationSpeed 0 and step 0.025, it is a thin, still
        // whetstone with half the weapons' Step.
        var sharpener = player.sharpener = Model("Sharpener", slot, null, Mat("Whetstone", Color.gray)).gameObject.AddComponent<Grinder>();
        sharpener.size = new Vector3(0.1f, 0.3f, 1f);
        sharpener.step = 0.025f;
        sharpener.curve = Curve(0.15f);
        sharpener.rotationSpeed = 0;
        player.swipe = Go("Swipe", player.transform).AddComponent<LineRenderer>();
        // The swipe line and the trail both start disabled.
        player.swipe.enabled = false;
        player.trail = Go("Trail", player.transform).AddComponent<TrailRenderer>();
        player.trail.enabled = false;
        player.cutWeapon = Go("CutWeapon", player.transform, new Vector3(0.22f, 0.02f, 0)).transform;
        // The cut weapon is turned 180° about y and tilted -20° about z.
        player.cutWeapon.localEulerAngles = new Vector3(0, 180, -20);
        return player;
    }

    static Hud BuildHud(Game game, Player player, Effect fx)
    {
        // Placed one unit in front of the camera at the same height, which is the distance UiScale
        // assumes.
        var root = Go("Hud", null, new Vector3(0, 0.4f, -0.5f), ui: true);
        root.transform.localScale = UiScale * Vector3.one;
        var hud = root.AddComponent<Hud>();
        var h = root.transform;
        // The levels at which the rate panel is involved are 4, 12 and 24.
        hud.rateLevels = new[] { 4, 12, 24 };

        // Overlay: the coin counter.
        var overlay = hud.overlayScreen = Panel("Overlay", h).gameObject.AddComponent<OverlayScreen>();
        overlay.coinCount = Text("Coins", overlay.transform, "", 880, 1850, false);
        overlay.coinPlus = Text("CoinPlus", overlay.transform, "", 880, 1780, false);

        // The items and settings screens are built before Main, because Main's buttons take their
        // GameObjects as click targets.
        var items = hud.itemsScreen = BuildItems(h, game);
        var settings = hud.settingsScreen = BuildSettings(h);

        // Main: level, items, gift and item progress, settings, no ads.
        var main = hud.mainScreen = Panel("Main", h).gameObject.AddComponent<MainScreen>();
        var m = main.transform;
        main.level = Text("Level", m, "Level", 540, 1780);
        // The Items button gets two persistent listeners, added in this order: the first activates
        // the items screen, and the second calls main.Click.
        var itemsButton = Btn("Items", m, 100, 1650, "Items", items.gameObject, "SetActive", true);
        On(itemsButton.onClick, main, "Click");
        main.itemsIcon = (Image)itemsButton.targetGraphic;
        // As a child of the button, 580, 1000 puts the badge 40 pixels right of and 40 pixels
        // above the button's centre.
        main.notification = Img("Notification", itemsButton.transform, 580, 1000);
        // Each progress image sits at the centre of its holder. Its name is listed in Fills, so
        // Host.Screen reports its fill amount instead of its sprite.
        main.giftProgress = Img("GiftProgress", Ui("Gift", m, 540, 1650), 540, 960);
        main.itemProgress = Img("ItemProgress", Ui("ItemBar", m, 300, 1650), 540, 960);
        main.accuracyAdd = Text("AccuracyAdd", m, "", 540, 1550, false);
        // The No Ads button calls main.Click through onClick. The IAPButton added next reports the
        // purchase result to NoAdsComplete or NoAdsFailed.
        main.noAds = Btn("NoAds", m, 980, 1650, "No Ads", main, "Click");
        var iap = main.noAds.gameObject.AddComponent<IAPButton>();
        On(iap.onPurchaseComplete, main, "NoAdsComplete");
        On(iap.onPurchaseFailed, main, "NoAdsFailed");
        Btn("Settings", m, 100, 1850, "Settings", settings.gameObject, "SetActive", true);

        hud.playScreen = BuildPlay(h);
        hud.cutScreen = BuildCut(h);
        hud.winScreen = BuildWin(h);
        hud.giftScreen = BuildGift(h);
        hud.setsScreen = BuildSets(h);
        hud.upgradeScreen = BuildUpgrade(h);
        hud.bonusScreen = BuildBonus(h);

        // The rate panel and the hidden menu (ten taps on the hidden corner button).
        var rate = hud.rateAndroid = Panel("RatePanel", h, false).gameObject;
        Text("RateTitle", rate.transform, "Enjoying the game?", 540, 1100);
        Btn("Rate", rate.transform, 400, 900, "Rate", hud, "RateAndroid");
        Btn("Later", rate.transform, 680, 900, "Later", rate, "SetActive", false);
        // The hidden corner button has no label and sits in the top-right corner at 1040, 1880.
        Btn("HiddenButton", h, 1040, 1880, null, hud, "ClickHiddenButton");
        var menu = hud.hiddenMenu = Panel("HiddenMenu", h, false).gameObject;
        var t = menu.transform;
        // The hidden menu's buttons call Hud, overlay and main methods directly. AddCoins passes a
        // fixed 1000 to AddCoinCheat.
        Btn("ResetProgress", t, 540, 1500, "Reset progress", hud, "ResetAndRestart");
        Btn("SkipLevel", t, 540, 1380, "Skip level", hud, "SkipLevel");
        Btn("UnlockItems", t, 540, 1260, "Unlock items", hud, "UnlockItems");
        Btn("UnlockSets", t, 540, 1140, "Unlock sets", hud, "UnlockSets");
        Btn("TestRewarded", t, 540, 1020, "Test rewarded ad", hud, "TestRewardedAd");
        Btn("TestInterstitial", t, 540, 900, "Test interstitial ad", hud, "TestInterstitialAd");
        Btn("AddCoins", t, 540, 780, "Add coins", overlay, "AddCoinCheat", 1000);
        Btn("NoAdsCheat", t, 540, 660, "No ads cheat", main, "NoAdsCheat");
        // Close deactivates the hidden menu's own GameObject.
        Btn("CloseMenu", t, 540, 540, "Close", menu, "SetActive", false);
        return hud;
    }

    static PlayScreen BuildPlay(Transform h)
    {
        var play = Panel("Play", h, false).gameObject.AddComponent<PlayScreen>();
        var p = play.transform;
        var client = play.client = Ui("Client", p, 540, 1450).gameObject.AddComponent<ClientPanel>();
        client.portrait = Img("Portrait", client.transform, 400, 960);
        // The holder is a plain transform, not a RectTransform. Its offset and its 190 scale are
        // in the Hud's pixel units, so a weapon placed in it is shown about 190 × 0.000601 ≈ 0.11
        // of its world size.
        client.holder = Go("WeaponHolder", client.transform, new Vector3(150, 0, 0)).transform;
        client.holder.localScale = 190 * Vector3.one;
        play.tutorialLine = Ui("TutorialLine", p, 540, 700);
        Text("LineHint", play.tutorialLine, "Drag the blade over the stone", 540, 760);
        play.fingerLine = Img("FingerLine", play.tutorialLine).rectTransform;
        // The line tutorial starts visible and the infinity tutorial starts hidden.
        play.tutorialInfinity = Ui("TutorialInfinity", p, 540, 700, false);
        Text("InfinityHint", play.tutorialInfinity, "Sharpen the edge", 540, 760);
        play.fingerInfinity = Img("FingerInfinity", play.tutorialInfinity).rectTransform;
        play.release = Text("Release", p, "Release!", 540, 1100);
        play.progressGrid = Ui("Stages", p, 540, 1250).gameObject.AddComponent<GridLayoutGroup>();
        // The stage bar inside the grid serves as a prefab, and stages starts empty.
        play.stagePrefab = Bar("Stage", play.progressGrid.transform, 540, 960);
        play.stages = new List<Slider>();
        return play;
    }

    static CutScreen BuildCut(Transform h)
    {
        var cut = Panel("Cut", h, false).gameObject.AddComponent<CutScreen>();
        var c = cut.transform;
        cut.upgrade = Btn("Upgrade", c, 540, 300, "Upgrade", cut, "Upgrade");
        cut.cost = Text("Cost", cut.upgrade.transform, "", 540, 900, false);
        // Upgrade and Next item share one position on the cut screen.
        cut.nextItem = Btn("NextItem", c, 540, 300, "Next item", cut, "NextItem");
        cut.tutorial = Ui("CutTutorial", c, 540, 960, false);
        Text("CutHint", cut.tutorial, "Swipe to cut", 540, 1300);
        cut.finger = Img("CutFinger", cut.tutorial).rectTransform;
        return cut;
    }

    static WinScreen BuildWin(Transform h)
    {
        var win = Panel("Win", h, false).gameObject.AddComponent<WinScreen>();
        var w = win.transform;
        win.client = Ui("WinClient", w, 540, 1500);
        win.portrait = Img("WinPortrait", win.client);
        // ribbon and winRibbon refer to the same image. Both the win and lose ribbons start
        // hidden.
        win.winRibbon = win.ribbon = Img("WinRibbon", w, 540, 1300, false);
        Text("WinText", win.winRibbon.transform, "Excellent!", 540, 960);
        win.loseRibbon = Img("LoseRibbon", w, 540, 1300, false);
        Text("LoseText", win.loseRibbon.transform, "Try again", 540, 960);
        win.rewardPanel = Panel("Reward", w, false).gameObject;
        var r = win.rewardPanel.transform;
        Text("AccuracyTitle", r, "Accuracy", 540, 1180);
        win.progress = Bar("Quality", r, 540, 1120);
        win.accuracy = Text("Accuracy", r, "", 540, 1060, false);
        win.money = Text("Money", r, "", 540, 950, false);
        // Retry and Next share the Buttons panel, which starts active. The bonus button sits
        // outside it.
        win.buttons = Panel("Buttons", w).gameObject;
        win.retryButton = Btn("Retry", win.buttons.transform, 300, 400, "Retry", win, "Retry");
        win.nextButton = Btn("Next", win.buttons.transform, 780, 400, "Next", win, "Next");
        win.bonusButton = Btn("Bonus", w, 540, 600, "Bonus x6", win, "Watch");
        var blink = win.bonusButton.gameObject.AddComponent<ButtonBlink>();
        // The blink masks against the bonus button's own rect. The blink strip is 40 pixels wide
        // and keeps Ui's default height of 100.
        blink.mask = win.bonusButton.GetComponent<RectTransform>();
        blink.blink = Ui("Blink", win.bonusButton.transform, w: 40);
        win.confetti = Fx<ParticleSystem>("Confetti", w);
        return win;
    }

    static GiftScreen BuildGift(Transform h)
    {
        var gift = Panel("GiftScreen", h, false).gameObject.AddComponent<GiftScreen>();
        var g = gift.transform;
        gift.background = Img("GiftBackground", g);
        gift.animateRibbon = true;
        gift.ribbon = Ui("GiftRibbon", g, 540, 1350);
        Text("GiftTitle", gift.ribbon, "Mystery gift", 540, 960);
        // Open is built without a label, so the "Open" text made next is a child that code can
        // change through adText.
        gift.watch = Btn("Open", g, 540, 500, null, gift, "Open");
        gift.adText = Text("OpenLabel", gift.watch.transform, "Open", 540, 960);
        gift.skip = Btn("Skip", g, 540, 300, "Skip", gift, "Skip");
        gift.timer = Ui("Timer", g, 900, 500).gameObject;
        gift.timerFill = Img("TimerFill", gift.timer.transform);
        gift.timerCounter = Text("TimerCount", gift.timer.transform, "5", 540, 960, false);
        gift.giftMaterial = Mat("GiftPaper", Color.red);

        // The gift box prefab sits under prefabs, tilted -15° about x and 25° about y.
        var box = Go("Gift", prefabs, new Vector3(0, 0.3f, 1f)).AddComponent<Gift>();
        box.transform.localEulerAngles = new Vector3(-15, 25, 0);
        Model("GiftBox", box.transform, Box(Vector3.zero, 0.3f * Vector3.one), gift.giftMaterial);
        // The body spans y -0.15 to 0.15. The lid, centred at 0.17 with height 0.06, spans 0.14 to
        // 0.20, so it overlaps the body's top by 0.01.
        var lid = Model("GiftLid", box.transform, Box(new Vector3(0, 0.17f, 0), new Vector3(0.34f, 0.06f, 0.34f)), gift.giftMaterial);
        var anim = lid.gameObject.AddComponent<Animator>();
        anim.clips.Add(new AnimationClip("Open", 0.5f));
        anim.defaultState = "Open";
        // The lid's Animator holds a 0.5 s Open clip as its default state, but starts disabled.
        anim.enabled = false;
        gift.giftPrefab = box;

        var glow = Fx<ParticleSystem>("Glow", prefabs);
        var flare = Go("Flare", glow.transform);
        flare.AddComponent<SpriteRenderer>().sprite = Sprite("Flare");
        // The flare sprite is a child of the glow particle system and carries RotateFlareHolder.
        flare.AddComponent<RotateFlareHolder>();
        gift.glowEffect = glow;
        return gift;
    }

    static SetsScreen BuildSets(Transform h)
    {
        var sets = Panel("Sets", h, false).gameObject.AddComponent<SetsScreen>();
        var s = sets.transform;
        sets.title = Text("SetTitle", s, "", 540, 1450, false);
        sets.unlockedTitle = Text("UnlockedTitle", s, "New item unlocked!", 540, 1350, active: false).transform;
        sets.toggleGroup = Ui("Collections", s, 540, 1600).gameObject.AddComponent<ToggleGroup>();
        // A text-only toggle: its number is its graphic.
        var label = Text("Collection", sets.toggleGroup.transform, "", 540, 960, false);
        // The toggle uses its number text as its graphic. Its onValueChanged listener passes the
        // toggle itself to ShowSet.
        sets.togglePrefab = label.gameObject.AddComponent<Toggle>();
        sets.togglePrefab.targetGraphic = label;
        sets.togglePrefab.group = sets.toggleGroup;
        On(sets.togglePrefab.onValueChanged, sets, "ShowSet", sets.togglePrefab);
        sets.progressGrid = Ui("SetProgress", s, 540, 700).gameObject.AddComponent<GridLayoutGroup>();
        sets.progressPrefab = Bar("SetBar", sets.progressGrid.transform, 540, 960);
        sets.progresses = new List<Slider>();
        sets.play = Btn("Play", s, 540, 400, "Play", sets, "Play");

        var holder = Go("SetHolder", prefabs, new Vector3(0, 0.35f, 0.8f)).AddComponent<SetHolder>();
        holder.placesParent = Go("Places", holder.transform).transform;
        holder.place = new Transform[5];
        // Five places, one for each weapon in a set, at x -0.5, -0.25, 0, 0.25 and 0.5.
        for (int i = 0; i < 5; i++) holder.place[i] = Go("Place" + i, holder.placesParent, new Vector3(-0.5f + 0.25f * i, 0, 0)).transform;
        // The unknown box is a gray 0.3 x 0.4 x 0.1 block inside the holder.
        holder.unknown = Model("Unknown", holder.transform, Box(Vector3.zero, new Vector3(0.3f, 0.4f, 0.1f)), Mat("Unknown", Color.gray)).gameObject;
        sets.holderPrefab = holder;
        return sets;
    }

    static ItemsScreen BuildItems(Transform h, Game game)
    {
        var items = Panel("ItemsScreen", h, false).gameObject.AddComponent<ItemsScreen>();
        var s = items.transform;
        Text("ItemsTitle", s, "Items", 540, 1750);
        // The model target's offset and its 700 scale are in Hud pixel units: 700 × 0.000601 ≈
        // 0.42 world units per model unit.
        items.modelTarget = Go("ModelTarget", s, new Vector3(0, 350, -100)).transform;
        items.modelTarget.localScale = 700 * Vector3.one;
        var tabs = Ui("Tabs", s, 540, 1600).gameObject.AddComponent<ToggleGroup>();
        items.commonTab = Tgl("CommonTab", tabs.transform, 240, 960, "Common", tabs);
        items.mysteryTab = Tgl("MysteryTab", tabs.transform, 540, 960, "Mystery", tabs);
        items.levelTab = Tgl("LevelTab", tabs.transform, 840, 960, "Level", tabs);
        var pages = new RectTransform[3];
        var names = new[] { "Common", "Mystery", "Level" };
        var tabList = new[] { items.commonTab, items.mysteryTab, items.levelTab };
        var upgrades = new Button[3];
        var costs = new TextMeshProUGUI[3];
        for (int i = 0; i < 3; i++)
        {
            // Only the Common page starts active.
            pages[i] = Panel(names[i] + "Page", s, i == 0);
            Ui("Grid", pages[i], 540, 1000).gameObject.AddComponent<GridLayoutGroup>();
            // Each tab's onValueChanged gets two listeners with no fixed argument: TabClick on the
            // screen, and SetActive on that tab's page.
            On(tabList[i].onValueChanged, items, "TabClick");
            On(tabList[i].onValueChanged, pages[i].gameObject, "SetActive");
            // Built with no target, so the only click listener is the Upgrade call added below,
            // which carries that page's cost text as its argument.
            upgrades[i] = Btn(names[i] + "Upgrade", pages[i], 760, 350, "Upgrade");
            costs[i] = Text(names[i] + "UpgradeCost", upgrades[i].transform, "", 540, 900, false);
            On(upgrades[i].onClick, items, "Upgrade", costs[i]);
        }
        (items.commonPage, items.mysteryPage, items.levelPage) = (pages[0], pages[1], pages[2]);
        (items.commonUpgrade, items.mysteryUpgrade, items.levelUpgrade) = (upgrades[0], upgrades[1], upgrades[2]);
        (items.commonUpgradeCost, items.mysteryUpgradeCost, items.levelUpgradeCost) = (costs[0], costs[1], costs[2]);
        // Only the Common page gets an Unlock button with a cost text.
        items.commonUnlock = Btn("Unlock", pages[0], 320, 350, "Unlock", items, "Unlock");
        items.commonUnlockCost = Text("UnlockCost", items.commonUnlock.transform, "", 540, 900, false);
        Btn("CloseItems", s, 980, 1800, "Close", items, "Close");

        // The slot prefab is a label-less toggle. Its ToggleGroup is a new component on the items
        // screen's GameObject, not the tab group.
        var slot = items.togglePrefab = Tgl("Slot", s, 540, 960, null, items.gameObject.AddComponent<ToggleGroup>());
        // Each slot's value change passes the slot itself to Select.
        On(slot.onValueChanged, items, "Select", slot);
        // The model sits in front of the slot at z -50, and the back sprite sits behind it at z
        // 10. Both are in Hud pixel units.
        var model = Go("Model", slot.transform, new Vector3(0, 0, -50)).transform;
        model.localScale = 240 * Vector3.one;
        var back = Go("Back", slot.transform, new Vector3(0, 0, 10)).AddComponent<SpriteRenderer>();
        back.sprite = Sprite("SlotBack");
        Bar("Progress", slot.transform, 540, 880);
        Text("Level", slot.transform, "", 540, 1040, false);
        Text("Unknown", slot.transform, "?", 540, 960, false);
        // These lists start empty.
        items.toggles = new List<Toggle>();
        items.progresses = new List<Slider>();
        items.items = new List<Item>();
        items.backs = new List<SpriteRenderer>();
        items.unknowns = new List<TextMeshProUGUI>();
        return items;
    }

    static UpgradeScreen BuildUpgrade(Transform h)
    {
        var up = Panel("UpgradeScreen", h, false).gameObject.AddComponent<UpgradeScreen>();
        var u = up.transform;
        up.animateRibbon = true;
        up.ribbon = Ui("UpgradeRibbon", u, 540, 1350);
        Text("UpgradeTitle", up.ribbon, "Upgrade your item", 540, 960);
        up.upgrade = Btn("WatchUpgrade", u, 540, 500, null, up, "Watch");
        up.adText = Text("WatchUpgradeLabel", up.upgrade.transform, "Upgrade", 540, 960);
        up.skip = Btn("SkipUpgrade", u, 540, 300, "Skip", up, "Skip");
        // The upgrade holder is an empty object under prefabs at (0, 0.45, 1).
        up.upgradePrefab = Go("UpgradeHolder", prefabs, new Vector3(0, 0.45f, 1f));
        return up;
    }

    static BonusScreen BuildBonus(Transform h)
    {
        var bonus = Panel("BonusScreen", h, false).gameObject.AddComponent<BonusScreen>();
        var b = bonus.transform;
        bonus.animateRibbon = true;
        bonus.title = Ui("BonusTitle", b, 540, 1350).gameObject;
        Text("BonusTitleText", bonus.title.transform, "Bonus level", 540, 960);
        bonus.tap2open = Text("TapToOpen", b, "Tap to open", 540, 500, active: false).gameObject;
        // ChestMoney is a runtime-filled text that starts hidden.
        bonus.money = Text("ChestMoney", b, "", 540, 1200, false, false);
        bonus.failed = Panel("Failed", b, false).gameObject;
        bonus.ribbonFail = Ui("FailRibbon", bonus.failed.transform, 540, 1350);
        Text("FailText", bonus.ribbonFail, "Failed", 540, 960);
        bonus.retry = Btn("BonusRetry", bonus.failed.transform, 540, 400, "Retry", bonus, "Retry");
        bonus.success = Panel("Success", b, false).gameObject;
        Text("SuccessText", bonus.success.transform, "Extra chest!", 540, 1350);
        bonus.extra = Btn("OneMore", bonus.success.transform, 540, 500, null, bonus, "OneMore");
        bonus.adText = Text("OneMoreLabel", bonus.extra.transform, "Open", 540, 960);
        bonus.skip = Btn("Proceed", bonus.success.transform, 540, 300, "Proceed", bonus, "Proceed");
        // Multiplying by 0.6 scales all four components of Color.yellow, so the common chest's
        // colour is darker and also 0.6 alpha. The gold chest keeps full yellow.
        bonus.chestCommon = MakeChest("ChestCommon", Color.yellow * 0.6f);
        bonus.chestGold = MakeChest("ChestGold", Color.yellow);
        return bonus;
    }

    /// <summary>A chest: body, lid with the animator (Shake ends in the event that opens it), keyhole, ten coins.</summary>
    static Chest MakeChest(string name, Color color)
    {
        // Both chests sit under prefabs at (0, 0.25, 1.3).
        var chest = Go(name, prefabs, new Vector3(0, 0.25f, 1.3f)).AddComponent<Chest>();
        var mat = Mat(name, color);
        Model("ChestBody", chest.transform, Box(Vector3.zero, new Vector3(0.6f, 0.35f, 0.4f)), mat);
        // The body's top is at 0.175. The lid, centred at 0.22 with height 0.1, spans 0.17 to
        // 0.27, resting slightly into the body.
        var lid = Model("ChestLid", chest.transform, Box(new Vector3(0, 0.22f, 0), new Vector3(0.62f, 0.1f, 0.42f)), mat);
        var anim = chest.animator = lid.gameObject.AddComponent<Animator>();
        // Within the 1.2 s Shake clip, events fire Shake at 0 s, Open at 0.6 s and Trigger at 1.2
        // s. ShakeOnly is 0.6 s long and fires only Shake.
        var shake = new AnimationClip("Shake", 1.2f);
        shake.AddEvent(new AnimationEvent { time = 0f, functionName = "Shake" });
        shake.AddEvent(new AnimationEvent { time = 0.6f, functionName = "Open" });
        shake.AddEvent(new AnimationEvent { time = 1.2f, functionName = "Trigger" });
        var shakeOnly = new AnimationClip("ShakeOnly", 0.6f);
        shakeOnly.AddEvent(new AnimationEvent { time = 0f, functionName = "Shake" });
        anim.clips.Add(shake);
        anim.clips.Add(shakeOnly);
        var proxy = lid.gameObject.AddComponent<AnimationEventProxy>();
        proxy.trigger = new UnityEvent();
        // Trigger reaches the chest through this proxy event, which calls the chest's Opened.
        On(proxy.trigger, chest, "Opened");
        proxy.shakeSound = Fx<AudioSource>("ShakeSound", lid.transform);
        proxy.openSound = Fx<AudioSource>("OpenSound", lid.transform);
        // The body's front face is at z -0.2, so the keyhole at -0.21 sits just in front of it,
        // turned 90° about x.
        chest.keyHole = Go("KeyHole", chest.transform, new Vector3(0, 0.05f, -0.21f)).transform;
        chest.keyHole.localEulerAngles = new Vector3(90, 0, 0);
        chest.money = Go("Money", chest.transform);
        var coin = Box(Vector3.zero, new Vector3(0.06f, 0.06f, 0.015f), "Coin");
        // All ten coins share one mesh, but each Mat call makes its own material. Their x runs
        // from -0.2 in steps of 0.045 to 0.205.
        for (int i = 0; i < 10; i++)
            Model("Coin", chest.money.transform, coin, Mat("Coin", Color.yellow), new Vector3(-0.2f + 0.045f * i, 0.1f, 0));
        return chest;
    }

    static SettingsScreen BuildSettings(Transform h)
    {
        var settings = Panel("SettingsScreen", h, false).gameObject.AddComponent<SettingsScreen>();
        var s = settings.transform;
        Text("SettingsTitle", s, "Settings", 540, 1600);
        Text("VibrationTitle", s, "Vibration", 300, 1300);
        // Each On/Off pair shares a position. The On button passes false and the Off button passes
        // true to the toggle method. All four buttons also call Click, which is added below.
        settings.vibroOn = Btn("VibroOn", s, 780, 1300, "On", settings, "ToggleVibro", false);
        settings.vibroOff = Btn("VibroOff", s, 780, 1300, "Off", settings, "ToggleVibro", true);
        Text("SoundTitle", s, "Sound", 300, 1150);
        settings.soundOn = Btn("SoundOn", s, 780, 1150, "On", settings, "ToggleSound", false);
        settings.soundOff = Btn("SoundOff", s, 780, 1150, "Off", settings, "ToggleSound", true);
        foreach (var b in new[] { settings.vibroOn, settings.vibroOff, settings.soundOn, settings.soundOff }) On(b.onClick, settings, "Click");
        settings.creditsPanel = Panel("CreditsPanel", s, false).gameObject;
        Text("CreditsTitle", settings.creditsPanel.transform, "Credits", 540, 1600);
        settings.creditsView = Ui("CreditsView", settings.creditsPanel.transform, 540, 1000);
        // The credit item prefab is placed in the credits view. Its three texts are filled at
        // runtime.
        var item = settings.creditItemPrefab = Ui("Credit", settings.creditsView, 540, 960).gameObject.AddComponent<CreditItem>();
        item.assetName = Text("AssetName", item.transform, "", 540, 1000, false);
        item.author = Text("Author", item.transform, "", 540, 960, false);
        item.link = Text("Link", item.transform, "", 540, 920, false);
        // Read from the same Data folder as the localization file, and it throws in the same way
        // if missing.
        settings.creditsFile = new TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "credits.txt")));
        // Credits opens the credits panel and also calls settings.Click.
        var credits = Btn("Credits", s, 540, 800, "Credits", settings.creditsPanel, "SetActive", true);
        On(credits.onClick, settings, "Click");
        Btn("CloseSettings", s, 980, 1800, "Close", settings, "Close");
        return settings;
    }
}
