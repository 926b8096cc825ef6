using System;
using UnityEngine;

/// <summary>
/// The mission mine's warehouse: crates on a conveyor carry the elevator's stock to the warehouse.
/// </summary>
public class _Warehouse : MonoBehaviour
{
    public static _Warehouse instance = null;

    [Serializable]
    public struct Properties
    {
        public int level;
        public int box;
        public double loadPerBox;
        public double loadingSpeed;
        public float conveyorSpeed;
        public double totalTransportation;
    }

    [Serializable]
    public struct WarehouseBoost
    {
        public int upgradeCost;
        public int conveyorSpeed;
        public int loadExpansion;
        public int loadingSpeed;

        public void Refresh()
        {
            upgradeCost = 0;
            conveyorSpeed = 1;
            loadExpansion = 1;
            loadingSpeed = 1;
        }
    }

    private Profile profile = null;
    private Properties properties;
    private WarehouseBoost warehouseBoost;

    [SerializeField] private Transform gatheringPoint = null;
    [SerializeField] private Transform exploitedPoint = null;

    public Properties Property
    {
        get { return properties; }
        set { properties = value; }
    }

    public WarehouseBoost Boosts
    {
        get { return warehouseBoost; }
    }

    public Profile Profiles
    {
        get { return profile; }
        set { profile = value; }
    }

    public Vector3 GatheringPoint
    {
        get { return gatheringPoint.position; }
    }

    public Vector3 ExploitedPoint
    {
        get { return exploitedPoint.position; }
    }

    /// <summary>Length of a crate's trip, from the elevator side to the warehouse.</summary>
    public float Distance
    {
        get { return GatheringPoint.x - ExploitedPoint.x; }
    }

    private void Awake()
    {
        instance = this;
    }

    public void Initialize()
    {
        warehouseBoost.Refresh();
    }

    public void CanUpgrade(bool value, int level)
    {
    }

    public void Upgrade(Properties properties)
    {
        this.properties = properties;
    }

    public void Cash(double cash)
    {
        _Controller.instance.SetCash(cash);
    }

    public void IdleBox()
    {
    }

    public void ManagerAssign()
    {
    }

    public void ManagerSkill()
    {
    }

    public void ManagerUnassign()
    {
        profile = null;
    }
}
