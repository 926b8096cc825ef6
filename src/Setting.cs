/*
 * Holds the game's tuning values as public fields on a Unity component, grouped into nested
 * serializable structs: mines, cash, boosts, elevator, mine shaft, warehouse, recruitment,
 * missions, floor blocks, super managers and general configuration. The class has no methods.
 * Values come from Unity's serialized scene or prefab data and are read through the public fields.
 * Several structs reuse the same leaf types, such as NextBoostAtLevel and the Skill and Experience
 * pairs.
 */
using System;
using UnityEngine;

public class Setting : MonoBehaviour
{
    /// <summary>
    /// Arrays here are sized in the inspector, so any of them can be empty, and code that indexes
    /// them has to check the length first.
    /// </summary>
    public Mine[] mine;
    public Cash cash;
    public Boost boost;
    public Elevator elevator;
    public MineShaft mineShaft;
    public Warehouse warehouse;
    public Recruiment recruiment;
    public MissionReward[] missionReward;
    public BlockUnlockAtFloor[] blockUnlockAtFloor;
    public SuperManagerConfig superManagerConfig;
    public Configuration configuration;

    /// <summary>
    /// Each nested struct carries Serializable so Unity stores it as part of this component and
    /// shows its fields in the inspector; without the attribute the struct's data is not
    /// serialized.
    /// </summary>
    [Serializable]
    public struct Mine
    {
        public int maxReset;
        public Mineral mineral;
        public int superCashBonus;
        public int baseMultiplier;
        public float multiplierFactor;
        public float resetPriceFactor;
        /// <summary>
        /// Unlike the int prices in the elevator and shaft structs, this is a double, so unlock
        /// prices can go well beyond int's limit of about 2.1 billion.
        /// </summary>
        public double baseUnlockPrice;
    }

    [Serializable]
    public struct Cash
    {
        public int instantCashDefault;
        public int instantCashDuration;
    }

    [Serializable]
    public struct Boost
    {
        public int duration;
        public int effective;
        public int maxDuration;
    }

    [Serializable]
    public struct Elevator
    {
        /// <summary>
        /// Header only adds a label above the following fields in the inspector and has no effect
        /// at runtime.
        /// </summary>
        [Header("Default Properties")]
        public double defaultLoadingTime;
        public float defaultMovementSpeed;

        [Header("Base Configuration")]
        public int baseManagerPrice;
        public int baseUpgradePrice;
        public float loadFactor;
        public float hireManagerFactor;
        public float upgradePriceFactor;
        public float movementSpeedFactor;
        public float upgradeLoadBonusFactor;

        /// <summary>
        /// Each entry pairs a level with a super cash amount; Elevator, MineShaft and Warehouse
        /// each keep their own separate array of this type.
        /// </summary>
        public NextBoostAtLevel[] nextBoostAtLevel;
    }

    [Serializable]
    public struct MineShaft
    {
        [Header("Default Properties")]
        public int defaultMiners;
        public float defaultMiningTime;
        public float defaultWalkingSpeed;
        
        [Header("Base Configuration")]
        public int maxFloor;
        public int baseManagerPrice;
        public int baseUnlockPrice;
        public int barrierUnlockStep;
        public int minSuperCashUnlock;
        public int maxSuperCashUnlock;
        public float mineShaftOffset;
        public float hireManagerFactor;
        public float unlockPriceFactor;
        public float upgradePriceFactor;
        public float upgradeBonusFactor;
        public float unlockBarrierFactor;
        public float workerCapacityFactor;

        /// <summary>
        /// A plain list of levels, kept apart from the level and super cash pairs in
        /// nextBoostAtLevel below.
        /// </summary>
        public int[] minerBoostAtLevel;
        public NextBoostAtLevel[] nextBoostAtLevel;
    }
    
    [Serializable]
    public struct Warehouse
    {
        [Header("Default Properties")]
        public int defaultTransporter;
        public float defaultLoadingTime;
        public float defaultWalkingSpeed;
        
        [Header("Base Configuration")]
        public int baseManagerPrice;
        public int baseUpgradePrice;
        public float loadFactor;
        public float hireManagerFactor;
        public float upgradePriceFactor;
        public float upgradeLoadBonusFactor;

        public int[] transporterBoostAtLevel;
        public NextBoostAtLevel[] nextBoostAtLevel;
    }

    [Serializable]
    public struct Recruiment
    {
        /// <summary>
        /// Each entry in these three arrays carries its own Skill or Experience value next to its
        /// numbers, rather than being matched to the others by position.
        /// </summary>
        public SkillRate[] skillRate;
        public ExperienceRate[] experienceRate;
        public SkillEffective[] skillEffective;
    }
    
    [Serializable]
    public struct MissionReward
    {
        public int rewardTime;
        public int superCashBonus;
    }
    
    [Serializable]
    public struct BlockUnlockAtFloor
    {
        public int blockTime;
        public int processReduceTime;
        public int superCashToUnlock;
    }
    
    [Serializable]
    public struct SuperManagerConfig
    {
        public int maxLevel;
        public int recruimentRate;

        public SuperManagerCard[] superManagerCard;
        public SuperManagerProfile[] superManagerProfile;
    }
    

    [Serializable]
    public struct ExperienceRate
    {
        public int rate;
        public Experience experience;
    }

    [Serializable]
    public struct SkillRate
    {
        public int rate;
        public Skill skill;
    }

    /// <summary>
    /// Holds both a Skill and an Experience, so one entry gives the cooldown, maintain and
    /// effective values for that particular combination.
    /// </summary>
    [Serializable]
    public struct SkillEffective
    {
        public int cooldown;
        public int maintain;
        public int effective;
        public Skill skill;
        public Experience experience;
    }

    [Serializable]
    public struct SuperManagerCard
    {
        public int level;
        public int cards;
    }
    
    [Serializable]
    public struct SuperManagerProfile
    {
        public Skill skill;
        public int level;
        public int duration;
        public int cooldown;
        public int effective;
    }
    
    [Serializable]
    public struct NextBoostAtLevel
    {
        public int level;
        public int superCash;
    }

    [Serializable]
    public struct Configuration
    {
        public int idleCashRate;
        public int maxStorageTime;
        public int minStorageTime;
        /// <summary>
        /// A double like the mine unlock prices, which matches Shop, where cash amounts are also
        /// handled as doubles.
        /// </summary>
        public double startedCash;
    }
}
