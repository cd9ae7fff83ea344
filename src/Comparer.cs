/*
 * Moves two weapons side by side and spins them for comparison, and later slides them away.
 * Compare stores both weapons, so it must run before Clear. Clear stops the source's endless spin
 * and slides it left, and with both set it does the same for the other weapon.
 */
using DG.Tweening;
using UnityEngine;

public class Comparer : MonoBehaviour
{
    private Weapon _source;
    private Weapon _weapon;

    public Sequence Compare(Weapon source, Weapon weapon)
    {
        Bounds bounds = Game.active.weaponPrefab.GetBounds();

        _source = source;
        _weapon = weapon;

        source.transform.parent = transform;
        // Both weapons sit 0.25 left and right of center, raised so the prefab's bounds center
        // lands at 0.5.
        Vector3 sourcePosition = new Vector3(-0.25f, 0.5f - bounds.center.y, 0.3f);
        Vector3 weaponPosition = new Vector3(0.25f, 0.5f - bounds.center.y, 0.3f);
        Sequence comparing = DOTween.Sequence();
        comparing.Append(source.transform.DOMove(sourcePosition, 1f));
        comparing.Join(source.transform.DORotate(Vector3.zero, 1f));
        comparing.Join(source.transform.DOScale(1f, 1f));
        comparing.Join(weapon.transform.DOMove(weaponPosition, 1f));
        comparing.Join(weapon.transform.DORotate(Vector3.zero, 1f));
        comparing.AppendCallback(() =>
        {
            // Spins start only after arrival, at one turn per 6 seconds, until Clear kills them.
            source.transform.DORotate(Vector3.up*360f, 6f, RotateMode.LocalAxisAdd)
                .SetLoops(-1)
                .SetEase(Ease.Linear);

            weapon.transform.DORotate(Vector3.up*360f, 6f, RotateMode.LocalAxisAdd)
                .SetLoops(-1)
                .SetEase(Ease.Linear);
        });

        return comparing;
    }

    public Sequence Clear(bool both = false)
    {
        DOTween.Kill(_source.transform);

        Sequence comparing = DOTween.Sequence();
        comparing.Append(_source.transform.DOMoveX(-2f, 1f));
        if (both)
        {
            DOTween.Kill(_weapon.transform);
            comparing.Join(_weapon.transform.DOMoveX(2f, 1f));
        }

        return comparing;
    }
}
