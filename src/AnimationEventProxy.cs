/*
 * Relays animation-event calls: Trigger fires the UnityEvent, while Open and Shake play their
 * sounds only when Data.sound is set.
 */
using UnityEngine;
using UnityEngine.Events;

public class AnimationEventProxy : MonoBehaviour
{
    public UnityEvent trigger;
    public AudioSource shakeSound;
    public AudioSource openSound;

    public void Trigger()
    {
        if (trigger != null)
            trigger.Invoke();
    }

    public void Open()
    {
        if (Data.sound)
        {
            openSound.Play();
        }
    }

    public void Shake()
    {
        if (Data.sound)
        {
            shakeSound.Play();
        }
    }
}
