using System;

/// <summary>
/// A running item boost. A class, because the mine's boost list is counted down in place.
/// </summary>
[Serializable]
public class ItemBoost
{
    public int boostEffective;
    public int boostRemaining;
    /// <summary>The item's whole duration; with the effect it picks the boost's icon.</summary>
    public int boostMaintant;
}
