/*
 * Shows the coin balance and animates coin changes. AddCoins updates Data.coins at once, then
 * floats a "+$n" or "-$n" label between a world point and the counter. Every redraw also rechecks
 * the main screen's notification, because the balance decides what is affordable.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

public class OverlayScreen : MonoBehaviour {
    [Header("Coins")]
    public TextMeshProUGUI coinCount;
    public TextMeshProUGUI coinPlus;

    private void UpdateCoinsCount() {
        coinCount.text = L10n.T("$") + Data.coins;
        Game.active.hud.mainScreen.CheckNotification();
    }

    public void Start() {
        UpdateCoinsCount();
        coinPlus.gameObject.SetActive(false);
    }

    public void AddCoinCheat(int count) {
        Data.coins += count;
        UpdateCoinsCount();
    }

    public Sequence AddCoins(Vector3 point, int count, bool isGift = false, float duration = 1f) {
        Data.coins += count;
        // The rendered text size is moved into world space so the label can aim half the text
        // width to the left of the counter's position.
        var sizef = coinCount.transform.TransformVector(coinCount.GetRenderedValues());

        var plus = Instantiate(coinPlus, coinCount.transform.parent);
        Vector3 target = Vector3.zero;
        // Gains fly into the counter and punch it on arrival; spends, including a count of zero,
        // fly out of it and punch right away.
        if (count > 0) {
            plus.text = "+" + L10n.T("$") + count;
            plus.transform.position = point;
            target = coinCount.transform.position - Vector3.right * sizef.x / 2f;
        } else {
            plus.text = "-" + L10n.T("$") + (-count);
            plus.transform.position = coinCount.transform.position - Vector3.right * sizef.x / 2f;
            target = point;
            PunchCoins();
        }
        plus.gameObject.SetActive(true);

        // A gift label starts at double size, waits 1s, and halves on the way, ending at normal
        // size.
        if (isGift) plus.transform.localScale *= 2f;

        var seq = DOTween.Sequence();

        seq.AppendInterval(isGift ? 1f : 0f);
        seq.Append(plus.transform.DOMove(target, duration));
        seq.Join(plus.transform.DOScale(plus.transform.localScale / 2f, duration));
        seq.AppendCallback(() => {
            if(count > 0) {
                PunchCoins();
            }
            Effect.active.MoneyText();
            Destroy(plus.gameObject);
        });

        return seq;
    }

    void PunchCoins() {
        UpdateCoinsCount();
        // Killing running tweens and resetting the scale keeps repeated punches from adding up.
        DOTween.Kill(coinCount.transform, false);
        coinCount.transform.localScale = Vector3.one;
        coinCount.transform.DOPunchScale(0.5f * coinCount.transform.localScale, 0.5f, 2, 1f);
        Effect.active.LightVibro();
    }
}
