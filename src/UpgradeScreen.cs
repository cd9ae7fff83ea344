/*
 * Offers an ad-rewarded upgrade for an item whose progress is above 0 and below 1. HasUpgrade
 * decides whether the screen applies at the current level. Intro picks the item, drops its holder
 * in and starts polling the ad state. Watch or Skip ends the screen and hands control to the
 * player's CutStage. Outro stops the polling and destroys the item and holder.
 */
using DG.Tweening;
using TMPro;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;

public static class HollowUtils
{
    /// <summary>
    /// Adds a new EventTrigger component on every call; an entry for the given event type is added
    /// only when an action is given.
    /// </summary>
    public static EventTrigger AddTriggersEvents(this Selectable theSelectable, EventTriggerType eventTriggerType, Action<BaseEventData> onTriggerAction = null)
    {
        EventTrigger newTrigger = theSelectable.gameObject.AddComponent<EventTrigger>();

        if(onTriggerAction != null)
        {
            var trigger = new EventTrigger.Entry();
            trigger.eventID = eventTriggerType;
            trigger.callback.AddListener((x) => { onTriggerAction(x); });
            newTrigger.triggers.Add(trigger);
        }

        return newTrigger;
    }
}

public class UpgradeScreen : MonoBehaviour
{
    public Button upgrade;
    public Button skip;
    public TextMeshProUGUI adText;
    public GameObject upgradePrefab;
    private Item _item;
    private Transform _holder;

    [Header("Ribbon animation")]
    public bool animateRibbon;
    public RectTransform ribbon;
    private Vector3 ribbonUp;
    private Vector3 ribbonDown;

    private static Game game { get { return Game.active; } }
    private static int level { get { return Game.level; } }

    /// <summary>
    /// The ribbon's rest position, and a point half a screen height above it used as its hidden
    /// position.
    /// </summary>
    private void Awake()
    {
        ribbonDown = ribbon.localPosition;
        ribbonUp = ribbonDown + Vector3.up * Screen.height / 2;
    }

    public bool HasUpgrade()
    {
        // Only levels 7, 12, 17 and so on pass: level 6 fails since (6 - 2) % 5 is 4, while level
        // 7 gives 5 % 5 == 0.
        if(level < 6 || (level - 2) % 5 != 0)
        {
            return false;
        } 
        else
        {
            return game.items.Any(i => i.progress < 1f && i.progress > 0f);
        }
    }

    public void Intro()
    {
        // Shuffles by random keys and takes the first partly progressed item; expects HasUpgrade
        // to have held, since with no such item this yields null.
        var item = game.items.OrderBy(i => UnityEngine.Random.value).FirstOrDefault(i => i.progress < 1 && i.progress > 0);
        
        gameObject.SetActive(true);
        skip.transform.localScale = Vector3.zero;
        upgrade.transform.localScale = Vector3.one;
        skip.gameObject.SetActive(true);
        upgrade.gameObject.SetActive(true);
        upgrade.transform.DOKill();
        // The upgrade button starts disabled; CheckAd hands it to the HUD every 0.5 s from 0.5 s
        // on.
        upgrade.interactable = false;

        _holder = Instantiate(upgradePrefab).transform;

        _item = CreateItem(item, _holder);
        _holder.position += 4 * Vector3.up;
        //Display
        var sequence = DOTween.Sequence();
        // The holder starts 4 units up and drops over 1 s; the skip button scales in 2 s later.
        sequence.Append(_holder.DOBlendableMoveBy(-4 * Vector3.up, 1f));
        sequence.AppendInterval(2f);
        sequence.Append(skip.transform.DOScale(Vector3.one, 0.25f));

        if(animateRibbon)
        {
            ribbon.localPosition = ribbonUp;
            ribbon.DOLocalMove(ribbonDown, 1f);
        }
        //Show info
        InvokeRepeating("CheckAd", 0.5f, 0.5f);
    }

    void CheckAd()
    {
        Game.active.hud.CheckAd(upgrade, adText, L10n.T("Upgrade"));
    }

    private static Item CreateItem(Item prefab, Transform parent)
    {
        var item = Instantiate(prefab, parent);
        item.OnlyPart();
        item.Rotate();
        return item;
    }

    private void HideButtons()
    {
        skip.gameObject.SetActive(false);
        upgrade.gameObject.SetActive(false);
        upgrade.transform.DOKill();
    }

    public void Watch()
    {
        Effect.active.Click();
        HideButtons();

        var success = false;

        // The first callback marks a completed reward. The second checks the mark and either
        // upgrades and collects the item before continuing the stage, or falls back to Skip.
        game.ads.Rewarded(() => 
        {
            success = true;
        }, 
        () =>
        {
            if(success)
            {
                Game.active.ads.showInterstitial = false;
                _item.unlocked++;

                Analytics.Event("Item:AdUpgrade:" + _item.id);

                if(animateRibbon)
                {
                    ribbon.DOLocalMove(ribbonUp, 0.5f).OnComplete(() => this.gameObject.SetActive(false));
                } else
                {
                    gameObject.SetActive(false);
                }

                game.hud.mainScreen.CollectItem(_item).AppendCallback(game.player.CutStage);
            } else
            {
                Skip();
            }
        }, "upgrade");
    }

    public void Skip()
    {
        HideButtons();
        
        if(animateRibbon)
        {
            ribbon.DOLocalMove(ribbonUp, 0.5f).OnComplete(() => this.gameObject.SetActive(false));
        } 
        else
        {
            gameObject.SetActive(false);
        }

        // The holder sinks 2 units over 0.5 s before the stage continues.
        _holder.DOBlendableMoveBy(Vector3.down * 2, 0.5f).OnComplete(() => game.player.CutStage());
    }

    public void Outro()
    {
        // Stops the polling started by Intro; the null checks cover an Outro without an Intro.
        CancelInvoke("CheckAd");

        if(_item != null)
        {
            _item.StopRotate();
            Destroy(_item.gameObject);
        }

        if(_holder != null)
        {
            _holder.DOKill();
            Destroy(_holder.gameObject);
        }

        gameObject.SetActive(false);
    }
}
