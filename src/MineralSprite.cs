using System;
using UnityEngine;

/// <summary>
/// A sprite for one mineral. A class, so a lookup with no matching entry gives null rather than an
/// empty entry.
/// </summary>
[Serializable]
public class MineralSprite
{
    public Mineral mineral;
    public Sprite sprite;
}
