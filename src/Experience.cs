/// <summary>
/// Manager rank, lowest first: Junior must stay 0 and each rank one above the last, because merging
/// promotes by adding 1. The screens call them Common, Rare, Legend and Ultimate.
/// </summary>
public enum Experience
{
    Junior,
    Senior,
    Executive,
    Expert
}
