using UnityEngine;

/// <summary>
/// Tunable balance data of the event mine, set in the Inspector. Like the mission's configuration,
/// but with storage times for offline cash, a transporter warehouse, fences and event points per
/// difficulty.
/// </summary>
public class _EventConfiguration : MonoBehaviour
{
    public General general;
    public Elevator elevator;
    public MineShaft mineShaft;
    public Warehouse warehouse;
    public Recruiment recruiment;
    public Fence fence;

    public SkillRate[] skillRate;
    public Mission[] mission;
    public ExperienceRate[] experienceRate;
    public SkillEffective[] skillEffective;

    [System.Serializable]
    public struct General
    {
        public double startCash;
        /// <summary>Percentage of idle performance paid as idle cash.</summary>
        public float idleCashRate;
        /// <summary>Offline seconds counted at most, and the fewest that pay anything.</summary>
        public int maxStorageTime;
        public int minStorageTime;
    }

    [System.Serializable]
    public struct Elevator
    {
        public int maxLevel;

        public int basePrice;
        public float loadingTime;
        public float movementSpeed;
        public float movementBonus;
        public float movementFactor;
        public float capacityFactor;
        public float upgradeEffective;
        public float upgradeCostFactor;
        public int[] speedBoostAtLevel;
    }

    [System.Serializable]
    public struct MineShaft
    {
        public int maxLevel;

        public int basePrice;
        public int miners;
        /// <summary>Shafts between fences; the unlock price also steps up by stepFactor here.</summary>
        public int floorStep;
        public int stepFactor;
        public float miningTime;
        public float walkingSpeed;
        public float capacityFactor;
        public float mineShaftOffset;
        public float unlockCostFactor;
        public float upgradeEffective;
        public float upgradeCostFactor;
        public int[] minerBoostAtLevel;
    }

    [System.Serializable]
    public struct Warehouse
    {
        public int maxLevel;

        public int basePrice;
        public int transporter;
        public float loadingTime;
        public float walkingSpeed;
        public float capacityFactor;
        public float upgradeEffective;
        public float upgradeCostFactor;
        public int[] transporterBoostAtLevel;
    }

    [System.Serializable]
    public struct Recruiment
    {
        public int elevatorManagerBasePrice;
        public int mineShaftManagerBasePrice;
        public int warehouseManagerBasePrice;

        public float elevatorManagerPriceFactor;
        public float mineShaftManagerPriceFactor;
        public float warehouseManagerPriceFactor;
    }

    /// <summary>
    /// One entry per fence in order: its countdown and the seconds an ad cuts; the cash price is
    /// the price of the shaft behind it times priceFactor.
    /// </summary>
    [System.Serializable]
    public struct Fence
    {
        public float priceFactor;
        public FenceTime[] fenceTime;
    }

    [System.Serializable]
    public struct FenceTime
    {
        public int duration;
        public int reduced;
    }

    [System.Serializable]
    public struct Mission
    {
        public MissionTYPE missionTYPE;
        /// <summary>Shafts that must reach max level to finish this difficulty.</summary>
        public int missionUnlockCondition;
        /// <summary>Event points paid, spread by offset on either side.</summary>
        public int missionRewardPoints;
        public int offset;
    }

    [System.Serializable]
    public struct SkillRate
    {
        public int rate;
        public Skill skill;
    }

    [System.Serializable]
    public struct ExperienceRate
    {
        public int rate;
        public Experience experience;
    }

    [System.Serializable]
    public struct SkillEffective
    {
        public int cooldown;
        public int maintain;
        public int effective;
        public Skill skill;
        public Experience experience;
    }
}
