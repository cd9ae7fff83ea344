/*
 * Drives the play-screen UI: looping finger hints for a vertical swipe and a figure-eight gesture,
 * a pulsing release prompt, and a row of progress sliders with one per stage. PrepareStages has to
 * run before UpdateStage or SelectStage, because both index straight into stages. UpdateStage
 * fills a bar, snaps it full near the end and, on level 1, queues the release prompt. SelectStage
 * cancels any queued prompt and enlarges only the chosen bar. Each tween target is killed before a
 * new tween starts, so animations don't stack on one transform.
 */
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayScreen : MonoBehaviour
{
    public ClientPanel client;

    [Header("Tutorials")] 
    public RectTransform tutorialInfinity;
    public RectTransform fingerInfinity;
    /// <summary>
    /// Local waypoints for a figure-eight that starts and ends at the centre, so each loop of the
    /// Catmull-Rom path joins the next without a jump.
    /// </summary>
    private readonly Vector3[] _infinityPath = new[]
    {
        new Vector3(0, 0),
        new Vector3(-125, -85),
        new Vector3(-215, 0),
        new Vector3(-125, 85),
        new Vector3(0, 0),
        new Vector3(125, -85),
        new Vector3(215, 0),
        new Vector3(125, 85),
        new Vector3(0, 0)
    };

    public RectTransform tutorialLine;
    public RectTransform fingerLine;
    /// <summary>
    /// Down, up and back down, so every loop ends where the next one begins.
    /// </summary>
    private readonly Vector3[] _linePath = new[]
    {
        new Vector3(0, -150),
        new Vector3(0, 150),
        new Vector3(0, -150)
    };

    public TextMeshProUGUI release;

    [Header("Progress")]
    public GridLayoutGroup progressGrid;

    public Slider stagePrefab;
    public List<Slider> stages;

    private bool _releaseActive;

    private Sequence _lineSequence;

    void Awake()
    {
        // The prefab sits in the scene as a clone template and is hidden so that only its copies
        // show.
        stagePrefab.gameObject.SetActive(false);
    }

    void Start()
    {
        // Endless yoyo pulse between 1x and 1.2x scale, 0.5 s each way. It keeps running while the
        // prompt is hidden.
        release.transform.DOScale(release.transform.localScale * 1.2f, 0.5f).SetLoops(-1, LoopType.Yoyo);
    }

    public void Intro()
    {
        gameObject.SetActive(true);

        this.release.gameObject.SetActive(false);
        client.gameObject.SetActive(true);

        // A fresh intro always starts on the line hint, with the figure-eight hint off.
        HideInfinity(); 
        ShowLine();
    }

    public void Outro()
    {
        gameObject.SetActive(false);
    }

    public void PrepareStages(int count)
    {
        // Surplus bars are removed from the front. For example, with 5 bars and count 3, the first
        // two are destroyed.
        while (stages.Count > count)
        {
            Destroy(stages[0].gameObject);
            stages.RemoveAt(0);
        }

        while (stages.Count < count)
        {
            var stage = Instantiate(stagePrefab, progressGrid.transform);
            stage.gameObject.SetActive(true);
            stages.Add(stage);
        }

        // Every bar is reset to empty, reused ones included.
        for (int i = 0; i < count; i++)
        {
            stages[i].value = 0;
        }
    }

    public void UpdateStage(int index, float progress)
    {
        // A full bar is locked, so later progress values can't lower it.
        if (stages[index].value == 1) return;

        // Anything from 0.98 up snaps to full. For example, 0.985 shows a full bar and punches it
        // once, and after that the early return stops further changes.
        if (progress >= 0.98f)
        {
            stages[index].value = 1;
            DOTween.Kill(stages[index].transform);
            // The bar is still the selected one: its stretch is set again before punching, since
            // the killed tween may have left it mid-scale.
            stages[index].transform.localScale = new Vector3(1f, 1.5f, 1f);
            stages[index].transform.DOPunchScale(0.4f * Vector3.one, 0.5f);

            // The prompt is queued only on level 1 and for the first three bars. _releaseActive
            // stops a second Invoke from being queued while one is pending.
            if (Game.level == 1 && index < 3 && !_releaseActive)
            {
                _releaseActive = true;
                Invoke("ShowRelease", 0.5f);
            }
        }
        else
        {
            stages[index].value = progress;
        }
    }

    public void SelectStage(int index)
    {
        release.gameObject.SetActive(false);
        // A pending prompt is cancelled so it can't appear after the player has moved to another
        // stage.
        CancelInvoke("ShowRelease");
        _releaseActive = false;

        // The chosen bar stretches to 1.5x height over 0.25 s, and all the others ease back to
        // normal scale.
        for (int i = 0; i < stages.Count; i++)
        {
            if (i == index)
            {
                DOTween.Kill(stages[i].transform);
                stages[i].transform.DOScale(new Vector3(1f, 1.5f, 1f), 0.25f);
            }
            else
            {
                DOTween.Kill(stages[i].transform);
                stages[i].transform.DOScale(Vector3.one, 0.25f);
            }
        }
    }

    public void ShowInfinity()
    {
        tutorialInfinity.gameObject.SetActive(true);

        DOTween.Kill(fingerInfinity.transform);
        // The finger is put back on the first waypoint so that every restart begins at the centre.
        // One loop takes 4 s.
        fingerInfinity.transform.localPosition = _infinityPath[0];
        fingerInfinity.transform.DOLocalPath(_infinityPath, 4f, PathType.CatmullRom, PathMode.Full3D).SetEase(Ease.Linear).SetLoops(-1);
    }

    public void HideInfinity()
    {
        tutorialInfinity.gameObject.SetActive(false);

        DOTween.Kill(fingerInfinity.transform);
    }

    public void ShowLine()
    {
        tutorialLine.gameObject.SetActive(true);

        // The old sequence is killed first, so repeated calls never run two loops at once.
        _lineSequence?.Kill();
        fingerLine.transform.localPosition = _linePath[0];
        // Each cycle shows the finger, waits 0.5 s, moves for 2 s, hides the finger and waits 0.5
        // s, for 3 s per cycle, repeated forever.
        _lineSequence = DOTween.Sequence().
            AppendCallback(() =>
            {
                fingerLine.gameObject.SetActive(true);
            }).
            AppendInterval(0.5f).
            Append(fingerLine.transform.DOLocalPath(_linePath, 2f, PathType.Linear, PathMode.Full3D).SetEase(Ease.Linear)).
            AppendCallback(() =>
            {
                fingerLine.gameObject.SetActive(false);
            }).
            AppendInterval(0.5f).
            SetLoops(-1, LoopType.Restart);
    }

    public void HideLine()
    {
        tutorialLine.gameObject.SetActive(false);

        _lineSequence?.Kill();
    }

    void ShowRelease()
    {
        release.gameObject.SetActive(true);
    }
}
