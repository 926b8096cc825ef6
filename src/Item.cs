using System;

/// <summary>
/// A stack of inventory items of one kind, effect and duration.
/// </summary>
[Serializable]
public class Item
{
    public ItemTYPE itemTYPE;
    public int itemCount;
    /// <summary>Seconds the boost lasts once used.</summary>
    public int boostDuration;
    /// <summary>Income multiplier while it runs.</summary>
    public int boostEffective;
}
