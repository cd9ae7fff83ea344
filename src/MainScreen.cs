/*
 * Drives the main HUD screen: the gift and item progress bars, the upgrade notification badge and
 * the no-ads button. AddAccuracy and AddItemLevel float a label to a bar and then refill it.
 * CollectItem flies an item into the items icon. The progress values are read live from the static
 * Data and Game.level, so the bars show whatever those hold when a sequence is built. The no-ads
 * purchase callbacks all go through one delayed coroutine.
 */
using System.Collections;
using System.Linq;
using DG.Tweening;
using GameAnalyticsSDK;
using TMPro;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class MainScreen : MonoBehaviour {
    public Image itemsIcon;
    public Image notification;
    public Image giftProgress;
    public Image itemProgress;

    public TextMeshProUGUI accuracyAdd;
    public TextMeshProUGUI level;

    public Button noAds;

    public int giftMax = 200;
    /// <summary>
    /// Bar fill is capped at 0.85 until the gift counter reaches giftMax, then jumps to full; for
    /// example, a gift of 100 with giftMax 200 gives 0.425.
    /// </summary>
    float giftFill => Data.gift < giftMax ? 0.85f * Data.gift / giftMax : 1f;
    /// <summary>
    /// Cycles every 25 levels, so each level adds 1/25, the 4% shown by AddItemLevel; level 5 gives
    /// 4/25 = 0.16 and level 26 wraps back to 0.
    /// </summary>
    float itemFill => (Game.level - 1) % 25 / 25f;

    Hud hud => Game.active.hud;
    Game game => Game.active;

    void Start() {
        notification.transform.DOPunchRotation(new Vector3(0f, 0f, 30f), 1f, 4, 1f).SetLoops(-1);
        accuracyAdd.gameObject.SetActive(false);
        giftProgress.fillAmount = giftFill;
        itemProgress.fillAmount = itemFill;

        CheckNotification();
        CheckNoAds();
    }

    /// <summary>
    /// Shows the badge when the first page still has unlockable slots and the unlock can be
    /// afforded, or when any partly upgraded item has an affordable upgrade.
    /// </summary>
    public void CheckNotification() {
        var items = Game.active.items;
        if (hud.itemsScreen.unlocked < Mathf.Min(hud.itemsScreen.perPage, items.Length) && Data.coins >= hud.itemsScreen.unlockStartCost) notification.gameObject.SetActive(true);
        else if (items.Where(item => item.unlocked != item.count && item.unlocked > 0).Any(i => Data.coins >= i.upgradeCost)) notification.gameObject.SetActive(true);
        else notification.gameObject.SetActive(false);
    }

    public Sequence AddAccuracy(Vector3 point, float accuracy) {
        // An accuracy of 0.73 adds 73 to the gift counter and shows "+73%".
        var add = Mathf.RoundToInt(100 * accuracy);
        Data.gift += add;

        var text = Instantiate(accuracyAdd, accuracyAdd.transform.parent);
        text.text = $"+{add}%";
        text.gameObject.SetActive(true);
        text.transform.position = point;

        var seq = DOTween.Sequence();
        seq.Append(text.transform.DOMove(giftProgress.transform.position, 1f));
        seq.AppendCallback(() => {
            Effect.active.MoneyText();
            Destroy(text.gameObject);
            Effect.active.LightVibro();
        });
        // giftFill is read here, after Data.gift was raised, so the bar animates to the new value.
        seq.Append(giftProgress.DOFillAmount(giftFill, 1f));
        seq.Join(giftProgress.transform.parent.DOPunchScale(0.2f * Vector3.one, 0.5f, 2, 1f));

        return seq;
    }

    public Sequence AddItemLevel(Vector3 point) {
        var text = Instantiate(accuracyAdd, accuracyAdd.transform.parent);
        text.text = "+4%";
        text.gameObject.SetActive(true);
        text.transform.position = point;

        var seq = DOTween.Sequence();
        seq.Append(text.transform.DOMove(itemProgress.transform.position, 1f));
        seq.AppendCallback(() => {
            Effect.active.MoneyText();
            Destroy(text.gameObject);
            Effect.active.LightVibro();
        });
        seq.Append(itemProgress.DOFillAmount(itemFill, 1f));
        seq.Join(itemProgress.transform.parent.DOPunchScale(0.2f * Vector3.one, 0.5f, 2, 1f));

        return seq;
    }

    /// <summary>
    /// The item flies along a curve, with linear X and ease-in Y, while shrinking, then the icon
    /// pulses.
    /// </summary>
    public Sequence CollectItem(Item item) {
        var seq = DOTween.Sequence();
        seq.Join(item.transform.DOMoveX(itemsIcon.transform.position.x, 1f).SetEase(Ease.Linear));
        seq.Join(item.transform.DOMoveY(itemsIcon.transform.position.y, 1f).SetEase(Ease.InQuad));
        seq.Join(item.transform.DOScale(0f, 1f).SetEase(Ease.InExpo));
        seq.Append(itemsIcon.transform.DOScale(1.2f, 0.1f));
        seq.Append(itemsIcon.transform.DOScale(1f, 0.2f));
        seq.AppendCallback(() => {
            // Stops any tweens still running on the collected item's transform.
            DOTween.Kill(item.transform, false);
        });

        // Data.item is set at once to the index whose id matches, before the animation ends; with
        // no match it stays unchanged.
        var items = Game.active.items;
        for(int i=0; i < items.Length; i++) {
            if(items[i].id == item.id) {
                Data.item = i;
                break;
            }
        }

        return seq;
    }

    void CheckNoAds() {
        if(Data.noAds) {
            noAds.gameObject.SetActive(false);
        }
    }

    public void NoAdsCheat() {
        NoAdsComplete(null);
    }

    public void NoAdsComplete(Product product) {
        StartCoroutine(NoAdsDelayed(product));
    }

    /// <summary>
    /// Runs the short wait before unlocking for the cheat, the real purchase and the
    /// duplicate-transaction path alike.
    /// </summary>
    IEnumerator NoAdsDelayed(Product product) {
        yield return new WaitForSeconds(0.1f);
        game.ads.NoAds();
        CheckNoAds();

        // Only a real purchase carries a product, so the cheat and duplicate-transaction paths
        // send no revenue event.
        if(product != null) {
            GameAnalytics.NewBusinessEvent(product.metadata.isoCurrencyCode, System.Convert.ToInt32(product.metadata.localizedPrice), "noad", product.definition.id, "main");
            GameAnalytics.NewDesignEvent("noad:success");
        }
    }

    public void NoAdsFailed(Product product, PurchaseFailureReason reason) {
        // A duplicate transaction is treated as already owned and unlocks no-ads, but the fail
        // events below are still sent.
        if(reason == PurchaseFailureReason.DuplicateTransaction) {
            NoAdsComplete(null);
        }
        GameAnalytics.NewDesignEvent("noad:fail");
        GameAnalytics.NewErrorEvent(GAErrorSeverity.Warning, reason.ToString());
    }

    public void Click() {
        Effect.active.Click();
    }
}
