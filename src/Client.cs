/*
 * Three mood sprites for one client; Game.Load picks one at random.
 */
using System;
using UnityEngine;

[Serializable]
public class Client
{
    public Sprite happy;
    public Sprite normal;
    public Sprite sad;
}
