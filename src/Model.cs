using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The main mine's formulas: prices, station stats, boost levels, manager rolls, fences and mines,
/// all read from Setting. It keeps no game state.
/// </summary>
public class Model : MonoBehaviour
{
    [SerializeField] private Setting setting = null;

    #region Performance and prices
    /// <summary>
    /// Cash per second of one trip: a full load over its loading time (loop times) plus the round
    /// trip; e.g. load 100, loading speed 10, loop 1, distance 5, speed 1 gives 100/(10+10) = 5.
    /// </summary>
    public double GetTotalPerformance(int loop, float distance, float movement, double loadingSpeed, double load)
    {
        return Math.Round(load / ((load / loadingSpeed) * loop + ((distance * 2f) / movement)));
    }

    /// <summary>
    /// Price of the shaft with this zero-based index: it grows by unlockPriceFactor per shaft and
    /// by a further unlockBarrierFactor for every barrier step passed.
    /// </summary>
    public double GetMineShaftPriceWithCash(int shaftIndex)
    {
        Setting.MineShaft mineShaft = setting.mineShaft;
        return Math.Round(mineShaft.baseUnlockPrice * Math.Pow(mineShaft.unlockPriceFactor, shaftIndex)
            * Math.Pow(mineShaft.unlockBarrierFactor, shaftIndex / mineShaft.barrierUnlockStep));
    }

    /// <summary>
    /// Super cash to skip earning the cash price: one super cash per minute of idle income the
    /// price would take, kept within the configured bounds.
    /// </summary>
    public int GetMineShaftPriceWithSuperCash(int shaftIndex, double idleCash)
    {
        double minutes = GetMineShaftPriceWithCash(shaftIndex) / Math.Max(idleCash, 1) / 60;
        int price = (int)Math.Ceiling(Math.Min(minutes, int.MaxValue));
        return Mathf.Clamp(price, setting.mineShaft.minSuperCashUnlock, setting.mineShaft.maxSuperCashUnlock);
    }

    /// <summary>
    /// Price of step levels from level: a geometric series whose first term is the station's base
    /// price (a shaft's own unlock price). Discounts are applied by the callers.
    /// </summary>
    public double GetUpgradePrice(int floor, int level, int step, Position position)
    {
        GetUpgradeBase(floor, position, out double basePrice, out float factor);
        return Math.Round(basePrice * ((Math.Pow(factor, level + step) - Math.Pow(factor, level)) / (factor - 1)));
    }

    /// <summary>
    /// Most levels cash can buy from level with a discount of upgradeCostPercent on the price; 0
    /// when not even one. There is no level cap in the main mine.
    /// </summary>
    public int GetMaxUpgradeLevel(double cash, int floor, int level, Position position, int upgradeCostPercent)
    {
        GetUpgradeBase(floor, position, out double basePrice, out float factor);

        // The discounted price of step levels, as the upgrade charges it.
        Func<int, double> priceOf = step =>
        {
            double stepPrice = GetUpgradePrice(floor, level, step, position);
            return stepPrice - (stepPrice / 100) * upgradeCostPercent;
        };

        double price = priceOf(1);

        if (price <= 0 || cash < price)
            return 0;

        // Inverse of the series sum with one level's price as first term. That price is rounded,
        // so at the edges the log can be one off what the rounded series charges: step to it.
        int maxLevel = (int)Math.Log((cash / price) * (factor - 1) + 1, factor);

        while (priceOf(maxLevel + 1) <= cash)
            maxLevel++;

        while (maxLevel > 1 && priceOf(maxLevel) > cash)
            maxLevel--;

        return maxLevel;
    }

    private void GetUpgradeBase(int floor, Position position, out double basePrice, out float factor)
    {
        switch (position)
        {
            case Position.Elevator:
                basePrice = setting.elevator.baseUpgradePrice;
                factor = setting.elevator.upgradePriceFactor;
                break;
            case Position.Warehouse:
                basePrice = setting.warehouse.baseUpgradePrice;
                factor = setting.warehouse.upgradePriceFactor;
                break;
            default:
                basePrice = GetMineShaftPriceWithCash(floor);
                factor = setting.mineShaft.upgradePriceFactor;
                break;
        }
    }
    #endregion

    #region Boost levels
    private Setting.NextBoostAtLevel[] GetBoostLevels(Position position)
    {
        switch (position)
        {
            case Position.Elevator:
                return setting.elevator.nextBoostAtLevel;
            case Position.Warehouse:
                return setting.warehouse.nextBoostAtLevel;
            default:
                return setting.mineShaft.nextBoostAtLevel;
        }
    }

