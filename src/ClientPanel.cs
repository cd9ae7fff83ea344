/*
 * Shows the client's portrait and a locked, centered model of the weapon prefab while the panel is
 * enabled. Once per second ReactToProgress compares blade.delta with the value last seen and picks
 * a normal, happy or sad face.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ClientPanel : MonoBehaviour
{
    public Image portrait;
    public Transform holder;
    public Weapon weapon;

    private Client client
    {
        get { return Game.active.client; }
    }

    private Blade blade
    {
        get { return Game.active.weapon.blade; }
    }

    private void OnEnable()
    {
        SetWeapon(Game.active.weaponPrefab);
        lastDelta = blade.delta;
        portrait.sprite = client.normal;
        InvokeRepeating("ReactToProgress", 1, 1);
    }

    private void OnDisable()
    {
        CancelInvoke("ReactToProgress");
    }

    private void ReactToProgress()
    {
        // Changes of 0.03 or less keep the normal face and leave lastDelta as it is, so slow drift
        // builds up until it passes the threshold.
        if (Mathf.Abs(lastDelta - blade.delta) <= 0.03f)
        {
            ShowEmotion(Emotion.Normal);
        }
        else
        {
            // A falling delta, e.g. 0.40 to 0.30, shows happy; a rising one shows sad.
            if (lastDelta > blade.delta)
            {
                ShowEmotion(Emotion.Happy);
            }
            else if (lastDelta < blade.delta)
            {
                ShowEmotion(Emotion.Sad);
            }

            lastDelta = blade.delta;
        }
    }

    private void ShowEmotion(Emotion emotion)
    {
        switch (emotion)
        {
            case Emotion.Normal:
                portrait.sprite = client.normal;
                break;
            case Emotion.Sad:
                portrait.sprite = client.sad;
                break;
            case Emotion.Happy:
                portrait.sprite = client.happy;
                break;
            default:
                return;
        }
    }

    private void SetWeapon(Weapon prefab)
    {
        if (weapon != null)
        {
            Destroy(weapon.gameObject);
        }

        // Update client panel
        weapon = Instantiate(prefab, holder);
        weapon.OnlyModel();
        weapon.SetLocked();
        // Shifts the model so the center of its bounds sits on the holder in x and y.
        var pos = weapon.transform.InverseTransformPoint(weapon.GetBounds().center);
        weapon.transform.localPosition = new Vector3(-pos.x, -pos.y, 0);
    }


    private float lastDelta;
}
