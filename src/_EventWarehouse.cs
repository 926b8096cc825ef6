using System;
using UnityEngine;

/// <summary>
/// The event mine's warehouse: transporters carry the elevator's stock to the warehouse, where it
/// becomes the event's cash.
/// </summary>
public class _EventWarehouse : MonoBehaviour
{
    public static _EventWarehouse instance = null;

    [Serializable]
    public struct Properties
    {
        public int level;
        public int transporter;
        public float walkingSpeed;
        public double loadPerTransporter;
        public double loadingSpeed;
        public double totalTransportation;
    }

    [Serializable]
    public struct WarehouseBoost
    {
        public int upgradeCost;
        public int walkingSpeed;
        public int loadExpansion;
        public int loadingSpeed;

        public void Refresh()
        {
            upgradeCost = 0;
            walkingSpeed = 1;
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

    /// <summary>Length of a transporter's trip; the same expression the level-1 warehouse is built from.</summary>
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