    /// <summary>The first boost level above level; int.MaxValue when none is left.</summary>
    public int GetNextBoostAtLevel(int level, Position position)
    {
        int next = int.MaxValue;

        foreach (Setting.NextBoostAtLevel boost in GetBoostLevels(position))
            if (boost.level > level && boost.level < next)
                next = boost.level;

        return next;
    }

    /// <summary>The last boost level reached at level; 0 before the first.</summary>
    public int GetLastBoostAtLevel(int level, Position position)
    {
        int last = 0;

        foreach (Setting.NextBoostAtLevel boost in GetBoostLevels(position))
            if (boost.level <= level && boost.level > last)
                last = boost.level;

        return last;
    }

    /// <summary>Super cash of every boost level passed going from oldLevel to newLevel.</summary>
    public int GetSuperCashBonus(int newLevel, int oldLevel, Position position)
    {
        int bonus = 0;

        foreach (Setting.NextBoostAtLevel boost in GetBoostLevels(position))
            if (boost.level > oldLevel && boost.level <= newLevel)
                bonus += boost.superCash;

        return bonus;
    }
    #endregion

    #region Station properties
    /// <summary>
    /// A shaft at level + step. Deeper floors start from their higher unlock price but a smaller
    /// capacity factor; each level multiplies capacity by upgradeBonusFactor, and each miner boost
    /// level reached adds a miner.
    /// </summary>
    public MineShaft.Properties GetMineShaftProperty(float distance, int floor, int level, int step, float mineMultiplier)
    {
        Setting.MineShaft config = setting.mineShaft;
        int newLevel = level + step;
        MineShaft.Properties properties = new MineShaft.Properties();

        int miners = 0;
        foreach (int boostLevel in config.minerBoostAtLevel)
            if (newLevel >= boostLevel)
                miners++;

        double capacityFactor = config.workerCapacityFactor / Math.Pow(config.workerCapacityFactor, floor);

        properties.floor = floor;
        properties.level = newLevel;
        properties.miners = config.defaultMiners + miners;
        properties.walkingSpeed = config.defaultWalkingSpeed;
        properties.workerCapacity = Math.Round(GetMineShaftPriceWithCash(floor) * capacityFactor * Math.Pow(config.upgradeBonusFactor, newLevel - 1) * mineMultiplier);
        properties.miningSpeed = Math.Round(properties.workerCapacity / config.defaultMiningTime);
        properties.totalExtraction = GetTotalPerformance(1, distance, properties.walkingSpeed, properties.miningSpeed, properties.workerCapacity);
        return properties;
    }

    /// <summary>
    /// The elevator at level + step over a cable of distance. Load grows per level; the speed grows
    /// by movementSpeedFactor at each boost level reached.
    /// </summary>
    public Elevator.Properties GetElevatorProperty(float distance, int level, int step)
    {
        Setting.Elevator config = setting.elevator;
        int newLevel = level + step;
        Elevator.Properties properties = new Elevator.Properties();

        int boosts = 0;
        foreach (Setting.NextBoostAtLevel boost in config.nextBoostAtLevel)
            if (newLevel >= boost.level)
                boosts++;

        properties.level = newLevel;
        properties.load = Math.Round(config.baseUpgradePrice * config.loadFactor * Math.Pow(config.upgradeLoadBonusFactor, newLevel - 1));
        properties.loadingSpeed = Math.Round(properties.load / config.defaultLoadingTime);
        properties.movementSpeed = (float)Math.Round(config.defaultMovementSpeed * Math.Pow(config.movementSpeedFactor, boosts), 2);
        properties.totalTransportation = GetTotalPerformance(1, distance, properties.movementSpeed, properties.loadingSpeed, properties.load);
        return properties;
    }

    /// <summary>
    /// The warehouse at level + step. Each transporter boost level reached adds a transporter;
    /// a trip counts two loadings (load and unload).
    /// </summary>
    public Warehouse.Properties GetWarehouseProperty(float distance, int level, int step)
    {
        Setting.Warehouse config = setting.warehouse;
        int newLevel = level + step;
        Warehouse.Properties properties = new Warehouse.Properties();

        int transporters = 0;
        foreach (int boostLevel in config.transporterBoostAtLevel)
            if (newLevel >= boostLevel)
                transporters++;

        properties.level = newLevel;
        properties.transporter = config.defaultTransporter + transporters;
        properties.walkingSpeed = config.defaultWalkingSpeed;
        properties.loadPerTransporter = Math.Round(config.loadFactor * config.baseUpgradePrice * Math.Pow(config.upgradeLoadBonusFactor, newLevel - 1));
        properties.loadingSpeed = Math.Round(properties.loadPerTransporter / config.defaultLoadingTime);
        properties.totalTransportation = GetTotalPerformance(2, distance, properties.walkingSpeed, properties.loadingSpeed, properties.loadPerTransporter);
        return properties;
    }
    #endregion

