/*
 * Holds a mine's tuning values as Inspector-editable data. Each nested struct is marked
 * Serializable, so Unity stores its fields with the component, and the controller reads from them:
 * for example startCash, idleCashRate, mineShaftOffset and each maxLevel.
 */
using UnityEngine;

public class _Configuration : MonoBehaviour
{
    public General general;
    public Elevator elevator;
    public MineShaft mineShaft;
    public Warehouse warehouse;
    public Recruiment recruiment;

    public SkillRate[] skillRate;
    /// <summary>
    /// Searched by enum member, not by index: the controller takes the first Mission whose
    /// missionTYPE matches the saved quest.
    /// </summary>
    public Mission[] mission;
    public ExperienceRate[] experienceRate;
    public SkillEffective[] skillEffective;

    [System.Serializable]
    public struct ExperienceRate
    {
        public int rate;
        public Experience experience;
    }

    [System.Serializable]
    public struct General
    {
        /// <summary>
        /// Added once at start to the mission's cash, which begins at zero.
        /// </summary>
        public double startCash;
        /// <summary>
        /// Idle cash is the bottleneck throughput divided by 100, times this rate.
        /// </summary>
        public float idleCashRate;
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
    public struct SkillEffective
    {
        public int cooldown;
        public int maintain;
        public int effective;
        public Skill skill;
        public Experience experience;
    }

    [System.Serializable]
    public struct Mission
    {
        public MissionTYPE missionTYPE;
        public int unlockMineCondition;
    }

    [System.Serializable]
    public struct Warehouse
    {
        public int maxLevel;

        public int basePrice;
        public int box;
        public float loadingTime;
        public float conveyorSpeed;
        public float capacityFactor;
        public float upgradeEffective;
        public float upgradeCostFactor;
        public int[] boxBoostAtLevel;
    }

    [System.Serializable]
    public struct Recruiment
    {
        public int elevatorManagerBasePrice;
        public int mineShaftManagetBasePrice;
        public int warehouseManagerBasePrice;

        public float elevatorManagerPriceFactor;
        public float mineShaftManagerPriceFactor;
        public float warehouseManagerPriceFactor;
    }

    [System.Serializable]
    public struct MineShaft
    {
        /// <summary>
        /// The controller clamps upgrade steps to at most maxLevel minus one, and a shaft that
        /// reaches exactly this level counts toward the mission's unlock condition.
        /// </summary>
        public int maxLevel;

        public int basePrice;
        public int miners;
        public int floorStep;
        public int stepFactor;
        public float miningTime;
        public float walkingSpeed;
        public float capacityFactor;
        /// <summary>
        /// Vertical spacing between floors: each new shaft sits this far below the previous one,
        /// and the elevator's depth is this value times the shaft count.
        /// </summary>
        public float mineShaftOffset;
        public float unlockCostFactor;
        public float upgradeEffective;
        public float upgradeCostFactor;
        public int[] minerBoostAtLevel;
    }

    [System.Serializable]
    public struct SkillRate
    {
        public int rate;
        public Skill skill;
    }
}
