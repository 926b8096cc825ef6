/*
 * Derives the event mine's economy from one serialized configuration asset: unlock and upgrade
 * prices, how many levels a sum of cash buys, boost thresholds, the stats of mine shafts, the
 * elevator and the warehouse, manager prices, randomly rolled manager profiles, and fence prices
 * and timers. Other scripts reach it through the static instance that Awake sets, so every call
 * needs that Awake to have run and configuration to be assigned. Prices chain together: a shaft's
 * upgrade price starts from its unlock price, the buyable-level count inverts the one-level
 * upgrade price, and a fence is priced from a shaft's unlock price. Each Get…Properties method
 * fills a new Properties object and ends in GetTotalPerformance. The two boost lookups share the
 * boostAtLevel field as scratch within a call.
 */
using UnityEngine;

/// <summary>
/// The event mine's price, capacity, fence and manager-roll formulas, all read from one
/// configuration asset. The mission's formulas, with a transporter warehouse and fences.
/// </summary>
public class _EventSystem : MonoBehaviour
{
    /// <summary>
    /// Null until an _EventSystem has run Awake; Unity does not order Awake calls across objects,
    /// so reading it from another script's Awake can still give null.
    /// </summary>
    public static _EventSystem instance = null;
    //===========================================
    private int[] boostAtLevel;
    //===========================================
    private Profile cacheProfile;
    //===========================================
    [SerializeField] private _EventConfiguration configuration = null;
    //===========================================
    private void Awake()
    {
        // Last one to wake up wins; there is meant to be one per scene.
        instance = this;
    }
    //============================================================
    public double GetMineShaftUnlockPrice(int floor)
    {
        int basePrice = configuration.mineShaft.basePrice;
        // floorStep must not be 0: floor / floorStep is integer division and would throw
        // DivideByZeroException.
        int floorStep = configuration.mineShaft.floorStep;
        int stepFactor = configuration.mineShaft.stepFactor;
        // Floor 0 makes both powers 1, so the first floor costs exactly basePrice.
        float unlockCostFactor = configuration.mineShaft.unlockCostFactor;
        // Grows by unlockCostFactor per floor and by a further stepFactor every floorStep floors
        // (integer division); e.g. base 10, factor 2, step 5, stepFactor 3 gives floor 6 = 10·64·3
        // = 1920.
        return System.Math.Round(basePrice * System.Math.Pow(unlockCostFactor, floor) * System.Math.Pow(stepFactor, floor / floorStep));
    }
    //============================================================
    public double GetTotalPerformance(int loop, float distance, float movement, double performance, double capacity)
    {
        // Cash per second for one trip: a full load divided by its loading time (loop times) plus
        // round-trip walking time; e.g. capacity 100, speed 10, loop 1, distance 5, move 1 gives
        // 100/(10+10) = 5.
        return System.Math.Round(capacity / ((capacity / performance) * loop + ((distance * 2f) / movement)));
    }
    //============================================================
    public double GetUpgradePrice(int level, int step, Position location, int floor = 0)
    {
        // The cost of buying step levels from level on is the geometric series
        // basePrice·factor^level + … + basePrice·factor^(level+step−1), summed in closed form in
        // the return; e.g. base 10, factor 2, level 3, step 2 gives 10·(32−8)/1 = 240 = 80 + 160.
        double basePrice = 0;
        // A factor of exactly 1 makes the closed form 0/0 and the result NaN. A location outside
        // the three cases keeps basePrice at 0 and so is priced at 0.
        float upgradeCostFactor = 0;
        //====================================================================
        switch (location)
        {
            case Position.MineShaft:
                // Shaft upgrades scale from that shaft's own unlock price, so before rounding,
                // upgrade prices on two floors at the same level differ by exactly the ratio of
                // their unlock prices.
                basePrice = GetMineShaftUnlockPrice(floor);
                upgradeCostFactor = configuration.mineShaft.upgradeCostFactor;
                break;

            case Position.Warehouse:
                basePrice = configuration.warehouse.basePrice;
                upgradeCostFactor = configuration.warehouse.upgradeCostFactor;
                break;

            case Position.Elevator:
                basePrice = configuration.elevator.basePrice;
                upgradeCostFactor = configuration.elevator.upgradeCostFactor;
                break;
        }
        //====================================================================
        return System.Math.Round(basePrice * ((System.Math.Pow(upgradeCostFactor, (level + step)) - 
            System.Math.Pow(upgradeCostFactor, level)) / (upgradeCostFactor - 1)));
    }
    //============================================================
    public int GetMaxUpgradeLevel(double cash, int level, int reduced, Position position, int floor = 0)
    {
        int maxLevel = 0;
        double price = 0;
        float upgradeCostFactor = 0;
        //=====================================================================
        switch (position)
        {
            case Position.MineShaft:
                maxLevel = configuration.mineShaft.maxLevel;
                // Only the next level's price (step 1) is fetched: it is the first term of the
                // series inverted below. It is first cut by reduced percent, e.g. reduced 20 turns
                // 10 into 8, so the same cash reaches further.
                price = GetUpgradePrice(level, 1, Position.MineShaft, floor);
                upgradeCostFactor = configuration.mineShaft.upgradeCostFactor;
                break;

            case Position.Warehouse:
                maxLevel = configuration.warehouse.maxLevel;
                price = GetUpgradePrice(level, 1, Position.Warehouse);
                upgradeCostFactor = configuration.warehouse.upgradeCostFactor;
                break;

            case Position.Elevator:
                maxLevel = configuration.elevator.maxLevel;
                price = GetUpgradePrice(level, 1, Position.Elevator);
                upgradeCostFactor = configuration.elevator.upgradeCostFactor;
                break;
        }
        //=====================================================================
            price -= (price / 100) * reduced;
        // Inverse of the series sum with the price of one level as the first term, rounded down;
        // e.g. factor 2, price 10, cash 70 gives log2(8) = 3.
        int maxUpgradeLevel = (int)System.Math.Log((cash / price) * (upgradeCostFactor - 1) + 1, upgradeCostFactor);

        // Clamped so the level never goes past maxLevel.
        if (level + maxUpgradeLevel > maxLevel)
            maxUpgradeLevel = maxLevel - level;

        // Gives 0 when cash is below one (reduced) level's price, because the log argument stays
        // under the factor and the cast truncates toward zero. A level already above maxLevel
        // gives a negative result.
        return maxUpgradeLevel;
    }
    //============================================================
    public int GetNextBoostAtLevel(int level, Position position)
    {
        // int.MaxValue means no boost levels remain.
        int nextBoostLevel = int.MaxValue;
        //==================================================================
        switch (position)
        {
            // The boost arrays are read as sorted ascending. The chosen array goes into the shared
            // boostAtLevel field, which GetLastBoostAtLevel also overwrites, but it is only read
            // within this call.
            case Position.Elevator:
                boostAtLevel = configuration.elevator.speedBoostAtLevel;
                break;

            case Position.Warehouse:
                boostAtLevel = configuration.warehouse.transporterBoostAtLevel;
                break;

            case Position.MineShaft:
                boostAtLevel = configuration.mineShaft.minerBoostAtLevel;
                break;
        }
        //===================================================================
        if (level > boostAtLevel[boostAtLevel.Length - 1])
            return nextBoostLevel;

        //==================================================================
        for(int i = 0; i < boostAtLevel.Length; i++)
        {
            // The first entry strictly above level wins, so sitting exactly on a threshold points
            // at the following one. With thresholds 10, 25, 50, level 10 gives 25, while level 50
            // finds none and keeps int.MaxValue, like levels past the last entry.
            if(level < boostAtLevel[i])
            {
                nextBoostLevel = boostAtLevel[i];
                break;
            }
        }
        //==================================================================
        return nextBoostLevel;
    }
    //============================================================
    public int GetLastBoostAtLevel(int level, Position position)
    {
        // 0 means no threshold has been reached yet.
        int lastBoostLevel = 0;
        //==================================================================
        switch (position)
        {
            case Position.Elevator:
                boostAtLevel = configuration.elevator.speedBoostAtLevel;
                break;

            case Position.Warehouse:
                boostAtLevel = configuration.warehouse.transporterBoostAtLevel;
                break;

            case Position.MineShaft:
                boostAtLevel = configuration.mineShaft.minerBoostAtLevel;
                break;
        }
        //===================================================================
        if (level < boostAtLevel[0])
            return lastBoostLevel;
        // At or past the last boost level no entry is larger, so the last one is the answer.
        lastBoostLevel = boostAtLevel[boostAtLevel.Length - 1];
        //==================================================================
        for (int i = 0; i < boostAtLevel.Length; i++)
        {
            // Stops at the first entry above level and takes the one before it; e.g. with
            // thresholds 10, 25, 50, level 30 gives 25 and level 25 gives 25. i − 1 is never −1
            // because levels below the first entry returned earlier.
            if (level < boostAtLevel[i])
            {
                lastBoostLevel = boostAtLevel[i - 1];
                break;
            }
        }
        //==================================================================
        return lastBoostLevel;
    }
    //============================================================
    public _EventMineShaft.Properties GetMineShaftProperties(float distance, int floor, int level, float multiplier)
    {
        var properties = new _EventMineShaft.Properties();
        // The floor's unlock price sets the scale of worker capacity; e.g. unlock 1000, a
        // configured capacityFactor of 2 on floor 1 (factor 2/2 = 1), upgradeEffective 1.1 at
        // level 3 and multiplier 1 give 1000·1·1.21 = 1210.
        double unlockCost = GetMineShaftUnlockPrice(floor);
        // Equals capacityFactor^(1−floor), so deeper floors get a smaller factor, while the higher
        // unlock price still raises capacity.
        double capacityFactor = configuration.mineShaft.capacityFactor / System.Math.Pow(configuration.mineShaft.capacityFactor, floor);
        //======================================================
        float upgradeEffective = configuration.mineShaft.upgradeEffective;
        //======================================================
        int miners = 0;
        //======================================================
        for (int i = 0; i < configuration.mineShaft.minerBoostAtLevel.Length; i++)
            if (level >= configuration.mineShaft.minerBoostAtLevel[i])
                miners++;
        //======================================================
        properties.floor = floor;
        properties.level = level;
        properties.walkingSpeed = configuration.mineShaft.walkingSpeed;
        // Adds one extra miner per minerBoostAtLevel entry the level has reached, with equality
        // counting; e.g. thresholds 10, 25, 50 at level 25 add two.
        properties.miners = configuration.mineShaft.miners + miners;
        // Level 1 uses an exponent of zero, so capacity is unlock cost × factor × multiplier.
        properties.workerCapacity = System.Math.Round(unlockCost * capacityFactor * System.Math.Pow(upgradeEffective, level - 1) * multiplier);
        // Dividing by miningTime means a full load takes miningTime seconds to mine before
        // rounding; e.g. capacity 1210 and miningTime 5 give 242 per second.
        properties.miningSpeed = System.Math.Round(properties.workerCapacity / configuration.mineShaft.miningTime);
        // The miner count takes no part here: the figure is one worker's output per second over
        // the shaft's walking distance.
        properties.totalExtraction = GetTotalPerformance(1, distance, properties.walkingSpeed, properties.miningSpeed, properties.workerCapacity);
        //========================================================
        return properties;
    }
    //============================================================
    public _EventElevator.Properties GetElevatorProperties(float distance, int level)
    {
        var properties = new _EventElevator.Properties();
        int basePrice = configuration.elevator.basePrice;
        float capacityFactor = configuration.elevator.capacityFactor;
        float upgradeEffective = configuration.elevator.upgradeEffective;
        //=====================================================
        int speed = 0;

        // speed counts the speedBoostAtLevel entries reached and is used only as the exponent on
        // movementFactor below; e.g. movementSpeed 1, bonus 0.1, factor 1.5, level 10 and one
        // boost give 1 + 1·1.5 = 2.5.
        for (int i = 0; i < configuration.elevator.speedBoostAtLevel.Length; i++)
            if (level >= configuration.elevator.speedBoostAtLevel[i])
                speed++;
        //=====================================================
        properties.level = level;
        // The elevator's load comes from its configured basePrice, the same number that prices its
        // upgrades, times capacityFactor and upgradeEffective for each level above 1; e.g.
        // 50·4·1.2 = 240 at level 2.
        properties.load = System.Math.Round(basePrice * capacityFactor * System.Math.Pow(upgradeEffective, level - 1));
        // A full load takes loadingTime seconds before rounding; e.g. 240 over 3 seconds is 80 per
        // second.
        properties.loadingSpeed = System.Math.Round(properties.load / configuration.elevator.loadingTime);
        // Speed grows by movementBonus per level, and that bonus is multiplied by movementFactor
        // for each speed boost reached; rounded to 2 decimals.
        properties.movementSpeed = (float)System.Math.Round(configuration.elevator.movementSpeed + (level * configuration.elevator.movementBonus) * System.Math.Pow(configuration.elevator.movementFactor, speed), 2);
        // With those numbers and distance 6, a trip is 240/80 = 3 s of loading plus 12/2.5 = 4.8 s
        // of moving, so 240/7.8 ≈ 30.77, which rounds to 31.
        properties.totalTransportation = GetTotalPerformance(1, distance, properties.movementSpeed, properties.loadingSpeed, properties.load);
        //=========================================================
        return properties;
    }
    //============================================================
    public _EventWarehouse.Properties GetWarehouseProperties(float distance, int level)
    {
        var properties = new _EventWarehouse.Properties();
        int basePrice = configuration.warehouse.basePrice;
        float capacityFactor = configuration.warehouse.capacityFactor;
        float upgradeEffective = configuration.warehouse.upgradeEffective;
        //=====================================================
        int transporter = 0;

        for (int i = 0; i < configuration.warehouse.transporterBoostAtLevel.Length; i++)
            if (level >= configuration.warehouse.transporterBoostAtLevel[i])
                transporter++;
        //=====================================================
        properties.level = level;
        // The base transporter count plus one per transporterBoostAtLevel entry reached, counted
        // the same way as the shaft's miners.
        properties.transporter = configuration.warehouse.transporter + transporter;
        // Same form as the elevator load but per transporter, using the warehouse's own basePrice,
        // capacityFactor and upgradeEffective.
        properties.loadPerTransporter = System.Math.Round(capacityFactor * basePrice * System.Math.Pow(upgradeEffective, level - 1));
        properties.loadingSpeed = System.Math.Round(properties.loadPerTransporter / configuration.warehouse.loadingTime);
        properties.walkingSpeed = configuration.warehouse.walkingSpeed;
        // Loop 2: a transporter loads at the elevator and unloads again at the warehouse.
        properties.totalTransportation = GetTotalPerformance(2, distance, properties.walkingSpeed, properties.loadingSpeed, properties.loadPerTransporter);
        //=========================================================
        return properties;
    }
    //============================================================
    public Profile GetManagerProfile(Position position, double price)
    {
        // Experience and then skill are each a weighted pick: sum the rates, draw a number below
        // the sum, then walk the table subtracting each rate until the draw falls inside an entry.
        int totalRate = 0;
        int roll = 0;
        //====================================================================
        cacheProfile = new Profile();
        cacheProfile.position = position;
        cacheProfile.price = price;
        //====================================================================
        for (int i = 0; i < configuration.experienceRate.Length; i++)
            totalRate += configuration.experienceRate[i].rate;

        // Upper bound not included for ints, so roll is 0..total−1; the < test below gives each
        // entry exactly its rate of those values.
        roll = Random.Range(0, totalRate);

        // For example, with rates 60, 30, 10 and roll 75: 75 is not below 60 and becomes 15, which
        // is below 30, so the second entry's experience is taken.
        for (int i = 0; i < configuration.experienceRate.Length; i++)
        {
            if (roll < configuration.experienceRate[i].rate)
            {
                cacheProfile.experience = configuration.experienceRate[i].experience;
                break;
            }
            //========================
            roll -= configuration.experienceRate[i].rate;
        }
        //================================================================
        totalRate = 0;

        // The skill table is summed once and reused for every redraw below.
        for (int i = 0; i < configuration.skillRate.Length; i++)
            totalRate += configuration.skillRate[i].rate;
        //================================================================
        do
        {
            // The skill is redrawn until it suits the position: the elevator may not get
            // MiningSpeed or WalkingSpeed, the warehouse MiningSpeed or MovementSpeed, and the
            // shaft LoadExpansion, MovementSpeed or LoadingSpeed. The table must give each
            // position at least one allowed skill with a positive rate, or this never ends.
            roll = Random.Range(0, totalRate);

            for (int i = 0; i < configuration.skillRate.Length; i++)
            {
                if (roll < configuration.skillRate[i].rate)
                {
                    cacheProfile.skill = configuration.skillRate[i].skill;
                    break;
                }
                // ====================
                roll -= configuration.skillRate[i].rate;
            }
        }
        //================================================================
        while (position == Position.Elevator && cacheProfile.skill == Skill.MiningSpeed ||
               position == Position.Elevator && cacheProfile.skill == Skill.WalkingSpeed ||
               position == Position.Warehouse && cacheProfile.skill == Skill.MiningSpeed ||
               position == Position.Warehouse && cacheProfile.skill == Skill.MovementSpeed ||
               position == Position.MineShaft && cacheProfile.skill == Skill.LoadExpansion ||
               position == Position.MineShaft && cacheProfile.skill == Skill.MovementSpeed ||
               position == Position.MineShaft && cacheProfile.skill == Skill.LoadingSpeed);

        // Needs a configured entry for every skill and experience pair; Find returns a default
        // (all zero) entry when none matches.
        _EventConfiguration.SkillEffective skillEffective = System.Array.Find(configuration.skillEffective, target => target.skill == cacheProfile.skill && target.experience == cacheProfile.experience);
        // Cooldown, maintenance and effect come only from the matched entry, so two managers with
        // the same skill and experience get identical values.
        cacheProfile.cooldown = skillEffective.cooldown;
        cacheProfile.maintain = skillEffective.maintain;
        cacheProfile.effective = skillEffective.effective;
        //====================================================================
        return cacheProfile;
    }
    //============================================================
    public double GetManagerPrice(int count, Position position)
    {
        // Each position has its own base price and factor in the recruitment settings; a position
        // outside these three costs 0.
        switch (position)
        {
            case Position.Elevator:
                // The price goes up by the factor for each manager already counted, e.g. base 100,
                // factor 3, count 2 gives 900.
                return System.Math.Round(configuration.recruiment.elevatorManagerBasePrice * System.Math.Pow(configuration.recruiment.elevatorManagerPriceFactor, count));

            case Position.MineShaft:
                return System.Math.Round(configuration.recruiment.mineShaftManagerBasePrice * System.Math.Pow(configuration.recruiment.mineShaftManagerPriceFactor, count));

            case Position.Warehouse:
                return System.Math.Round(configuration.recruiment.warehouseManagerBasePrice * System.Math.Pow(configuration.recruiment.warehouseManagerPriceFactor, count));
        }
        //=======================================
        return 0;
    }
    //============================================================
    public _EventFence.Properties GetFenceProperties(int mineShaftCount)
    {
        // mineShaftCount must reach floorStep: below it the index is −1 and the array access
        // throws. Counts between multiples round down, e.g. floorStep 5 and 7 shafts read entry 0,
        // the same as 5.
        var properties = new _EventFence.Properties();
        // One entry per fence: the fence reached at floorStep shafts is entry 0, the next one at
        // twice floorStep is entry 1, and so on.
        _EventConfiguration.FenceTime fenceTime = configuration.fence.fenceTime[mineShaftCount / configuration.mineShaft.floorStep - 1];
        //====================================================================
        // A fresh fence is closed and idle: paying starts the countdown from the full duration.
        properties.locked = true;
        properties.process = false;
        properties.unlock = false;
        properties.duration = fenceTime.duration;
        properties.remaining = fenceTime.duration;
        properties.reduced = fenceTime.reduced;
        // Priced from the shaft behind it, e.g. factor 5 and a next shaft of 6250 gives 31250.
        properties.cashPrice = System.Math.Round(GetMineShaftUnlockPrice(mineShaftCount) * configuration.fence.priceFactor);
        //====================================================================
        return properties;
    }
}