    #region Managers
    /// <summary>Hire price after count hires of that kind: base times hireManagerFactor per hire.</summary>
    public double GetManagerPrice(int recruitment, Position position)
    {
        switch (position)
        {
            case Position.Elevator:
                return Math.Round(setting.elevator.baseManagerPrice * Math.Pow(setting.elevator.hireManagerFactor, recruitment));
            case Position.Warehouse:
                return Math.Round(setting.warehouse.baseManagerPrice * Math.Pow(setting.warehouse.hireManagerFactor, recruitment));
            default:
                return Math.Round(setting.mineShaft.baseManagerPrice * Math.Pow(setting.mineShaft.hireManagerFactor, recruitment));
        }
    }

    /// <summary>
    /// A new manager: by superManagerConfig.recruimentRate percent a super manager of a card the
    /// player holds for this station, else a weighted rank roll, then a skill roll valid for the
    /// station.
    /// </summary>
    public Profile GetManagerProfile(Position position, double price)
    {
        Profile superManager = GetSuperManagerProfile(position, price);
        if (superManager != null)
            return superManager;

        return GetManagerProfile(RollExperience(), position, price);
    }

    /// <summary>
    /// Super managers come only from cards of level 1 or more: their numbers are the card level's
    /// row (Manager.GetSuperManager*), which a skill without a card or a level 0 card lacks. The
    /// card's position is the station its manager works. Null when none is hired.
    /// </summary>
    private Profile GetSuperManagerProfile(Position position, double price)
    {
        List<ManagerCard> cards = Manager.instance.Cards.FindAll(card => card.level > 0 && card.position == position);

        // Rolled only when a card is there, so without cards the rolls stay as they were.
        if (cards.Count == 0 || UnityEngine.Random.Range(0, 100) >= setting.superManagerConfig.recruimentRate)
            return null;

        Skill skill = cards[UnityEngine.Random.Range(0, cards.Count)].skill;

        Profile profile = new Profile();
        profile.position = position;
        profile.experience = Experience.Expert;
        profile.price = price;
        profile.skill = skill;
        profile.effective = Manager.instance.GetSuperManagerEffective(skill);
        profile.cooldown = Manager.instance.GetSuperManagerCooldown(skill);
        profile.maintain = Manager.instance.GetSuperManagerDuration(skill);
        return profile;
    }

    /// <summary>A new manager of a given rank, as a merge gives.</summary>
    public Profile GetManagerProfile(Experience experience, Position position, double price)
    {
        Profile profile = new Profile();
        profile.position = position;
        profile.experience = experience;
        profile.price = price;
        SetSkill(profile, RollSkill(position));
        return profile;
    }

    /// <summary>The same manager with a new skill roll (rank, station and price stay).</summary>
    public Profile GetManagerProfile(Profile oldProfile)
    {
        Profile profile = new Profile();
        profile.position = oldProfile.position;
        profile.experience = oldProfile.experience;
        profile.price = oldProfile.price;
        profile.floor = oldProfile.floor;
        SetSkill(profile, RollSkill(oldProfile.position));
        return profile;
    }

    /// <summary>A president from a special pack: an Expert with a skill valid for the station.</summary>
    public Profile GetPresidentManager(Position position)
    {
        return GetManagerProfile(Experience.Expert, position, 0);
    }

    private Experience RollExperience()
    {
        Setting.ExperienceRate[] rates = setting.recruiment.experienceRate;
        int total = 0;
        foreach (Setting.ExperienceRate rate in rates)
            total += rate.rate;

        int roll = UnityEngine.Random.Range(0, total);
        foreach (Setting.ExperienceRate rate in rates)
        {
            if (roll < rate.rate)
                return rate.experience;
            roll -= rate.rate;
        }

        return Experience.Junior;
    }

    /// <summary>A weighted skill roll, rolled again while the skill does not fit the station.</summary>
    private Skill RollSkill(Position position)
    {
        Setting.SkillRate[] rates = setting.recruiment.skillRate;
        int total = 0;
        foreach (Setting.SkillRate rate in rates)
            total += rate.rate;

        Skill skill;
        do
        {
            skill = rates[0].skill;
            int roll = UnityEngine.Random.Range(0, total);
            foreach (Setting.SkillRate rate in rates)
            {
                if (roll < rate.rate)
                {
                    skill = rate.skill;
                    break;
                }
                roll -= rate.rate;
            }
        }
        while (!FitsPosition(skill, position));

        return skill;
    }

