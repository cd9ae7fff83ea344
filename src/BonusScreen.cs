/*
 * Runs the bonus-chest round after a level, using the current weapon as the key. Intro shows the
 * title and polls the ad button every half second. PrepareOpen spawns a chest and brings the key
 * to its keyhole, and a tap on the chest calls OpenChest. With a good enough blade the chest
 * opens, and its OnOpened event leads to Opened and then Success, which offers a gold chest until
 * maxCount is reached. A weak blade shows the failed panel instead. _chest holds the chest in play
 * and count holds the successes since Intro, and Outro stops the polling and sends the chest away.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class BonusScreen : MonoBehaviour
{
    public Chest chestCommon;
    public Chest chestGold;
    public GameObject tap2open;
    public GameObject failed;
    public GameObject success;
    public GameObject title;
    public Button retry;
    public Button extra;
    public Button skip;
    public TextMeshProUGUI money;
    public TextMeshProUGUI adText;
    /// <summary>
    /// Number of successes that offer a further gold chest; once count reaches it, Success calls
    /// Proceed.
    /// </summary>
    public int maxCount = 2;

    private Chest _chest;
    /// <summary>
    /// Reset by Intro and raised once per success that offers another chest.
    /// </summary>
    private int count;

    private static Weapon key
    {
        get { return Game.active.weapon; }
    }

    private static Hud hud
    {
        get { return Game.active.hud; }
    }

    private int score
    {
        // Blade quality scaled to a whole number, e.g. a quality of 0.734 gives 73; it is reported
        // by Proceed and Failed.
        get { return Mathf.RoundToInt(100f * key.blade.quality); }
    }


    private void Awake()
    {
        ribbon = title.GetComponent<RectTransform>();
        ribbonDown = ribbon.anchoredPosition;
        // The hidden position sits half a screen height above the resting one, so the title slides
        // in from above.
        ribbonUp = ribbonDown + Vector3.up*Screen.height/2;
    }

    private void Start()
    {
        // Pulses the tap prompt to 1.2 times its size and back, endlessly.
        tap2open.transform.DOScale(tap2open.transform.localScale*1.2f, 0.5f).SetLoops(-1, LoopType.Yoyo);
    }

    public void Intro()
    {
        gameObject.SetActive(true);
        title.gameObject.SetActive(true);
        failed.gameObject.SetActive(false);
        success.gameObject.SetActive(false);
        tap2open.gameObject.SetActive(false);
        count = 0;

        // With animateRibbon off, the title just appears in place.
        if (animateRibbon)
        {
            ribbon.anchoredPosition = ribbonUp;
            ribbon.DOAnchorPos(ribbonDown, 1f);
        }

        // Keeps refreshing the ad button until Outro cancels this.
        InvokeRepeating("CheckAd", 0.5f, 0.5f);
    }

    private void KillChest()
    {
        // _chest is cleared before the tween starts, so a new chest set by PrepareOpen is not
        // touched by the delayed Destroy.
        Chest chest = _chest;
        _chest = null;
        if (chest != null)
        {
            chest.transform.DOBlendableMoveBy(Vector3.left*5f, 1f).OnComplete(() => { Destroy(chest.gameObject); });
        }
    }
    
    public void Outro()
    {
        CancelInvoke("CheckAd");
        KillChest();

        gameObject.SetActive(false);
    }

    /// <summary>
    /// Joins three tweens: the key moves 0.7 below the keyhole and turns to its angle, while the
    /// chest slides in from 2 units to the right.
    /// </summary>
    public Sequence PrepareOpen(bool isCommon = true)
    {
        if (animateRibbon)
        {
            ribbon.DOAnchorPos(ribbonUp, 1f).OnComplete(() => { title.gameObject.SetActive(false); });
        }
        else
        {
            title.gameObject.SetActive(false);
        }

        Sequence open = DOTween.Sequence();
        _chest = Instantiate(isCommon ? chestCommon : chestGold);
        open.Join(key.transform.DOMove(_chest.keyHole.TransformPoint(new Vector3(0f, -0.7f)), 0.75f));
        open.Join(key.transform.DORotate(_chest.keyHole.eulerAngles, 0.75f, RotateMode.Fast));
        open.Join(_chest.transform.DOBlendableMoveBy(Vector3.right*2f, 1f).From());
        return open;
    }

    // Touch on chest
    public void OpenChest()
    {
        // Only acts while the prompt is shown; hiding it at once also blocks repeated taps.
        if (tap2open.activeSelf == false)
        {
            return;
        }

        tap2open.gameObject.SetActive(false);
        Sequence open = DOTween.Sequence();
        open.Append(key.transform.DOMove(_chest.keyHole.position, 0.6f));
        open.AppendCallback(() =>
        {
            // Parenting makes the key turn with the keyhole rotation below.
            key.transform.parent = _chest.keyHole; // Attach to chest
            key.blade.gameObject.SetActive(false);
        });

        // A quality of 0.5 opens the chest; 0.49 fails.
        if (key.blade.quality >= 0.5f)
        {
            open.AppendCallback(_chest.Open);
            open.Append(_chest.keyHole.transform.DOBlendableLocalRotateBy(new Vector3(0f, -180f), 0.5f).SetEase(Ease.InBack));

            // Opened runs once the chest raises OnOpened.
            _chest.OnOpened += Opened;
        }
        else
        {
            open.AppendCallback(_chest.FailOpen);
            open.Append(_chest.keyHole.transform.DOBlendableLocalRotateBy(new Vector3(0f, -30f), 0.5f).SetEase(Ease.InBack));
            open.AppendInterval(1f);
            open.AppendCallback(Failed);
        }
    }

    private void Opened()
    {
        // Collects the treasure, detaches the key and grows its blade back from zero height on the
        // way out, then calls Success.
        Sequence open = ShowTreasure();
        open.AppendCallback(() => { key.transform.parent = null; });
        open.AppendCallback(() => { key.blade.gameObject.SetActive(true); });
        open.Append(key.transform.DOMove(_chest.keyHole.TransformPoint(new Vector3(0f, -0.7f)), 0.75f));
        open.Join(key.blade.transform.DOScaleY(0f, 0.5f).From());
        open.AppendCallback(Success);
    }

    private void Success()
    {
        // With maxCount 2, the first success (count 0) shows skip after 2 seconds, the second
        // shows it at once, and the third calls Proceed.
        if (count < maxCount)
        {
            KillChest();
            PrepareOpen(false);

            success.gameObject.SetActive(true);
            extra.transform.localScale = Vector3.one;
            skip.transform.localScale = Vector3.zero;

            // Stops any running tween on the extra button before it is reset and disabled.
            DOTween.Kill(extra.transform);
            extra.interactable = false;

            Sequence open = DOTween.Sequence();
            if (count == 0)
            {
                open.AppendInterval(2f);
                open.Append(skip.transform.DOScale(Vector3.one, 0.25f));
            }
            else
            {
                skip.transform.localScale = Vector3.one;
            }

            count++;
            
        }
        else
        {
            Proceed();
        }
    }

    private void CheckAd()
    {
        Game.active.hud.CheckAd(extra, adText, L10n.T("Open"));
    }

    private DG.Tweening.Sequence ShowTreasure()
    {
        Sequence showTreasure = DOTween.Sequence();
        showTreasure.Append(_chest.Collect());
        return showTreasure;
    }

    /// <summary>
    /// Closes the bonus screen and hands over to the hud to restart the level.
    /// </summary>
    public void Retry()
    {
        Outro();
        hud.Retry();
    }

    public void Proceed()
    {
        Outro();
        // Reports the score, then moves the key to (0, 0, 0.5) and calls SetStage on the player
        // when it arrives.
        Analytics.Completed(score);
        key.transform.DOMove(new Vector3(0f, 0f, 0.5f), 0.5f).OnComplete(Game.active.player.SetStage);
    }

    public void OneMore()
    {
        Effect.active.Click();
        success.gameObject.SetActive(false);
        // The reward callback sets this flag and the close callback reads it. Only a completed ad
        // re-enables the player and the tap prompt; otherwise the round ends.
        bool watched = false;
        Game.active.ads.Rewarded(
            () => { watched = true; },
            () =>
            {
                if (watched)
                {
                    Game.active.player.enabled = true;
                    tap2open.gameObject.SetActive(true);
                }
                else
                {
                    Proceed();
                }
            }, "Bonus");
    }

    public void Failed()
    {
        Analytics.Failed(score);
        failed.gameObject.SetActive(true);

        if (animateRibbon)
        {
            // The fail ribbon slides down while the title slides up.
            ribbonFail.anchoredPosition = ribbonUp;
            ribbonFail.DOAnchorPos(ribbonDown, 1f);
            ribbon.DOAnchorPos(ribbonUp, 1f);
        }

        retry.transform.localScale = Vector3.one;
        retry.transform.DOPunchScale(0.2f*Vector3.one, 0.5f, 4, 1f);
    }

    /// <summary>
    /// Off by default, so the title is shown and hidden without sliding.
    /// </summary>
    [Header("Ribbon animation")] public bool animateRibbon = false;

    private RectTransform ribbon;
    public RectTransform ribbonFail;
    private Vector3 ribbonUp;
    private Vector3 ribbonDown;
}
