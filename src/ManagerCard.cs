using System;

/// <summary>
/// Cards of one super manager skill. Cards add up until the next level's count is reached.
/// </summary>
[Serializable]
public class ManagerCard
{
    public Skill skill;
    public Position position;
    public int level;
    /// <summary>Cards held toward the next level.</summary>
    public int leftCard;
    /// <summary>Cards just received, shown on the card popup.</summary>
    public int addCard;
}
