/*
 * Plays particles, sounds and haptics for game events through one scene instance reached via
 * active. Sounds play only while Data.sound is on. Vibration goes through Vibro, which checks
 * Data.vibro and device support. Most handlers move a reused particle system to the event point
 * and emit a burst. Cut and Liquid instead clone a prefab system under the hit object and destroy
 * it after five seconds.
 */
using DG.Tweening;
using UnityEngine;
using MoreMountains.NiceVibrations;

public class Effect : MonoBehaviour
{
    private static Effect _active;

    /// <summary>
    /// Minimum seconds between light vibrations sent through Vibrating.
    /// </summary>
    public float vibrationRate = 0.05f;
    public ParticleSystem grind;
    public ParticleSystem frontal;
    public ParticleSystem sharpen;
    public ParticleSystem cut;
    public ParticleSystem liquid;
    public ParticleSystem unlock;
    public ParticleSystem handleSparks;
    public AudioSource grindSound;
    public AudioSource slashSound;
    public AudioSource cutSound;
    public AudioSource sharpenSound;
    public AudioSource handleSound;
    public AudioSource clickSound;
    public AudioSource closeSound;
    public AudioSource lockedSound;
    public AudioSource rewardSound;
    public AudioSource moneySound;
    public AudioSource victorySound;
    public AudioSource failSound;
    public AudioSource moneyTextSound;
    public AudioSource unlockSound;
    
    /// <summary>
    /// Time.time of the last pulse from Vibrating; starts at 0.
    /// </summary>
    private float _lastVibration;

    public static Effect active
    {
        get {
            // Unity's null check also catches a destroyed instance, so after a scene reload the
            // new Effect is found.
            if (_active == null)
            {
                _active = FindObjectOfType<Effect>();
            }
            return _active;
        }
    }

    private void Awake ()
    {
        transform.position = new Vector3(0f, 0f, -10f);

        grind.Emit(1);
        frontal.Emit(1);
        sharpen.Emit(1);
        unlock.Emit(1);
    }

    public void Grind(Vector3 point, int count)
    {
        grind.transform.position = point;
        grind.Emit(count);

        frontal.transform.position = point;
        // About 30% of calls add frontal sparks at 30% of count: a count of 10 gives 3.
        if (Random.value < 0.3f)
        {
            frontal.Emit(Mathf.RoundToInt(0.3f * count));
        }

        if (Data.sound)
        {
            if (!grindSound.isPlaying)
            {
                grindSound.Play();
            }
            // Each call pushes the pause 0.1 s later, so the sound keeps playing while Grind is
            // called steadily and pauses 0.1 s after the last call.
            CancelInvoke("StopGrind");
            Invoke("StopGrind", 0.1f);
        }
    }

    private void StopGrind()
    {
        grindSound.Pause();
    }

    public void Sharpen(Vector3 point, Vector3 velocity, int count)
    {
        sharpen.transform.position = point;
        sharpen.transform.up = velocity;
        sharpen.Emit(count);

        // Not restarted while already playing, so rapid calls don't stack or cut it off.
        if (Data.sound && !sharpenSound.isPlaying)
        {
            sharpenSound.Play();
        }
    }

    public void Slash()
    {
        if (Data.sound)
        {
            slashSound.Play();
        }
    }

    public void Click()
    {
        if (Data.sound)
        {
            clickSound.Play();
        }
        LightVibro();
    }

    public void Locked()
    {
        if (Data.sound)
        {
            lockedSound.Play();
        }
        Vibro(HapticTypes.Failure);
    }

    public void Closed()
    {
        if (Data.sound)
        {
            closeSound.Play();
        }
        LightVibro();
    }

    public void Reward()
    {
        if (Data.sound)
        {
            rewardSound.Play();
        }
    }

    public void Money()
    {
        if (Data.sound)
        {
            // PlayOneShot lets coin sounds overlap, each at a random volume between 0.4 and 0.6.
            moneySound.PlayOneShot(moneySound.clip, UnityEngine.Random.Range(0.4f, 0.6f));
        }
    }

