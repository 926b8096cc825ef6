using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The mission mine's elevator: carries the shafts' stock up to the top station, where the
/// warehouse crates take it.
/// </summary>
public class _Elevator : MonoBehaviour
{
    public static _Elevator instance = null;

    [Serializable]
    public struct Properties
    {
        public int level;
        public double load;
        public double loadingSpeed;
        public float movementSpeed;
        public double totalTransportation;
        /// <summary>Stock waiting at the top station.</summary>
        public double cash;
    }

    [Serializable]
    public struct ElevatorBoost
    {
        public int upgradeCost;
        public int movementSpeed;
        public int loadExpansion;
        public int loadingSpeed;

        public void Refresh()
        {
            upgradeCost = 0;
            movementSpeed = 1;
            loadExpansion = 1;
            loadingSpeed = 1;
        }
    }

    private Profile profile = null;
    private Properties properties;
    private ElevatorBoost elevatorBoost;
    private List<_MineShaft> mineShafts;

    public Properties Property
    {
        get { return properties; }
        set { properties = value; }
    }

    public ElevatorBoost Boosts
    {
        get { return elevatorBoost; }
    }

    public Profile Profiles
    {
        get { return profile; }
        set { profile = value; }
    }

    public List<_MineShaft> MineShafts
    {
        get { return mineShafts; }
        set { mineShafts = value; }
    }

    private void Awake()
    {
        instance = this;
    }

    public void Initialize(float mineShaftOffset)
    {
        elevatorBoost.Refresh();
    }

    public void UpdateCable(double totalTransportation)
    {
        properties.totalTransportation = totalTransportation;
    }

    public void CanUpgrade(bool value, int level)
    {
    }

    public void Upgrade(Properties properties)
    {
        double cash = this.properties.cash;
        this.properties = properties;
        this.properties.cash = cash;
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

    public void Collect(bool collecting)
    {
    }

    public void SetCash(double cash)
    {
        properties.cash += cash;
    }
}