    /// <summary>The skills each station can use.</summary>
    private static bool FitsPosition(Skill skill, Position position)
    {
        switch (position)
        {
            case Position.Elevator:
                return skill == Skill.UpgradeCost || skill == Skill.LoadingSpeed || skill == Skill.MovementSpeed || skill == Skill.LoadExpansion
                    || skill == Skill.MovementSpeedAndLoadingSpeed || skill == Skill.InstantCashToElevatorPerSeconds;
            case Position.Warehouse:
                return skill == Skill.UpgradeCost || skill == Skill.LoadingSpeed || skill == Skill.WalkingSpeed || skill == Skill.LoadExpansion
                    || skill == Skill.WalkingSpeedAndLoadingSpeed || skill == Skill.InstantCashToWarehousePerSeconds;
            default:
                return skill == Skill.UpgradeCost || skill == Skill.MiningSpeed || skill == Skill.WalkingSpeed || skill == Skill.WalkingSpeedAndMiningSpeed;
        }
    }

    private void SetSkill(Profile profile, Skill skill)
    {
        // Needs an entry for every skill and rank pair; a missing one gives a skill of no effect.
        Setting.SkillEffective effective = Array.Find(setting.recruiment.skillEffective, target => target.skill == skill && target.experience == profile.experience);

        profile.skill = skill;
        profile.cooldown = effective.cooldown;
        profile.maintain = effective.maintain;
        profile.effective = effective.effective;
        profile.cooldownRemaining = 0;
        profile.maintainRemaining = 0;
        profile.skillTime = string.Empty;
        profile.assign = false;
    }
    #endregion

    #region Fences and mines
    /// <summary>
    /// The fence in front of the shaft with this count: its row of blockUnlockAtFloor gives its
    /// countdown, the time an ad cuts and its super cash price; its cash price is that shaft's.
    /// </summary>
    public Fence.Properties GetFenceProperty(int shaftCount)
    {
        int row = Mathf.Clamp(shaftCount / setting.mineShaft.barrierUnlockStep - 1, 0, setting.blockUnlockAtFloor.Length - 1);
        Setting.BlockUnlockAtFloor block = setting.blockUnlockAtFloor[row];

        Fence.Properties properties = new Fence.Properties();
        properties.locked = true;
        properties.process = false;
        properties.unlock = false;
        properties.duration = block.blockTime;
        properties.remaining = block.blockTime;
        properties.reduced = block.processReduceTime;
        properties.superCashPrice = block.superCashToUnlock;
        properties.cashPrice = GetMineShaftPriceWithCash(shaftCount);
        return properties;
    }

    /// <summary>Idle income of instantCashDuration seconds, never less than instantCashDefault.</summary>
    public double GetInstantCash(double idleCash)
    {
        return Math.Max(Math.Round(idleCash * setting.cash.instantCashDuration), setting.cash.instantCashDefault);
    }

    private Setting.Mine GetMine(Mineral mineral)
    {
        return setting.mine[(int)mineral];
    }

    /// <summary>
    /// The mine's income multiplier: its base, times multiplierFactor per prestige reset, plus the
    /// prestige tower's bonus for all mines in percent.
    /// </summary>
    public float GetMineMultiplier(Mineral mineral, int resetCount)
    {
        Setting.Mine mine = GetMine(mineral);
        float tower = SkillBuilder.instance != null ? SkillBuilder.instance.Property.productionAllMine : 0;
        return (float)(mine.baseMultiplier * Math.Pow(mine.multiplierFactor, resetCount) * (1 + tower / 100));
    }

    public double GetMineUnlockPrice(Mineral mineral)
    {
        return GetMine(mineral).baseUnlockPrice;
    }

    /// <summary>
    /// Price of the resetNumber-th prestige; past maxReset it can't be paid.
    /// </summary>
    public double GetPrestigePrice(Mineral mineral, int resetNumber)
    {
        Setting.Mine mine = GetMine(mineral);

        if (resetNumber > mine.maxReset)
            return double.MaxValue;

        return Math.Round(mine.baseUnlockPrice * Math.Pow(mine.resetPriceFactor, resetNumber));
    }

    public int GetSuperCashBonusOnReset(Mineral mineral)
    {
        return GetMine(mineral).superCashBonus;
    }
    #endregion
}
