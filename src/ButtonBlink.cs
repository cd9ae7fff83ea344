/*
 * Sweeps a highlight child across a button in an endless loop while enabled. After delayTime it
 * moves the blink linearly from one side of the mask to the other. OnEnable resets and restarts
 * the sweep, and OnDisable pauses it and resets it.
 */
using UnityEngine;

using DG.Tweening;

public class ButtonBlink : MonoBehaviour
{

    public float delayTime = 1f;
    public float animationTime = .5f;

    public RectTransform blink;
    public RectTransform mask;

    private Sequence blinkingSeq;

    void Awake()
    {
        if (!mask)
            mask = GetComponent<RectTransform>();
        if (!blink)
            blink = transform.GetChild(0).GetComponent<RectTransform>();

        blinkingSeq = Blinking();
        blinkingSeq.Pause();
    }

    private Sequence Blinking()
    {
        return DOTween.Sequence().
            AppendInterval(delayTime).
            Append(blink.DOAnchorPosX((mask.rect.width + blink.rect.width) / 2, animationTime)).
            SetEase(Ease.Linear).
            SetLoops(-1);
    }

    void OnEnable()
    {
        // Offset of (mask width + blink width) / 2, e.g. -120 for 200 and 40, places the blink
        // just beyond the left edge.
        blink.anchoredPosition = new Vector2((mask.rect.width + blink.rect.width) / - 2, 0f);
        blinkingSeq.Restart(true);
    }

    void OnDisable()
    {
        blinkingSeq.Pause();
        blink.anchoredPosition = new Vector2((mask.rect.width + blink.rect.width) / - 2, 0f);
    }
}
