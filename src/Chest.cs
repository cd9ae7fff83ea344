/*
 * Plays a chest's open and failed-open animator states, and relays its opened signal through
 * OnOpened. Collect tilts the chest and flies each child of money to the bonus screen's money
 * label, adding 100 per coin. At the end it passes the total to the overlay screen.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;

public class Chest : MonoBehaviour
{
    public event Action OnOpened;

    public Transform keyHole;
    public Animator animator;
    public GameObject money;

    public void FailOpen()
    {
        animator.Play("ShakeOnly");
    }

    public void Open()
    {
        animator.Play("Shake");
    }

    public void Opened()
    {
        if (OnOpened != null)
        {
            OnOpened();
        }
    }

    public Sequence Collect()
    {
        Sequence collect = DOTween.Sequence();
        collect.Append(transform.DORotate(-15f*Vector3.right, 1f));

        TextMeshProUGUI total = Game.active.hud.bonusScreen.money;
        total.gameObject.SetActive(true);
        var totalMoney = 0;
        total.text = string.Format("{0}{1}", L10n.T("$"), totalMoney);

        // Spreads coin starts over 2 seconds, e.g. 4 coins start at 0.5, 1.0, 1.5 and 2.0; with no
        // children the loop never runs.
        float interval = 2f/money.transform.childCount;

        for (int i = 0; i < money.transform.childCount; i++)
        {
            var moneyItem = money.transform.GetChild(i);
            float time = i*interval + 0.5f;
            Vector3[] path = new Vector3[2];
            path[0] = moneyItem.transform.position + 1f*Vector3.up + 0.3f*UnityEngine.Random.insideUnitSphere;
            path[1] = total.transform.position;

            // Sound plays on every other coin.
            if (i%2 == 0)
            {
                collect.InsertCallback(time, () => { Effect.active.Money(); });
            }

            collect.Insert(time, moneyItem.DOPath(path, 0.5f, PathType.CatmullRom, PathMode.Full3D));
            collect.Insert(time, moneyItem.DORotate(UnityEngine.Random.insideUnitSphere*180f, 0.5f));
            var scale = moneyItem.DOScale(0.1f*Vector3.one, 0.5f);
            scale.OnComplete(() =>
            {
                // Hides the coin once it reaches the label, and the total rises by 100.
                moneyItem.localScale *= 0f;
                totalMoney += 100;
                total.text = string.Format("{0}{1}", L10n.T("$"), totalMoney);
                Effect.active.LightVibro();
            });
            collect.Insert(time, scale);
        }

        // Appended after every inserted coin tween, so it runs once all coins have landed.
        collect.AppendCallback(() =>
        {
            total.gameObject.SetActive(false);
            Game.active.hud.overlayScreen.AddCoins(total.transform.position, totalMoney, false, 0.5f);

        });

        return collect;
    }
}