    public void Victory()
    {
        if (Data.sound)
        {
            victorySound.Play();
        }
        MediumVibro();
    }
 
    public void Fail()
    {
        if (Data.sound)
        {
            failSound.Play();
        }
        MediumVibro();
    }
 
    public void MoneyText()
    {
        if (Data.sound)
        {
            moneyTextSound.Play();
        }
        LightVibro();
    }

    public void Cut(Vector3 point, Vector3 up, float scale, Material material, Transform parent)
    {
        // A fresh copy for each cut, parented to the item so the burst moves with it.
        var cut = Instantiate<ParticleSystem>(this.cut, parent);

        cut.transform.position = point;
        cut.transform.up = up;
        cut.transform.localScale = scale * Vector3.one;
        // Debris particles use the same material that the cut faces get.
        cut.GetComponent<ParticleSystemRenderer>().sharedMaterial = material;
        cut.Emit(50);
        Destroy(cut.gameObject, 5f);

        if (Data.sound)
        {
            // Cut and Liquid share cutSound; an overlapping hit doesn't restart it.
            if (!cutSound.isPlaying)
            {
                cutSound.Play();
            }
        }

        HeavyVibro();
    }

    public void Liquid(Vector3 point, Vector3 up, float scale, Color color, Transform parent)
    {
        var liquid = Instantiate<ParticleSystem>(this.liquid, parent);

        liquid.transform.position = point;
        liquid.transform.up = up;
        liquid.transform.localScale = scale * Vector3.one;

        var emitParams = new ParticleSystem.EmitParams();
        // startColor tints every one of the 50 emitted particles with the liquid's colour.
        emitParams.startColor = color;
        // Each liquid colours its own copy of the trail material, so other liquids' trails keep
        // their colours; the copy goes with the effect.
        var trail = liquid.GetComponent<ParticleSystemRenderer>();
        trail.trailMaterial = Instantiate(trail.trailMaterial);
        trail.trailMaterial.color = color;

        liquid.Emit(emitParams, 50);
        Destroy(liquid.gameObject, 5f);
        // The material copy must be destroyed on its own; destroying the game object does not free
        // it.
        Destroy(trail.trailMaterial, 5f);

        if (Data.sound)
        {
            if (!cutSound.isPlaying)
            {
                cutSound.Play();
            }
        }

        HeavyVibro();
    }

    public void Unlock(Vector3 point, float scale = 1f)
    {
        // One shared system, so a new call moves and rescales it even if it is still playing.
        unlock.transform.localScale = scale * Vector3.one;
        unlock.transform.position = point;
        unlock.Play();
        
        if (Data.sound)
        {
            unlockSound.Play();
        }
        
        MediumVibro();
    }

    public void Handle(Vector3 point)
    {
        handleSparks.transform.position = point;
        // DOTween punch shakes the sparks 0.1 units upward over 0.2 s with 10 vibrations.
        handleSparks.transform.DOPunchPosition(0.1f * Vector3.up, 0.2f, 10);
        handleSparks.Play();

        if (Data.sound)
        {
            handleSound.Play();
        }
        MediumVibro();
    }

    public void Vibrating()
    {
        // Throttles to one light pulse per vibrationRate: with 0.05, calls at 1.00 s and 1.03 s
        // give one pulse, and the next pulse needs a call at 1.05 s or later.
        if (Time.time - _lastVibration < vibrationRate)
        {
            return;
        }

        _lastVibration = Time.time;
        LightVibro();
    }

    public void LightVibro()
    {
        Vibro(HapticTypes.LightImpact);
    }

    public void MediumVibro()
    {
        Vibro(HapticTypes.MediumImpact);
    }

    public void HeavyVibro()
    {
        Vibro(HapticTypes.HeavyImpact);
    }

    private void Vibro(HapticTypes type)
    {
        if (!Data.vibro) { return; }

        // Haptics play where the plugin reports support, or on any Android device.
        if (MMVibrationManager.HapticsSupported() || MMVibrationManager.Android())
        {
            MMVibrationManager.Haptic(type, false);
        }
    }
}
