/*
 * Runs the mystery gift screen. Intro builds a temporary holder with a glow and a gift that flies
 * in from the gift progress bar and then bounces in a loop, starts a five-second countdown and
 * polls for a ready rewarded ad. Open plays the ad and then either opens the gift into an item or
 * coins, or skips. Outro stops the polling and the bounce, then drops and destroys the holder, so
 * it relies on the holder and bounce fields that Intro sets.
 */
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GiftScreen : MonoBehaviour {
    public Button watch, skip;
    public TextMeshProUGUI adText;
    public Gift giftPrefab;
    public Material giftMaterial;
    public ParticleSystem glowEffect;
    public GameObject timer;
    public Image timerFill;
    public TextMeshProUGUI timerCounter;
    public Image background;

    [Header("Ribbon animation")] public bool animateRibbon;
    public RectTransform ribbon;
    /// <summary>
    /// Set once in Awake: the ribbon's rest position and a point half the screen height above it,
    /// which Intro slides in from and Outro slides back to.
    /// </summary>
    private Vector3 ribbonUp, ribbonDown;

    private Gift gift;
    private Sequence bounce;
    private Transform holder;

    private void Awake() {
        ribbonDown = ribbon.localPosition;
        ribbonUp = ribbonDown + Vector3.up * Screen.height / 2;
    }

    private void Start() {
        timer.transform.DOScale(timer.transform.localScale * 1.2f, 0.5f).SetLoops(-1, LoopType.Yoyo);
    }

    public void Intro() {
        gameObject.SetActive(true);
        background.gameObject.SetActive(true);
        Game.active.weapon.transform.DOBlendableMoveBy(2 * Vector3.right, 1);

        watch.gameObject.SetActive(true);
        watch.transform.localScale = Vector3.one;
        watch.interactable = false;
        // Clears the punch loop that Hud.CheckAd may have left from an earlier showing; the button
        // stays inactive until a poll finds an ad ready.
        DOTween.Kill(watch.transform);

        skip.gameObject.SetActive(true);
        // Skip grows in only after the 1 s gift flight and a 2 s wait, so about 3 s after Intro.
        skip.transform.localScale = Vector3.zero;

        holder = new GameObject("Holder").transform;
        Instantiate(glowEffect, holder).transform.position = new Vector3(0, 0.31f, 1.2f);

        Sequence intro = GiftIntro();
        intro.AppendInterval(2);
        intro.Append(skip.transform.DOScale(1, 0.25f));

        if (animateRibbon) {
            ribbon.localPosition = ribbonUp;
            ribbon.DOLocalMove(ribbonDown, 1);
        }

        InvokeRepeating(nameof(CheckAd), 0.5f, 0.5f);
        CountdownTimer();
    }

    /// <summary>
    /// Drains the fill from 1 to 0 linearly over 5 s, then hides the timer; every fourth frame the
    /// counter shows 5 minus the whole seconds elapsed, so at 0.3 s it reads 5 and at 4.6 s it
    /// reads 1.
    /// </summary>
    private void CountdownTimer() {
        timer.gameObject.SetActive(true);
        timerFill.fillAmount = 1;
        TweenerCore<float, float, FloatOptions> tween = timerFill.DOFillAmount(0, 5).SetEase(Ease.Linear);
        tween.OnUpdate(() => {
            if (Time.frameCount % 4 == 0) {
                timerCounter.text = (5 - (int) tween.position).ToString();
            }
        });
        tween.OnComplete(() => { timer.gameObject.SetActive(false); });
    }

    private void CheckAd() {
        Game.active.hud.CheckAd(watch, adText, L10n.T("Open"));
    }

    public void Outro() {
        CancelInvoke(nameof(CheckAd));
        // bounce is assigned only when the gift's fly-in ends, so it can still be null here.
        bounce?.Kill();
        // Children of the holder, including the gift, are destroyed with it once the 1 s drop
        // ends.
        holder.transform.DOBlendableMoveBy(4 * Vector3.down, 1).OnComplete(() => {
            Destroy(holder.gameObject);
            gameObject.SetActive(false);
        });

        if (animateRibbon) {
            ribbon.DOLocalMove(ribbonUp, 1);
        }
    }

    /// <summary>
    /// Returns a 1 s sequence, for the caller to extend, that grows the gift from zero at the
    /// progress bar into the prefab's own position and rotation; at its end a looping squash,
    /// stretch and hop with a 1 s pause is stored in bounce.
    /// </summary>
    private Sequence GiftIntro() {
        Sequence intro = DOTween.Sequence();
        gift = Instantiate(giftPrefab, holder);
        gift.transform.position = Game.active.hud.mainScreen.giftProgress.transform.position;
        gift.transform.localScale = Vector3.zero;

        Vector3 scale = Vector3.one;
        intro.Append(gift.transform.DOScale(scale, 1));
        intro.Join(gift.transform.DOMove(giftPrefab.transform.position, 1));
        intro.Join(gift.transform.DORotate(giftPrefab.transform.eulerAngles, 1));
        intro.AppendCallback(() => {
            bounce = DOTween.Sequence();
            bounce.Append(gift.transform.DOScaleX(1.1f * scale.x, 0.15f));
            bounce.Join(gift.transform.DOScaleY(0.9f * scale.y, 0.15f));
            bounce.Append(gift.transform.DOScaleX(0.9f * scale.x, 0.1f));
            bounce.Join(gift.transform.DOScaleY(1.1f * scale.y, 0.1f));
            bounce.Append(gift.transform.DOBlendableMoveBy(0.1f * Vector3.up, 0.15f));
            bounce.Join(gift.transform.DOScaleX(scale.x, 0.15f));
            bounce.Join(gift.transform.DOScaleY(scale.y, 0.15f));
            bounce.Append(gift.transform.DOBlendableMoveBy(-0.1f * Vector3.up, 0.15f));
            bounce.Append(gift.transform.DOScaleX(1.1f * scale.x, 0.1f));
            bounce.Join(gift.transform.DOScaleY(0.9f * scale.y, 0.1f));
            bounce.Append(gift.transform.DOScaleX(scale.x, 0.15f));
            bounce.Join(gift.transform.DOScaleY(scale.y, 0.15f));
            bounce.AppendInterval(1);
            bounce.SetLoops(-1);
        });
        return intro;
    }

    /// <summary>
    /// The item is parented to the holder, placed 0.1 above the point at scale 0.2, and logged as
    /// an unlock when unlocked was 0, otherwise as an upgrade.
    /// </summary>
    private Item CreateItem(Vector3 position, Item prefab) {
        Item instance = Instantiate(prefab, holder);
        instance.OnlyPart();
        if (instance.unlocked == 0) {
            Analytics.Event($"Item:MysteryUnlock:{instance.id}");
        } else {
            Analytics.Event($"Item:MysteryUpgrade:{instance.id}");
        }

        instance.unlocked++;
        instance.transform.position = position + new Vector3(0, 0.1f);
        instance.transform.eulerAngles = Vector3.zero;
        instance.transform.localScale = Vector3.one * 0.2f;
        return instance;
    }

    public void Open() {
        watch.gameObject.SetActive(false);
        skip.gameObject.SetActive(false);
        timer.gameObject.SetActive(false);
        Effect.active.Click();

        // Only the first callback sets watched; the second then opens the gift if it did and
        // behaves as Skip if not.
        bool watched = false;
        Game.active.ads.Rewarded(() => { watched = true; }, () => {
            if (watched) {
                OpenGift();
            } else {
                Skip();
            }
        }, "Mystery");
    }

    private void OpenGift() {
        Sequence sequence = DOTween.Sequence();
        sequence.AppendCallback(() => { gift.GetComponentInChildren<Animator>().enabled = true; });
        sequence.AppendInterval(0.5f);

        background.gameObject.SetActive(false);
        // The first gift ever opened gives items[14]; later ones ask the items screen, and a null
        // answer pays 1000 coins instead.
        Item mystery = Data.giftOpened == 0 ? Game.active.items[14] :
            Game.active.hud.itemsScreen.GetMysteryItem();
        if (mystery == null) {
            sequence.AppendCallback(() => { Effect.active.Unlock(gift.transform.position, 1); });
            sequence.AppendInterval(0.25f);
            sequence.AppendCallback(() => {
                Game.active.hud.overlayScreen.AddCoins(gift.transform.position + 0.3f * Vector3.up, 1000);
            });
            sequence.AppendInterval(1);
            sequence.Join(gift.transform.DORotate(new Vector3(-50, 0), 0.5f));
            sequence.Join(gift.transform.DOBlendableMoveBy(new Vector3(0, -1.5f, -0.5f), 0.75f));
        } else {
            Item item = CreateItem(gift.transform.position, mystery);
            // Hidden and already spinning about Y once every 2 s; it appears with the unlock
            // effect after the 0.5 s animator delay, then doubles to scale 0.4 while centring on
            // local x.
            item.gameObject.SetActive(false);
            item.transform.DOBlendableLocalRotateBy(new Vector3(0, 360), 2, RotateMode.FastBeyond360).SetLoops(-1)
               .SetEase(Ease.Linear);
            sequence.AppendCallback(() => {
                item.gameObject.SetActive(true);
                Effect.active.Unlock(gift.transform.position, 1);
            });
            sequence.AppendInterval(0.25f);
            sequence.Append(item.transform.DOScale(item.transform.localScale * 2, 1));
            sequence.Join(item.transform.DOBlendableMoveBy(new Vector3(0, 0, -0.3f), 1));
            sequence.Join(item.transform.DOLocalMoveX(0, 1));
            sequence.Join(gift.transform.DORotate(new Vector3(-60, 0), 0.3f));
            sequence.Join(gift.transform.DOBlendableMoveBy(new Vector3(0, -1.5f, -0.7f), 0.75f));
            sequence.Append(Game.active.hud.mainScreen.CollectItem(item));
        }

        sequence.AppendCallback(Game.active.player.SetStage);
        // Counted when the sequence is built, not when it ends.
        Data.giftOpened++;
    }

    public void Skip() {
        watch.gameObject.SetActive(false);
        skip.gameObject.SetActive(false);
        background.gameObject.SetActive(false);
        timer.gameObject.SetActive(false);
        Game.active.player.SetStage();
    }
}
