/*
 * One weapon set with a title, its weapons and a background material. UpdateBackground tweens six
 * shader properties of the given material toward this set's values, over one second each.
 */
using System;
using DG.Tweening;
using UnityEngine;

[Serializable]
public class Set
{
    public string title;
    public Material background;
    public Weapon[] weapons;

    public void UpdateBackground(Material material)
    {
        // Tweens the passed material in place, so everything rendering with it changes too.
        material.DOColor(background.GetColor("_Color1"), "_Color1", 1f);
        material.DOColor(background.GetColor("_Color2"), "_Color2", 1f);
        material.DOFloat(background.GetFloat("_DirX"), "_DirX", 1f);
        material.DOFloat(background.GetFloat("_DirY"), "_DirY", 1f);
        material.DOFloat(background.GetFloat("_Intensity"), "_Intensity", 1f);
        material.DOFloat(background.GetFloat("_Exponent"), "_Exponent", 1f);
    }
}
