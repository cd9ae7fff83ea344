/*
 * Runs level setup and progression, reached through the lazily found active instance. On Awake it
 * gives each weapon and item an id from its array position. Load then replaces the current weapon,
 * picks a random client, fades the background and starts the grind stage. Progress is the Data
 * triple of round, set and weapon, which IncrementLevel advances like an odometer.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Game : MonoBehaviour
{
    private static Game _active;

    public Hud hud;
    public Player player;
    public Client client;
    public Weapon weapon;
    public Ads ads;
    public Material background;
    public Material lockedMaterial;
    public Material stageMaterial;
    public Client[] clients;
    public Set[] sets;
    public Item[] items;

    public static Game active
    {
        get {
            if (_active == null)
            {
                _active = FindObjectOfType<Game>();
            }
            return _active;
        }
    }

    /// <summary>
    /// With 3 sets, round 1, set 2 and weapon 4, the level is 5*(3*1+2)+4+1 = 30.
    /// </summary>
    public static int level => 5 * (active.sets.Length * Data.round + Data.set) + Data.weapon + 1;

    public Weapon weaponPrefab => sets[Data.set].weapons[Data.weapon];

    private void Awake()
    {
        Debug.Log("ID: " + Application.identifier);
        Application.targetFrameRate = 60;
        Initialize();
        Load();
    }

    private void Initialize()
    {
        for (var i = 0; i < sets.Length; i++)
        {
            for (var j = 0; j < sets[i].weapons.Length; j++)
            {
                // Ids come from positions, so reordering sets or weapons changes them.
                sets[i].weapons[j].id = string.Format("weapon_{0}_{1}", i, j);
            }
        }

        for (var i = 0; i < items.Length; i++)
        {
            items[i].id = string.Format("item_{0}", i);
        }
    }

    public void IncrementLevel()
    {
        sets[Data.set].weapons[Data.weapon].unlocked = true;

        // The weapon advances first. At the last weapon the set advances instead, and after the
        // last set the round rises and both reset to 0.
        if (Data.weapon < sets[Data.set].weapons.Length - 1)
        {
            Data.weapon++;
        }
        else if (Data.set < sets.Length - 1)
        {
            Data.set++;
            Data.weapon = 0;
        }
        else
        {
            Data.round++;
            Data.set = 0;
            Data.weapon = 0;
        }
    }

    public void Load()
    {
        Analytics.Started();
        ads.showInterstitial = true;
        // The previous weapon instance is destroyed before the next is made, so only one exists.
        if (weapon != null) { Destroy(weapon.gameObject); }
        client = clients[Random.Range(0, clients.Length)];
        weapon = Instantiate<Weapon>(weaponPrefab);
        sets[Data.set].UpdateBackground(background);
        player.GrindStage(PlayerStage.Grind);
    }

    [ContextMenu("Reset progress")]
    public void ResetProgress()
    {
        Data.Clear();

        // From the editor menu outside play mode, only the data is cleared; in play it also kills
        // tweens and reloads the scene.
        if (Application.isPlaying)
        {
            DOTween.KillAll();
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        }
    }
}
