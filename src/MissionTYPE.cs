/// <summary>
/// Difficulty of a daily mission or an event, matched against the mission tables of the
/// configurations.
/// </summary>
public enum MissionTYPE
{
    Beginner,
    Intermediate,
    Advanced
}
