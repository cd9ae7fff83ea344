/*
 * Shows the game's weapon sets on 3D plates, grouped into collections of perCollection sets that a
 * row of toggles and a row of progress sliders page through. SetHolder clones one set's weapons
 * into its slots and spins the unlocked ones. SetsScreen creates one holder per shown set, slides
 * it in or out with DOTween, and keeps setIndex, holder, the toggles and the sliders in step.
 * Prepare must run first to build the toggles and sliders. Intro then flies the player's current
 * weapon onto its slot and, after a collection's final weapon, plays an item reward before Play is
 * enabled; horizontal swipes and the toggles move between sets.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Create holder with 4 weapons on a plate in self.
/// </summary>
public class SetHolder : MonoBehaviour
{
    /// <summary>
    /// Slots are indexed like the set's weapons, and Fill and Rotate index both arrays with the
    /// same i.
    /// </summary>
    public Transform[] place;
    public Transform placesParent;
    public GameObject unknown;

    public Weapon[] weapons;

    /// <summary>
    /// Each clone is lowered by its original's bounds center height, and a rotateInSet weapon turns
    /// its slot 90 degrees about X. Clones are stripped to their model first and then marked locked
    /// when not unlocked.
    /// </summary>
    public void Fill(Set set)
    {
        unknown.SetActive(false);
        weapons = new Weapon[set.weapons.Length];
        for(int i = 0; i < set.weapons.Length; i++)
        {
            var weaponOriginal = set.weapons[i];
            weapons[i] = Instantiate(weaponOriginal, place[i]);
            var bounds = weaponOriginal.GetBounds();

            weapons[i].transform.localPosition -= new Vector3(0, bounds.center.y);

            if(weapons[i].rotateInSet) {
                place[i].transform.localEulerAngles += new Vector3(90, 0, 0);
            }
            weapons[i].OnlyModel();

            if(!weapons[i].unlocked) { weapons[i].SetLocked(); }
        }
    }

    public void Show(bool show)
    {
        unknown.SetActive(!show);
        placesParent.gameObject.SetActive(show);
    }

    /// <summary>
    /// Each unlocked weapon's slot makes a full turn about the left axis every 6 seconds, linearly
    /// and endlessly, while locked slots stay still.
    /// </summary>
    public void Rotate()
    {
        for(int i = 0; i < place.Length; i++)
        {
            if(weapons[i].unlocked)
            {
                place[i].DOBlendableRotateBy(Vector3.left * 360, 6, RotateMode.FastBeyond360)
                    .SetLoops(-1, LoopType.Restart)
                    .SetEase(Ease.Linear);
            }
        }
    }

    /// <summary>
    /// Killing the slot tweens stops the endless spins when the holder is hidden or destroyed, so a
    /// holder that is shown again needs Rotate again.
    /// </summary>
    void OnDisable()
    {
        DOTween.Kill(transform);
        foreach(var p in place) { DOTween.Kill(p); }
    }

    void OnDrawGizmos()
    {
        foreach(var p in place)
        {
            Gizmos.DrawSphere(p.position, 0.05f);
        }
    }
}

public class SetsScreen : MonoBehaviour
{
    /// <summary>
    /// Number of sets per collection; the toggles, the sliders and the collection index all derive
    /// from it.
    /// </summary>
    public int perCollection = 4;
    public Transform unlockedTitle;
    public ToggleGroup toggleGroup;
    public Toggle togglePrefab;
    public Button play;
    public SetHolder holderPrefab;
    public TextMeshProUGUI title;
    public GridLayoutGroup progressGrid;
    public Slider progressPrefab;
    public List<Slider> progresses;

    private int setIndex;

    /// <summary>
    /// True when the saved set is the last of its collection and the saved weapon is its last one.
    /// With 4 per collection, set 7 gives (7 + 1) % 4 == 0, so the final weapon of set 7 qualifies.
    /// </summary>
    public bool isCollectionLastWeapon {
        get { return ((Data.set + 1) % perCollection == 0 && Data.weapon == sets[Data.set].weapons.Length - 1); }
    }

    private Weapon weapon { get { return Game.active.weapon; } }
    private Set[] sets { get { return Game.active.sets; } }

    /// <summary>
    /// Integer division truncates toward zero, so the -1 that Intro assigns maps to collection 0,
    /// the same as sets 0 to 3.
    /// </summary>
    private int collection { get { return setIndex / perCollection; } }
    private List<Toggle> toggles;

    public void Prepare()
    {
        gameObject.SetActive(true);
        togglePrefab.gameObject.SetActive(false);
        progressPrefab.gameObject.SetActive(false);
        // Ceiling division: 9 sets with 4 per collection give (9 - 1) / 4 + 1 = 3 toggles.
        var collections = (sets.Length - 1) / perCollection + 1;

        toggles = new List<Toggle>();

        for(int i = 0; i < collections; i++)
        {
            var nextToggle = Instantiate(togglePrefab, toggleGroup.transform);
            nextToggle.GetComponentInChildren<TextMeshProUGUI>().text = (i + 1).ToString();
            nextToggle.gameObject.SetActive(true);

            toggles.Add(nextToggle);
        }
        // One slider per set slot in a collection, reused for every collection; Ready rewrites
        // their values.
        for(int i = 0; i < perCollection; i++)
        {
            var nextProgress = Instantiate(progressPrefab, progressGrid.transform);
            nextProgress.gameObject.SetActive(true);
            progresses.Add(nextProgress);
        }
        toggles[collection].SetIsOnWithoutNotify(true);
        gameObject.SetActive(false);
    }

    private SetHolder holder;

    public void Intro()
    {
        // -1 matches no set index, so the following ShowSet never returns early and always loads a
        // holder.
        setIndex = -1;
        gameObject.SetActive(false);
        unlockedTitle.gameObject.SetActive(false);
        play.interactable = false;
        ShowSet(Data.set, false);
        // The screen object stays off while the weapon flies in and is switched on by the callback
        // afterwards.
        var sequence = WeaponIntro(Data.weapon);
        sequence.AppendCallback(() => { gameObject.SetActive(true); });
        if(isCollectionLastWeapon)
        {
            Item prefab = Game.active.hud.itemsScreen.GetLevelItem(Data.set); //All weapos unlocked but not all items.

            // The reward plays only while the level item is below full progress.
            if(prefab.progress < 1)
            {
                sequence.Append(ItemIntro(prefab));
            }
        }
        sequence.AppendCallback(() => {
            play.interactable = true;
            play.transform.DOPunchScale(0.2f * Vector3.one, 0.5f, 4, 1);
        });
        // Resetting the swipe marker drops any press that began before the intro.
        mouseDown = Vector3.forward;
    }

    public Sequence WeaponIntro(int weaponIndex)
    {
        // The bounds center in the weapon's own space; its y is used as an x offset on the target
        // position.
        var weaponPivot = weapon.transform.InverseTransformPoint(weapon.GetBounds().center);
        var weaponPlace = holder.place[weaponIndex];
        // The clone that Fill put on this slot is destroyed now, not when the sequence plays, so
        // the live weapon takes its place.
        Destroy(weaponPlace.GetChild(0).gameObject);

        var sequence = DOTween.Sequence();

        sequence.Append(weapon.transform.DOMove(weaponPlace.transform.position + new Vector3(weaponPivot.y, 0), 1));
        sequence.Join(weapon.transform.DORotateQuaternion(weaponPlace.rotation, 1));
        // On landing, Ready refreshes the sliders from unlock states. The current set's slider is
        // then lowered by one weapon's share and tweened back up: with 4 weapons and a value of
        // 0.75, it drops to 0.5 and climbs back to 0.75 over 0.5 s.
        sequence.AppendCallback(() => {
            weapon.transform.DOKill();
            Ready();
            weapon.transform.parent = weaponPlace;
            var levelScale = 1f / sets[setIndex].weapons.Length;
            var nextProgress = progresses[setIndex % perCollection];
            nextProgress.value -= levelScale;
            Game.active.hud.mainScreen.AddItemLevel(nextProgress.transform.position);

            nextProgress.DOValue(nextProgress.value + levelScale, 0.5f);
        });
        // Prepending runs the holder's slide-in from the right before the flight; autoReady is
        // false so Ready waits for the landing.
        sequence.Prepend(HolderIntro(false, false));

        return sequence;
    }

    private Sequence ItemIntro(Item prefab)
    {
        var item = Instantiate(prefab);

        // The event tells a first unlock from an upgrade by the count before the increment.
        if(item.unlocked == 0) {
            Analytics.Event("Item:SetUnlock:" + item.id);
        } else {
            Analytics.Event("Item:SetUpgrade:" + item.id);
        }

        item.unlocked++;
        item.OnlyModel();
        item.UpdateLocked();

        item.transform.localScale = 0.4f * Vector3.one;
        item.transform.position = new Vector3(0, 0.31f, -0.42f);
        item.transform.eulerAngles = Vector3.zero;

        // Spins about Y once every 4 seconds, looping until the final callback kills it.
        item.transform.DOBlendableLocalRotateBy(new Vector3(0, 360), 4, RotateMode.FastBeyond360)
            .SetLoops(-1)
            .SetEase(Ease.Linear);

        var sequence = DOTween.Sequence();

        sequence.AppendInterval(0.75f);
        sequence.Append(progressGrid.transform.DOPunchScale(0.2f * Vector3.one, 0.5f, 2, 1));
        sequence.AppendCallback(() => {
            unlockedTitle.gameObject.SetActive(true);
            holder.gameObject.SetActive(false);
            toggleGroup.gameObject.SetActive(false);
        });
        // From makes the item start 2 units to the right and slide to its set position.
        sequence.Append(item.transform.DOBlendableMoveBy(2 * Vector3.right, 1.5f).From());
        sequence.AppendCallback(() => {
            Effect.active.Unlock(item.transform.position, 1f);
        });
        sequence.Append(item.transform.DOPunchScale(0.1f * Vector3.one, 0.5f, 2, 1));
        sequence.AppendInterval(1.5f);

        sequence.Append(Game.active.hud.mainScreen.CollectItem(item));
        // Hiding the holder ran SetHolder.OnDisable, which killed its spins, so Rotate restarts
        // them once it is shown again.
        sequence.AppendCallback(() => {
            item.transform.DOKill();
            Destroy(item.gameObject);
            toggleGroup.gameObject.SetActive(true);
            unlockedTitle.gameObject.SetActive(false);
            holder.gameObject.SetActive(true);
            holder.Rotate();
        });

        return sequence;
    }

    public void Outro()
    {
        gameObject.SetActive(false);
        HolderOutro(false);
    }

    /// <summary>
    /// From starts the holder 4 units to the left when fromLeft is true, else 4 to the right, and
    /// moves it to where it stands. The background switches at once to setIndex's set.
    /// </summary>
    public Sequence HolderIntro(bool fromLeft, bool autoReady = true)
    {
        var sequence = DOTween.Sequence();

        //from -> currnter
        sequence.Append(holder.transform.DOBlendableMoveBy((fromLeft? -4 : 4) * Vector3.right, 1).From());
        sets[setIndex].UpdateBackground(Game.active.background);

        if(autoReady) { Ready(); }

        return sequence;
    }

    /// <summary>
    /// The holder leaves to the right when fromLeft is true, else to the left, opposite to where
    /// the next one enters. With no holder yet, an empty sequence is returned.
    /// </summary>
    public Sequence HolderOutro(bool fromLeft)
    {
        var sequence = DOTween.Sequence();

        if(holder == null) { return sequence; }

        // Captured so the callback destroys this holder even after LoadSet has replaced the field.
        var last = holder;

        //current -> to
        sequence.Append(last.transform.DOBlendableMoveBy((fromLeft ? 4 : -4) * Vector3.right, 1));
        sequence.AppendCallback(() =>
        {
            last.transform.DOKill();
            Destroy(last.gameObject);
        });

        return sequence;
    }

    /// <summary>
    /// Going to a lower index brings the new holder in from the left. The old holder is sent out
    /// before LoadSet overwrites the field.
    /// </summary>
    private void ShowSet(int index = 0, bool animate = true)
    {
        if(setIndex == index) { return; }
        bool fromLeft = setIndex > index;
        setIndex = index;
        if(animate) { HolderOutro(fromLeft); }

        toggles[collection].SetIsOnWithoutNotify(true);
        LoadSet(index);
        if(animate) { HolderIntro(fromLeft); }
    }

    public void ShowSet(Toggle toggle)
    {
        // The group calls this for the toggle turned off as well. Only a newly on toggle from the
        // list jumps to its collection's first set, so toggle 2 with 4 per collection shows set 8.
        var index = toggles.IndexOf(toggle);

        if(index < 0 || !toggle.isOn) { return; }
        Effect.active.Click();
        ShowSet(perCollection * index);
    }

    public void Play()
    {
        Game.active.hud.Next();
        Effect.active.Click();
    }

    /* MONO */

    
    private Vector3 mouseDown = Vector3.forward;

    /// <summary>
    /// Swipe detection, skipped while the player is disabled. mouseDown holds the press position,
    /// or Vector3.forward as a no-press marker, since Input.mousePosition has z 0 and never equals
    /// it.
    /// </summary>
    private void Update()
    {
        if(!Game.active.player.enabled) { return; }
        if(Input.GetMouseButtonDown(0))
        {
            mouseDown = Input.mousePosition;
            return;
        }

        if(Input.GetMouseButtonUp(0))
        {
            mouseDown = Vector3.forward;
            return;
        }

        if(mouseDown == Vector3.forward)
        {
            return;
        }

        var mouseOffset = Input.mousePosition - mouseDown;
    
        // A drag wider than a tenth of the screen, 108 pixels on a 1080-wide screen, counts as a
        // swipe: rightward shows the previous set, leftward the next. Clearing mouseDown
        // afterwards makes one drag move one set.
        if(Mathf.Abs(mouseOffset.x) > 0.1f * Screen.width)
        {
            if(mouseOffset.x > 0)
            {
                Left();
            } 
            else
            {
                Right();
            }
        
            toggles[collection].SetIsOnWithoutNotify(true);
            mouseDown = Vector3.forward;
        }
    }

    private void Ready()
    {
        holder.Rotate();
        title.gameObject.SetActive(true);
        // Set numbers are shown 1-based.
        title.text = string.Format("{0} {1}", L10n.T("Set"), setIndex + 1);
        progressGrid.gameObject.SetActive(true);
        // Shadows the property and holds the index of the first set in the current collection.
        var collection = perCollection * this.collection;
        
        for(int i = 0; i < progresses.Count; i++)
        {
            if(collection + i < sets.Length)
            {
                // Fraction of unlocked weapons, so 3 of 4 gives 0.75; slots past the last set show
                // 0.
                progresses[i].value = sets[collection + i].weapons.Average(w => (w.unlocked)? 1f : 0f);
            } 
            else
            {
                progresses[i].value = 0;
            }
            // The current set's slider is stretched to 1.5 times its height.
            progresses[i].transform.DOScaleY((i == setIndex % perCollection)? 1.5f : 1f, 0.25f);
        }
    }

    /// <summary>
    /// Stops at the first set with no wrap around. The outro runs before LoadSet, which replaces
    /// holder.
    /// </summary>
    private void Left()
    {
        if(setIndex == 0) { return; }
        HolderOutro(true);
        LoadSet(setIndex - 1);
        HolderIntro(true);
    }

    /// <summary>
    /// Stops at the last set with no wrap around.
    /// </summary>
    private void Right()
    {
        if(setIndex == sets.Length - 1) { return; }
        HolderOutro(false);
        LoadSet(setIndex + 1);
        HolderIntro(false);
    }

    private void LoadSet(int index)
    {
        setIndex = index;
        holder = Instantiate(holderPrefab);
        holder.Fill(sets[index]);
        // Weapons are shown for sets up to the saved one or with any unlocked weapon; other sets
        // show the unknown placeholder.
        holder.Show(index <= Data.set || sets[index].weapons.Any(w => w.unlocked));
    }
}
