using UnityEngine;

/// <summary>
/// The event mine's formulas, read from its configuration.
/// </summary>
public class _EventSystem : MonoBehaviour
{
    public static _EventSystem instance = null;

    [SerializeField] private _EventConfiguration configuration = null;

    private void Awake()
    {
        instance = this;
    }

    public double GetMineShaftUnlockPrice(int floor)
    {
        return 0;
    }

    public double GetTotalPerformance(int loop, float distance, float movement, double performance, double capacity)
    {
        return 0;
    }

    public double GetUpgradePrice(int level, int step, Position location, int floor = 0)
    {
        return 0;
    }

    public int GetMaxUpgradeLevel(double cash, int level, int reduced, Position position, int floor = 0)
    {
        return 0;
    }

    public int GetNextBoostAtLevel(int level, Position position)
    {
        return int.MaxValue;
    }

    public int GetLastBoostAtLevel(int level, Position position)
    {
        return 0;
    }

    public _EventMineShaft.Properties GetMineShaftProperties(float distance, int floor, int level, float multiplier)
    {
        return new _EventMineShaft.Properties();
    }

    public _EventElevator.Properties GetElevatorProperties(float distance, int level)
    {
        return new _EventElevator.Properties();
    }

    public _EventWarehouse.Properties GetWarehouseProperties(float distance, int level)
    {
        return new _EventWarehouse.Properties();
    }

    public Profile GetManagerProfile(Position position, double price)
    {
        return new Profile();
    }

    public double GetManagerPrice(int count, Position position)
    {
        return 0;
    }

    public _EventFence.Properties GetFenceProperties(int mineShaftCount)
    {
        return new _EventFence.Properties();
    }
}
