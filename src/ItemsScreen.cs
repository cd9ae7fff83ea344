/*
 * Runs the collection screen. Game.active.items is split into three tabs of perPage slots each:
 * common, mystery and level. Each slot gets a toggle holding a physics-free copy of the item, a
 * back sprite, a progress slider and an Unknown label. These sit in parallel lists indexed by
 * global slot, which matches the prefab index because Prepare fills the pages in order. The
 * selected slot is saved in Data.item and decides which tab opens. Unlock and Upgrade pay through
 * the overlay's coin sequence, disable every button, animate, then save progress and call
 * UpdateButtons.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using TMPro;

public class ItemsScreen : MonoBehaviour
{
    public int perPage = 9;
    public int unlockStartCost = 100;
    public Transform modelTarget;
    public Toggle commonTab, mysteryTab, levelTab;
    public RectTransform commonPage, mysteryPage, levelPage;
    public Toggle togglePrefab;
    public Button commonUnlock;
    public Button commonUpgrade, mysteryUpgrade, levelUpgrade;
    public TextMeshProUGUI commonUnlockCost, commonUpgradeCost, mysteryUpgradeCost, levelUpgradeCost;

    public List<Toggle> toggles;
    public List<Slider> progresses;
    public List<Item> items;
    public List<SpriteRenderer> backs;
    public List<TextMeshProUGUI> unknowns;

    /// <summary>
    /// Slices of the prefab array per tab; their unlocked counts read the same saved data as the
    /// display copies, since both look it up by id.
    /// </summary>
    private Item[] commonPrefabs, mysteryPrefabs, levelPrefabs;

    private int selected
    {
        get => Data.item;
        set => Data.item = value;
    }
    private Item[] prefabs => Game.active.items;
    /// <summary>
    /// Counts common items with at least one part unlocked; this decides whether the unlock button
    /// shows.
    /// </summary>
    public int unlocked => commonPrefabs.Count(item => item.unlocked > 0);
    private int collectionSets => Game.active.hud.setsScreen.perCollection;
    /// <summary>
    /// With perPage 9, slot 12 is in tab 1, the mystery tab.
    /// </summary>
    private int tab => selected / perPage;

    public void Prepare ()
    {
        // The template stays hidden; only its copies appear.
        togglePrefab.gameObject.SetActive(false);

        InitializePage(0, commonPage);
        InitializePage(1, mysteryPage);
        InitializePage(2, levelPage);

        commonPrefabs = prefabs.Take(perPage).ToArray();
        mysteryPrefabs = prefabs.Skip(perPage).Take(perPage).ToArray();
        levelPrefabs = prefabs.Skip(perPage * 2).Take(perPage).ToArray();
    }

    private void InitializePage (int index, RectTransform page)
    {
        int start = index * perPage;

        // Stops early when the prefab array runs out, so a last page can have fewer than perPage
        // slots.
        for (int i = start, to = start + perPage; i < to && i < prefabs.Length; i++)
        {
            var toggle = Instantiate(togglePrefab, page.GetComponentInChildren<GridLayoutGroup>(true).transform);
            toggle.gameObject.SetActive(true);
            toggle.SetIsOnWithoutNotify(false);
            toggle.interactable = prefabs[i].unlocked > 0;
            // A locked slot can't be toggled, so pressing one only plays the locked effect.
            toggle.AddTriggersEvents(EventTriggerType.PointerDown, (e) =>
            {
                if (!toggle.interactable)
                    Effect.active.Locked();
            });
            toggles.Add(toggle);

            var item = Instantiate(prefabs[i], toggle.transform.Find("Model"));
            item.OnlyModel();
            item.gameObject.isStatic = true;
            item.transform.localPosition = Vector3.zero;
            item.transform.localEulerAngles = new Vector3(-20f, 0f, 0f);
            items.Add(item);

            var back = toggle.GetComponentInChildren<SpriteRenderer>(true);
            back.enabled = item.unlocked > 0;
            backs.Add(back);

            var progress = toggle.GetComponentInChildren<Slider>(true);
            progresses.Add(progress);

            var level = toggle.transform.Find("Level").GetComponent<TextMeshProUGUI>();
            if (index == 2)
            {
                // With perPage 9 and 2 sets per collection, slot index 19, the tab's second, gives
                // 10 * 2 = "Level 20", the level at which its item is won.
                level.text = L10n.T("Level") + " " + (5 * collectionSets) * (i - start + 1);
            }
            else
                level.gameObject.SetActive(false);

            var unknown = toggle.transform.Find("Unknown").GetComponent<TextMeshProUGUI>();
            unknowns.Add(unknown);
        }
    }

    public Item GetMysteryItem ()
    {
        // Shuffles the mystery items and takes the first not fully unlocked; null when all are
        // complete.
        return mysteryPrefabs.OrderBy(i => UnityEngine.Random.value).FirstOrDefault(i => i.progress < 1f);
    }

    public Item GetLevelItem(int set)
    {
        // Each level item covers collectionSets sets: with 2 sets per collection, set 5 maps to
        // level item 2.
        return levelPrefabs[set / collectionSets];
    }

    public int GetRandom (int excludeIndex = -1)
    {
        // Picks a random slot with at least one unlocked part, skipping excludeIndex unless it is
        // -1; returns -1 when none qualifies.
        var exclude = excludeIndex == -1 ? null : items[excludeIndex];
        var found = items.Where(i => i.progress > 0f).Where(i => i != exclude).OrderBy(i => UnityEngine.Random.value).FirstOrDefault();
        return found == null ? -1 : items.IndexOf(found);
    }

    public void TabClick (bool on)
    {
        if (on) Effect.active.Click();
    }

    private void OnEnable ()
    {
        // The player stays off while this screen is open and is turned back on in OnDisable.
        Game.active.player.enabled = false;
        // All slots are refreshed from saved data before the selection is shown.
        UpdateItems();

        commonPage.gameObject.SetActive(false);
        mysteryPage.gameObject.SetActive(false);
        levelPage.gameObject.SetActive(false);

        // Only the page of the saved selection's tab is shown, and the tab toggles are set without
        // firing their events.
        switch (tab)
        {
            case 0:
                commonTab.SetIsOnWithoutNotify(true);
                mysteryTab.SetIsOnWithoutNotify(false);
                levelTab.SetIsOnWithoutNotify(false);
                commonPage.gameObject.SetActive(true);
                break;
            case 1:
                commonTab.SetIsOnWithoutNotify(false);
                mysteryTab.SetIsOnWithoutNotify(true);
                levelTab.SetIsOnWithoutNotify(false);
                mysteryPage.gameObject.SetActive(true);
                break;
            case 2:
                commonTab.SetIsOnWithoutNotify(false);
                mysteryTab.SetIsOnWithoutNotify(false);
                levelTab.SetIsOnWithoutNotify(true);
                levelPage.gameObject.SetActive(true);
                break;
        }
        // Select ignores toggles that are off, so this one is switched on first.
        toggles[selected].SetIsOnWithoutNotify(true);
        Select(toggles[selected]);
    }

    private void OnDisable ()
    {
        Game.active.player.enabled = true;
    }

    private void Update ()
    {
        if (UnityEngine.Input.GetKeyDown(KeyCode.Escape))
            Close();
    }

    public void Select (Toggle toggle)
    {
        // Toggles also report being turned off; only the one turned on is handled.
        if (!toggle.isOn) return;

        Effect.active.Click();

        var index = toggles.IndexOf(toggle);
        if (index < 0) return;
        
        for (int i = 0; i < toggles.Count; i++)
        {
            // Exactly one slot stays on across all three pages.
            toggles[i].SetIsOnWithoutNotify(i == index);
        }
        selected = index;

        // The running punch is killed and the scale reset, so quick repeated clicks don't leave
        // the toggle oversized.
        DOTween.Kill(toggle.transform, false);
        toggle.transform.localScale = Vector3.one;
        toggle.transform.DOPunchScale(0.2f * Vector3.one, 0.5f, 2, 1f);
        Effect.active.LightVibro();

        UpdateButtons();
    }

    private int GetIndex (Item prefab)
    {
        for (int i = 0; i < prefabs.Length; i++)
        {
            if (prefabs[i] == prefab) return i;
        }
        return -1;
    }

    public void Unlock ()
    {
        Effect.active.Click();
        // Every button stays off until UpdateButtons runs at the end of the animation, so nothing
        // can be bought twice mid-way.
        commonUnlock.interactable = commonUpgrade.interactable = mysteryUpgrade.interactable = levelUpgrade.interactable = false;

        var sequence = Game.active.hud.overlayScreen.AddCoins(commonUnlockCost.transform.position, -unlockStartCost);

        // Needs at least one locked common item; UpdateButtons hides this button once none remain.
        var left = commonPrefabs.Where(item => item.unlocked == 0).ToList();
        int index = 0;
        // With a single candidate the roulette is skipped and index 0 is the pick.
        if (left.Count > 1)
        {
            for (int i = 0; i < 30; i++)
            {
                sequence.AppendCallback(
                        () =>
                        {
                            // A repeat of the current highlight is bumped to the next candidate,
                            // so each step visibly moves. index is shared with the final callback,
                            // which uses the last pick.
                            var become = UnityEngine.Random.Range(0, left.Count);
                            if (become == index)
                                index = (become + 1) % left.Count;
                            else
                                index = become;

                            toggles[GetIndex(left[index])].SetIsOnWithoutNotify(true);
                            Effect.active.Click();
                        });

                // Fifteen steps of 0.1 s, then slowing down: step 20 waits 0.1 + 0.4 * 5 / 15 ≈
                // 0.23 s, and step 29 about 0.47 s.
                sequence.AppendInterval(i < 15 ? 0.1f : 0.1f + 0.4f * (i - 15) / 15f);
            }
        }

        sequence.AppendInterval (0.25f);
        sequence.AppendCallback(
                () =>
                {
                    // GetIndex returns the prefab index, which is also the slot index in the
                    // parallel lists.
                    selected = GetIndex(left[index]);
                    backs[selected].enabled = true;
                    toggles[selected].interactable = true;
                    toggles[selected].SetIsOnWithoutNotify(true);
                    unknowns[selected].enabled = false;
                    // UpdateItems hid the copy while it was locked; it must be visible before it
                    // is animated.
                    items[selected].gameObject.SetActive(true);
                    // Upgrading a slot with no parts unlocked opens its first part.
                    Upgrade(selected);
                });
    }

    public void Upgrade (TextMeshProUGUI cost)
    {
        Effect.active.Click();
        commonUnlock.interactable = commonUpgrade.interactable = mysteryUpgrade.interactable = levelUpgrade.interactable = false;

        // Coins are deducted first; the part upgrade runs when the coin animation sequence
        // finishes, on the item paid for even if another slot is selected meanwhile.
        int index = selected;
        Game.active.hud.overlayScreen.AddCoins(cost.transform.position, -items[selected].upgradeCost)
        .AppendCallback(
                () => Upgrade (index)
                );
    }

    private void Upgrade (int index)
    {
        // Reads the saved count before it is incremented, to tell a first unlock from an upgrade.
        var item = items[index];
        if (item.unlocked == 0)
        {
            Analytics.Event("Item:Unlock:" + item.id);
        }
        else
        {
            Analytics.Event("Item:Upgrade:" + item.id);
        }

        var progress = progresses[index];
        var model = toggles[index].transform.Find("Model");
        var scale = model.localScale;
        var position = model.localPosition;

        // The slot's graphic is hidden while its model flies to modelTarget, and it is shown again
        // once the model is back.
        toggles[index].targetGraphic.enabled = false;

        model.DOScale(modelTarget.localScale, duration: .5f);

        model.DOMove(modelTarget.position, duration: .5f)
            .OnComplete(
                    () => 
                    {
                        // unlocked is also the index of the next locked part: with 1 of 4
                        // unlocked, child 1 is restored with a punch, the count becomes 2 and the
                        // slider moves to 0.5.
                        item.SetUnlocked(item.unlocked, true);
                        Effect.active.Unlock(item.transform.position, 0.3f);
                        item.unlocked++;

                        // After a 1 s pause the model returns to its own scale and place in the
                        // slot.
                        model.DOScale(scale, duration: .5f)
                        .SetDelay(1f);

                        model.DOLocalMove(position, duration: .5f)
                        .SetDelay(1f)
                        .OnComplete(
                                () => 
                                {
                                    toggles[index].targetGraphic.enabled = true;
                                    progress.DOValue(1f * item.unlocked / item.count, duration: .5f);
                                    // Turns the purchase buttons back on according to the new
                                    // coins and counts.
                                    UpdateButtons();
                                }
                                );
                    }
                );
    }

    private void UpdateItems ()
    {
        for (int i = 0; i < items.Count; i++)
        {
            // A locked item shows only its Unknown label; an unlocked one shows its model, back
            // and progress.
            items[i].gameObject.SetActive(items[i].unlocked > 0);
            items[i].UpdateLocked();
            progresses[i].value = items[i].progress;
            backs[i].enabled = items[i].unlocked > 0;
            toggles[i].interactable = items[i].unlocked > 0;
            unknowns[i].enabled = items[i].unlocked == 0;
        }
    }

    private void UpdateButtons ()
    {
        // The unlock button shows while any common item is locked and is interactable only with
        // enough coins.
        commonUnlock.gameObject.SetActive(unlocked < commonPrefabs.Length);
        commonUnlock.interactable = Data.coins >= unlockStartCost;
        commonUnlockCost.text = "$".T() + unlockStartCost;

        if (!(commonUnlock.gameObject.activeSelf))
        {
            // Once the unlock button is gone, the common upgrade button moves to world x 0.
            var pos = commonUpgrade.transform.position;
            pos.x = 0;
            commonUpgrade.transform.position = pos;
        }

        // Only the upgrade button of the selected slot's tab is shown: with perPage 9, slot 12
        // shows the mystery one.
        if (selected < perPage)
        {
            UpdateUpgrade(commonUpgrade, commonUpgradeCost);
        }
        else
        {
            commonUpgrade.gameObject.SetActive(false);
        }

        if (selected >= perPage && selected < perPage * 2)
        {
            UpdateUpgrade(mysteryUpgrade, mysteryUpgradeCost);
        }
        else
        {
            mysteryUpgrade.gameObject.SetActive(false);
        }

        if (selected >= perPage * 2)
        {
            UpdateUpgrade(levelUpgrade, levelUpgradeCost);
        }
        else
        {
            levelUpgrade.gameObject.SetActive(false);
        }
    }

    private void UpdateUpgrade(Button upgrade, TextMeshProUGUI cost)
    {
        var item = items[selected];
        // Hidden once every part is unlocked.
        upgrade.gameObject.SetActive(item.unlocked < item.count);
        upgrade.interactable = Data.coins >= item.upgradeCost;
        cost.text = "$".T() + items[selected].upgradeCost;
    }

    public void Close ()
    {
        Effect.active.Closed();
        gameObject.SetActive(false);

        // In the cut stage, the cut screen reloads its item, since the selection may have changed
        // here.
        if (Game.active.player.stage == PlayerStage.Cut)
        {
            Game.active.hud.cutScreen.UpdateItem();
        }
    }
}
