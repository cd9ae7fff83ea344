/*
 * Settings panel: the vibration and sound switches write to Data and swap their on and off
 * buttons, and a credits list is built from a text asset. The player is disabled while the panel
 * is active. Escape or Close backs out of the credits first, then the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;

public class SettingsScreen : MonoBehaviour
{
    [Header("Credits")]
    public GameObject creditsPanel;
    public Transform creditsView;
    public TextAsset creditsFile;
    public CreditItem creditItemPrefab;

    /*- Settings -*/

    [Header("Vibro")]
    public Button vibroOn;
    public Button vibroOff;

    [Header("Sound")]
    public Button soundOn;
    public Button soundOff;

    private void Start()
    {
        // Applies the stored values to the buttons; each call also sends an analytics event.
        ToggleVibro(Data.vibro);
        ToggleSound(Data.sound);

        creditsPanel.SetActive(false);
    }

    private void Update()
    {
        if(Input.GetKeyDown(KeyCode.Escape)) { Close(); }
    }

    public void CreateCredits()
    {
        // Each line holds asset name, author and link separated by semicolons. Lines with fewer
        // than three fields, such as a trailing empty one, are skipped, and extra fields are
        // ignored.
        var concreteLines = creditsFile.text.Split('\n');

        foreach(var concreteLine in concreteLines)
        {
            var credits = concreteLine.Split(';');

            if(credits.Length < 3) { continue; }

            var item = Instantiate(creditItemPrefab, creditsView);
            item.assetName.text = credits[0];
            item.author.text = credits[1];
            item.link.text = credits[2];
        }

        creditItemPrefab.gameObject.SetActive(false);

    }

    public void Click()
    {
        Effect.active.Click();
    }

    public void ToggleVibro(bool on)
    {
        Data.vibro = on;
        vibroOn.gameObject.SetActive(on);
        vibroOff.gameObject.SetActive(!on);

        Analytics.Event("Vibro", on? 1 : 0);
    }

    public void ToggleSound(bool on)
    {
        Data.sound = on;
        soundOn.gameObject.SetActive(on);
        soundOff.gameObject.SetActive(!on);

        Analytics.Event("Sound", on? 1 : 0);
    }

    /// <summary>
    /// Disabling the player also stops SetsScreen's swipe handling while the panel is open.
    /// </summary>
    private void OnEnable()
    {
        Game.active.player.enabled = false;
        Effect.active.Click();
    }

    private void OnDisable()
    {
        Game.active.player.enabled = true;
    }

    public void Close()
    {
        Effect.active.Closed();

        if(creditsPanel.activeSelf)
        {
            creditsPanel.SetActive(false);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

}
