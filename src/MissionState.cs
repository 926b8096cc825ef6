/// <summary>
/// Where the daily quest stands: offered, being played in the mission mine, or done until the next
/// one is due.
/// </summary>
public enum MissionState
{
    Available,
    OnGoing,
    Complete
}
