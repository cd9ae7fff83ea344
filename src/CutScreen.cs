/*
 * Shows the selected item so it can be cut, along with the upgrade and next-item buttons. Show
 * instantiates items[selected] 4 units to the right and slides it in. When item.unlocked is above
 * 0, it then enables cutting and the finger tutorial. Hide slides the current item out to the left
 * and destroys it. Upgrade spends coins through the overlay screen and then raises unlocked. The
 * selection is kept in Data.item.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CutScreen : MonoBehaviour
{
    public Vector3 itemPosition = new Vector3(0f, 0.4f, 1f);
    public int adReward = 1000;
    public Button upgrade;
    public Button nextItem;
    public TextMeshProUGUI cost;

    public RectTransform tutorial;
    public RectTransform finger;

    /// <summary>
    /// The finger moves from upper right to lower left.
    /// </summary>
    private readonly Vector3[] _fingerPath = new[]
    {
        new Vector3(250, 400f),
        new Vector3(-250, -400f),
    };

    private Item item;
    private Sequence fingerSequence;

    private int selected
    {
        get { return Data.item; }
        set { Data.item = value; }
    }

    private Item[] items
    {
        get { return Game.active.items; }
    }

    public void Intro()
    {
        gameObject.SetActive(true);
        Show(1, 1f);
    }

    public void Outro()
    {
        gameObject.SetActive(false);
        Hide(1, 1f);
    }

    public void UpdateItem()
    {
        // If the same item is still selected, it is refreshed in place; otherwise the old item is
        // swapped for the new one.
        if (items[selected].id == item.id)
        {
            item.UpdateLocked();
            if (item.unlocked > 0)
            {
                ShowTutorial();
                Game.active.player.CutEnable();
            }

            UpdateButtons();
        }
        else
        {
            Hide(1, 1f);
            Show(1, 1f);
        }
    }

    private void Show(int direction, float duration)
    {
        item = Instantiate(items[selected]);
        item.Prepare();
        item.transform.position = itemPosition;
        // With direction 1 the item starts 4 units to the right and the tween below brings it back
        // to itemPosition.
        item.transform.position += direction*4f*Vector3.right;
        HideTutorial();

        nextItem.gameObject.SetActive(false);
        upgrade.gameObject.SetActive(false);
        Game.active.player.CutDisable();
        item.transform.DOBlendableMoveBy(-direction*4f*Vector3.right, duration)
            .OnComplete(() =>
            {
                if (item.unlocked > 0)
                {
                    ShowTutorial();
                    Game.active.player.CutEnable();
                }

                UpdateButtons();
            });
    }

    private void Hide(int direction, float duration)
    {
        // The old item is captured locally because Show replaces item before this tween finishes.
        Item old = item;
        old.transform.DOBlendableMoveBy(-direction*4f*Vector3.right, duration)
            .OnComplete(() =>
            {
                old.StopRotate();
                Destroy(old.gameObject);
            });
    }

    private void UpdateButtons()
    {
        // While progress is below 1, upgrade is offered; e.g. 500 coins against a cost of 500
        // enables it and starts its endless punch.
        if (item.progress < 1f)
        {
            nextItem.gameObject.SetActive(false);
            upgrade.gameObject.SetActive(true);
            upgrade.interactable = Data.coins >= item.upgradeCost;

            DOTween.Kill(upgrade.transform);
            upgrade.transform.localScale = Vector3.one;
            if (upgrade.interactable)
            {
                upgrade.transform.DOPunchScale(0.2f*Vector3.one, 1f, 2).SetLoops(-1);
            }

            cost.text = L10n.T("$") + item.upgradeCost;
        }
        else
        {
            nextItem.gameObject.SetActive(true);
            upgrade.gameObject.SetActive(false);
        }
    }

    public void NextItem()
    {
        Effect.active.Click();
        int next = Game.active.hud.itemsScreen.GetRandom(selected);
        // -1 keeps the current selection, but the item is still swapped for a new copy.
        if (next != -1)
        {
            selected = next;
        }

        Hide(1, 1f);
        Show(1, 1f);
    }

    public void ShowTutorial()
    {
        // Before level 3 the tutorial shows at once; later it waits 5 seconds, and HideTutorial
        // cancels that wait.
        if (Game.level < 3)
        {
            EnableTutorial();
        }
        else
        {
            Invoke("EnableTutorial", 5f);
        }
    }

    private void EnableTutorial()
    {
        tutorial.gameObject.SetActive(true);
        // Kills the previous loop so only one finger animation runs.
        if (fingerSequence != null)
        {
            fingerSequence.Kill();
        }

        finger.transform.localPosition = _fingerPath[0];

        fingerSequence = DOTween.Sequence()
            .AppendInterval(0.5f)
            .Append(finger.transform.DOLocalPath(_fingerPath, 1f, PathType.Linear).SetEase(Ease.Linear))
            .AppendInterval(0.5f)
            .SetLoops(-1);
    }

    private void HideTutorial()
    {
        CancelInvoke("EnableTutorial");
        tutorial.gameObject.SetActive(false);
        fingerSequence.Kill();
    }

    public void CutPrepare()
    {
        HideTutorial();
    }

    public void CutCancel()
    {
        ShowTutorial();
    }

    public void Cutted()
    {
        item.HideLocked();
        item.StopRotate();

        Analytics.Event("Item:Hit:" + item.id);

        upgrade.gameObject.SetActive(false);
        nextItem.gameObject.SetActive(false);
    }

    public void Upgrade()
    {
        Effect.active.Click();
        // The button is disabled first, so a second tap cannot start another charge while the coin
        // animation runs.
        upgrade.interactable = false;
        DOTween.Kill(upgrade.transform);
        Game.active.hud.overlayScreen.AddCoins(cost.transform.position, -item.upgradeCost)
            .OnComplete(UpgradeItem);
    }

    private void UpgradeItem()
    {
        Analytics.Event("Item:CutUpgrade:" + item.id);
        // SetUnlocked receives the count before the increment below.
        item.SetUnlocked(item.unlocked, true);
        Effect.active.Unlock(item.transform.position);
        item.unlocked++;
        UpdateButtons();
    }
}
