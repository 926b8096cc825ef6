/// <summary>
/// The three stations a manager can work. Manager maps 0, 1 and 2 to these in this order, so the
/// order must stay.
/// </summary>
public enum Position
{
    Elevator,
    MineShaft,
    Warehouse
}
