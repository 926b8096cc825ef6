using System;

/// <summary>
/// A hired manager. A class, because the same profile is shared by the manager list, the station
/// it works and the save, and they all change it in place.
/// </summary>
[Serializable]
public class Profile
{
    public Position position;
    public Experience experience;
    public Skill skill;
    public int effective;
    /// <summary>Seconds of cooldown and of skill time; the remaining ones are the live timers.</summary>
    public int cooldown;
    public int maintain;
    public int cooldownRemaining;
    public int maintainRemaining;
    /// <summary>When the skill or its cooldown last started, as DateTime text; empty means never.</summary>
    public string skillTime = string.Empty;
    public bool assign;
    /// <summary>Index of the shaft a shaft manager works.</summary>
    public int floor;
    public double price;

    /// <summary>Runs this manager's skill on its station; not saved.</summary>
    [NonSerialized]
    public Action skillAction;
}
