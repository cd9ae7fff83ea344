/*
 * Represents a collectible model whose direct children are its parts, unlocked in child order,
 * with the number of unlocked parts saved under the item's id. A locked part keeps its mesh, but
 * each of its materials is swapped for the game's locked material. The originals are cached per
 * child index so SetUnlocked can put them back. Prepare keeps the Cuttable physics for play, which
 * Hitted later sets loose. OnlyModel strips them for a display copy. One of the two must run
 * before SetLocked or SetUnlocked, which need the material cache.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

public class Item : MonoBehaviour
{
    public string id;
    public bool startUnlocked;
    public int startCost = 100;
    [Range(0f, 1f)]
    public float quality = 0.5f;

    private Cuttable[] cuttables;
    private Dictionary<int, List<Material>> materials;

    public int upgradeCost => startCost;
    public int unlocked
    {
        // Never below 1 when startUnlocked is set, so such an item has one part unlocked even with
        // nothing saved.
        get => Mathf.Max(startUnlocked ? 1 : 0, Data.Get(id, 0));
        set
        {
            // Writing saves the count, then asks the main screen to recheck its notification.
            Data.Set(id, value);
            Game.active.hud.mainScreen.CheckNotification();
        }
    }
    public int count => transform.childCount;
    /// <summary>
    /// 1f forces float division: 2 of 4 parts gives 0.5, not integer 0.
    /// </summary>
    public float progress => 1f * unlocked / count;

    public void Prepare ()
    {
        materials = new Dictionary<int, List<Material>>();
        cuttables = GetComponentsInChildren<Cuttable>(true);

        for (int i = 0; i < count; i++)
        {
            // Parts from index unlocked onward are locked; with 3 of 5 unlocked, children 3 and 4
            // get the locked material.
            if (i >= unlocked)
                SetLocked(i);
        }

        if (unlocked > 0)
            Rotate();
    }

    public void OnlyModel ()
    {
        materials = new Dictionary<int, List<Material>>();
        cuttables = GetComponentsInChildren<Cuttable>(true);

        foreach (var cuttable in cuttables)
        {
            Destroy(cuttable);
            Destroy(cuttable.GetComponent<MeshCollider>());
            Destroy(cuttable.GetComponent<Rigidbody>());
        }
    }

    public void OnlyPart ()
    {
        OnlyModel();

        for (int i = 0; i < count; i++)
        {
            // Every part except the next one to unlock is drawn locked; with 2 unlocked, only
            // child 2 keeps its materials.
            if (i != unlocked)
                SetLocked(i);
        }
    }

    public void UpdateLocked ()
    {
        for (int i = 0; i < count; i++)
        {
            if (i >= unlocked)
                SetLocked(i);
            else
                SetUnlocked(i, false);
        }
    }

    public void HideLocked ()
    {
        for (int i = 0; i < count; i++)
        {
            transform.GetChild(i).gameObject.SetActive(i < unlocked);
        }
    }

    public void ShowLocked ()
    {
        for (int i = 0; i < count; i++)
        {
            transform.GetChild(i).gameObject.SetActive(true);
        }
    }

    public void SetLocked (int index)
    {
        var part = transform.GetChild(index);
        // A part already cached is left alone, so locking twice cannot cache the locked material
        // in place of the originals.
        if (materials.ContainsKey(index)) return;

        var renderers = part.GetComponentsInChildren<MeshRenderer>();
        var originals = new List<Material>();
        foreach (var renderer in renderers)
        {
            var shared = renderer.sharedMaterials;
            // The originals of all renderers under the part go into one flat list in renderer
            // order, and SetUnlocked reads them back in that same order.
            originals.AddRange(shared);

            var locked = new Material[shared.Length];
            for (int i = 0; i < locked.Length; i++)
            {
                locked[i] = Game.active.lockedMaterial;
            }
            renderer.sharedMaterials = locked;
        }
        materials[index] = originals;
    }

    public void SetUnlocked (int index, bool punch = false)
    {
        var part = transform.GetChild(index);
        part.gameObject.SetActive(true);
        // A part that was never locked has nothing cached and keeps its materials.
        if (!materials.ContainsKey(index)) return;

        var renderers = part.GetComponentsInChildren<MeshRenderer>();
        var originals = materials[index];
        int next = 0;
        foreach (var renderer in renderers)
        {
            var restored = new Material[renderer.sharedMaterials.Length];
            for (int i = 0; i < restored.Length; i++)
            {
                restored[i] = originals[next++];
            }
            renderer.sharedMaterials = restored;
        }

        if (punch)
            part.DOPunchScale(0.2f * part.localScale, 0.5f, 4, 1f);
    }

    public void Rotate ()
    {
        // Turns a full circle every 9 seconds at constant speed, looping until StopRotate.
        transform.DORotate(Vector3.up * 360f, 9f, RotateMode.FastBeyond360)
            .SetLoops(-1, LoopType.Restart)
            .SetEase(Ease.Linear);
    }

    public void StopRotate ()
    {
        // Kills tweens targeting this transform, the Rotate loop included, leaving the current
        // angle as it is.
        DOTween.Kill(transform, false);
    }

    public void Hitted (Vector3 pos)
    {
        foreach (var cuttable in cuttables)
        {
            // Bodies switch from kinematic to simulated, with continuous collision detection for
            // fast pieces.
            cuttable.body.isKinematic = false;
            cuttable.body.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
        }
    }
}
