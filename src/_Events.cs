/*
 * Runs one mining event scene: it loads saved event data, builds mine shafts, the elevator, the
 * warehouse, fences and managers, and keeps a running cash balance. Almost every change to money
 * goes through SetCash, which adds the amount and then re-evaluates what the player can afford to
 * unlock, upgrade or hire. The upgrade popups share one computed step count, targetUpgradeStep,
 * which the matching Upgrade method then spends. Offline earnings, boost time and fence timers are
 * derived from the saved offline timestamp. The state is written back to _Database on pause, on
 * quit and on exit.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;

public class _Events : MonoBehaviour
{
    /// <summary>
    /// cash is the live balance; idleCash is the earning rate per unit of offline time that
    /// UpdateIdleCash computes; offlineCash is the pending offline reward shown in the collect
    /// popup.
    /// </summary>
    double cash, idleCash, offlineCash;
    /// <summary>
    /// The three step fields hold the popup step choice, where 1, 10 and 50 are taken literally and
    /// any other value means "as many as affordable". offlineCashFactor is 1, or 2 after a rewarded
    /// ad.
    /// </summary>
    int upgradeElevatorStep = 1, upgradeMineShaftStep = 1, upgradeWarehouseStep = 1, offlineCashFactor = 1;
    /// <summary>
    /// unlockCondition is read from the mission config. It is compared both with the count of
    /// max-level shafts and with the shaft count, so it also ends shaft unlocking and fences.
    /// </summary>
    int unlockCondition, targetUpgradeStep;
    _Database.Data data;
    List<_EventMineShaft> mineShafts;
    /// <summary>
    /// started lets the resume handler skip work before Start has run. missionComplete freezes
    /// SetCash and offline cash.
    /// </summary>
    bool started, missionComplete;
    /// <summary>
    /// These flags record which properties popup is open, so that cash changes can refresh it live.
    /// </summary>
    bool elevatorPropertyDisplay, warehousePropertyDisplay, mineShaftPropertyDisplay;
    _EventMineShaft targetMineShaft;

    [SerializeField]
    private _EventSystem system;
    public static _Events instance = null;

    [SerializeField]
    private _EventBoost boost;
    [SerializeField]
    private _EventGraphic graphic;
    [SerializeField]
    private _EventManager manager;
    [SerializeField]
    private _EventElevator elevator;
    [SerializeField]
    private _EventWarehouse warehouse;
    [SerializeField]
    private _EventConfiguration configuration;
    [SerializeField]
    private _CollectGift collectGift;
    [SerializeField]
    private _Recollect recollect;

    [SerializeField]
    private Transform barrier;
    [SerializeField]
    private GUIButton unlockButton;
    [SerializeField]
    private GameObject debrisParticle, mineShaftPrefab;
    [SerializeField]
    private TextMeshPro unlockPriceText;
    [SerializeField]
    private GameObject[] barrierGroup;
    [SerializeField]
    private _EventFence[] fenceGroup;
        
    /// <summary>
    /// Publishes the single scene instance before any Start runs, so other components can reach it
    /// from their own Start.
    /// </summary>
    private void Awake()
    {
        instance = this;
    }

    public List<_EventMineShaft> MineShafts
    {
        get
        {
            return mineShafts;
        }
    }

    /// <summary>
    /// Start load order matters: shafts are built first because the elevator, fences and managers
    /// index into mineShafts. SetCash runs only after all components exist, since it queries them.
    /// Idle cash needs the assigned managers, and offline cash needs idle cash.
    /// </summary>
    void Start()
    {
		started = true;
        data = _Database.instance.GetData;

        // Harder missions hide the first one or two barrier groups. The switch has no default, so
        // any other mission type hides nothing.
        switch (data.missionTYPE)
        {
			case MissionTYPE.Beginner:
                Tracking.instance.EventDifficult("Beginner");
                break;

			case MissionTYPE.Intermediate:
                barrierGroup[0].SetActive(false);
                Tracking.instance.EventDifficult("Intermediate");                
                break;

			case MissionTYPE.Advanced:
                barrierGroup[0].SetActive(false);
                barrierGroup[1].SetActive(false);
                Tracking.instance.EventDifficult("Advanced");
                break;
        }

		// Picks the config entry whose missionTYPE matches the saved one and uses its unlock
		// condition.
		unlockCondition = Array.Find<_EventConfiguration.Mission>(configuration.mission, (target) => { return target.missionTYPE == data.missionTYPE; }).missionUnlockCondition;

        graphic.ConditionDisplay(data.currentUnlocked, unlockCondition);
        LoadEventFirstTime();
        LoadMineShaft();
        LoadElevator();
        LoadWarehouse();
        LoadManager();
        LoadFence();
        SetCash(data.cash);
        UpdateIdleCash();
        UpdateOfflineCash();
        LoadBoost();
        Tracking.instance.EventCount();
    }

    /// <summary>
    /// An empty saved shaft list marks a fresh event. In that case the data is reset and seeded
    /// with the configured starting cash, which SetCash later adds to the zero balance.
    /// </summary>
    void LoadEventFirstTime()
    {
        if (data.mineShaft.Count > 0)
            return;

        data.Initialize();

        data.cash = configuration.general.startCash;
    }

    /// <summary>
    /// Offline reward = idleCash × clamped offline time × boost factor. Example: idleCash 50, time
    /// 600, boost active → 50 × 600 × 2 = 60000. Times below minStorageTime and zero earnings
    /// produce no popup.
    /// </summary>
    void UpdateOfflineCash()
    {
        if (missionComplete)
            return;

        int offlineTime = Utilities.GetOfflineTime(data.offline);
        offlineTime = Mathf.Clamp(offlineTime, 0, configuration.general.maxStorageTime);

        if (offlineTime == 0 || offlineTime < configuration.general.minStorageTime)
            return;

        int boostFactor = 1;
        if (data.adsBoostRemaining > 0)
            boostFactor = 2;

        offlineCash = idleCash * offlineTime * boostFactor;
        if (offlineCash == 0)
            return;

        graphic.OfflineCashDisplay(offlineCash);
        graphic.OfflineTimeDisplay(offlineTime);
        // Other popups are closed first so that the collect dialog is the only one shown.
        CloseAllPopup();
        graphic.ShowPopup(true, _EventGraphic.Dialog.Collect);
    }

    /// <summary>
    /// A zero fenceIndex is normalised to floorStep, the first fence mark. The array slot is
    /// data.fenceIndex / floorStep − 1; for example, with floorStep 5 and fenceIndex 10 the slot is
    /// 1. Earlier slots are hidden as already passed. The current slot is restored only when the
    /// shaft count sits exactly at the mark.
    /// </summary>
    void LoadFence()
    {
        if (data.fenceIndex == 0)
            data.fenceIndex = configuration.mineShaft.floorStep;

        if (mineShafts.Count < configuration.mineShaft.floorStep)
            return;

        int fenceIndex = data.fenceIndex / configuration.mineShaft.floorStep - 1;
        for (int i = 0; i < fenceGroup.Length; i++)
        {
            if (fenceIndex == i && mineShafts.Count == data.fenceIndex)
            {
                // This return leaves the whole loop, so slots after an unlocked fence are not
                // visited.
                if (!data.fence.locked) return;

                _EventFence.Properties fence = data.fence;

                // A fence whose timer was running while the game was closed loses the elapsed
                // offline time. It is floored at zero so that it never goes negative.
                if (data.fence.process && !data.fence.unlock)
                {
                    fence.remaining -= Utilities.GetOfflineTime(data.offline);
                    if (fence.remaining < 0)
                        fence.remaining = 0;
                }

                fenceGroup[i].Property = fence;
                fenceGroup[i].Initialize();
            }
            else
            {
                if (fenceIndex > i)
                    fenceGroup[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Hands the profile list to the manager panel and attaches each assigned profile to its
    /// workplace. MineShaft profiles are indexed by their saved floor, so every saved floor must
    /// have a matching shaft in mineShafts.
    /// </summary>
    void LoadManager()
    {
        manager.Profiles = data.profile;
        Profile profile = null;
        for (int i = 0; i < data.profile.Count; i++)
        {
            if (!data.profile[i].assign)
                continue;

            if (data.profile[i].position == Position.MineShaft)
            {
                // The floor is copied to a local so that the skill closure captures this profile's
                // shaft and not a value read later.
                int floor = data.profile[i].floor;
                profile = data.profile[i];
                profile.skillAction = () => { mineShafts[floor].ManagerSkill(); };
                mineShafts[data.profile[i].floor].Profiles = profile;
                mineShafts[data.profile[i].floor].ManagerAssign();
            }

            if (data.profile[i].position == Position.Elevator)
            {
                profile = data.profile[i];
                profile.skillAction = () => { elevator.ManagerSkill(); };
                elevator.Profiles = data.profile[i];
                elevator.ManagerAssign();
            }

            if (data.profile[i].position == Position.Warehouse)
            {
                profile = data.profile[i];
                profile.skillAction = () => { warehouse.ManagerSkill(); };
                warehouse.Profiles = data.profile[i];
                warehouse.ManagerAssign();
            }
        }
    }

    /// <summary>
    /// Boost time keeps counting down while offline. Example: 300 remaining and 120 offline leaves
    /// 180, while 500 offline clamps it to 0. This runs after UpdateOfflineCash, which used the
    /// undiminished value to choose the 2× factor.
    /// </summary>
    void LoadBoost()
    {
        int offlineTime = Utilities.GetOfflineTime(data.offline);

        int adsBoostRemaining = data.adsBoostRemaining;
        adsBoostRemaining -= offlineTime;

        if (adsBoostRemaining < 0)
            adsBoostRemaining = 0;

        boost.AdsBoostRemaining = adsBoostRemaining;
        boost.Initialize();
    }

    /// <summary>
    /// Shaft i is placed i × mineShaftOffset below the barrier's scene position, and each one gets
    /// its saved properties. The barrier is then moved beneath the last shaft.
    /// </summary>
    void LoadMineShaft()
    {
        mineShafts = new List<_EventMineShaft>();
        GameObject mineShaft = null;
        Vector3 point = Vector3.zero;
        for (int i = 0; i < data.mineShaft.Count; i++)
        {
            point = barrier.position + (Vector3.down * configuration.mineShaft.mineShaftOffset * i);
            mineShaft = Instantiate(mineShaftPrefab, point, Quaternion.identity);
            mineShafts.Add(mineShaft.GetComponent<_EventMineShaft>());
            mineShafts[i].Property = data.mineShaft[i];
            mineShafts[i].Initialize();
        }

        UpdateBarrierPosition();
    }

    /// <summary>
    /// With no shafts, the saved elevator data is ignored and level-1 properties are generated for
    /// one floor offset. Otherwise the saved properties are used. The elevator keeps a reference to
    /// the shared shaft list.
    /// </summary>
    void LoadElevator()
    {
        if (mineShafts.Count != 0)
        {
            elevator.Property = data.elevator;
        }
        else
        {
            elevator.Property = system.GetElevatorProperties(configuration.mineShaft.mineShaftOffset, 1);
        }

        elevator.MineShafts = mineShafts;
        elevator.Initialize(configuration.mineShaft.mineShaftOffset);
    }

    /// <summary>
    /// A fresh warehouse gets level-1 properties sized by the horizontal distance between its
    /// gathering and exploited points. Otherwise the saved properties are reused.
    /// </summary>
    void LoadWarehouse()
    {
        if (mineShafts.Count == 0)
        {
            float warehouseDistance = warehouse.GatheringPoint.x - warehouse.ExploitedPoint.x;
            warehouse.Property = system.GetWarehouseProperties(warehouseDistance, 1);
        }
        else
        {
            warehouse.Property = data.warehouse;
        }

        warehouse.Initialize();
    }

    /// <summary>
    /// Advances the fence mark by one floorStep and removes the fence at the current depth.
    /// Example: floorStep 5 and 10 shafts → slot 1 is hidden and the mark moves from 10 to 15, so
    /// UpdateBarrierPosition shows the barrier again.
    /// </summary>
    public void UnlockFence()
    {
        data.fenceIndex += configuration.mineShaft.floorStep;
        int fenceIndex = (mineShafts.Count / configuration.mineShaft.floorStep) - 1;
        Instantiate(debrisParticle, fenceGroup[fenceIndex].transform.position, Quaternion.identity);
        fenceGroup[fenceIndex].gameObject.SetActive(false);
        UpdateBarrierPosition();
    }

    /// <summary>
    /// Called after a shaft is added. Only on an exact multiple of floorStep, below the final
    /// count, does it generate the fence for the current mark and flag whether it is affordable
    /// right now.
    /// </summary>
    void UpdateFence()
    {
        if (mineShafts.Count == unlockCondition)
            return;

        if (mineShafts.Count % configuration.mineShaft.floorStep != 0)
            return;

        int fenceIndex = (data.fenceIndex / configuration.mineShaft.floorStep) - 1;
        fenceGroup[fenceIndex].Property = system.GetFenceProperties(mineShafts.Count);
        fenceGroup[fenceIndex].CanUnlock(fenceGroup[fenceIndex].Property.cashPrice <= cash);
        fenceGroup[fenceIndex].Initialize();
    }

    /// <summary>
    /// Plays a rewarded ad. Only its success callback doubles the offline reward. An ad that is not
    /// ready and a failed ad both give the same notice.
    /// </summary>
    public void DoubleIdleCashReward()
    {
        if (MyAdvertisement.instance.IsReady())
        {
            MyAdvertisement.instance.ShowReward(() =>
            {
                DoubleIdleCash();
                Tracking.instance.AdsRevenue("DoubleOfflineCash");
            },
            () =>
            {
                Notify.instance.ShowNotification("No video rewarded.");
                Sound.instance.Play("Notification");
            });
        }
        else
        {
            Notify.instance.ShowNotification("No video rewarded.");
            Sound.instance.Play("Notification");
        }
    }

    void DoubleIdleCash()
    {
        offlineCashFactor = 2;
        graphic.OfflineCashDisplay(offlineCash * offlineCashFactor);
        graphic.DoubleIdleCashRewardedDisplay();
    }

    /// <summary>
    /// The recollect offer is set up only for an undoubled collection. The factor and amount are
    /// then reset, so that a later offline reward starts at 1×.
    /// </summary>
    public void CollectIdleCash()
    {
        if (offlineCashFactor == 1)
        {
            recollect.Initialize(Utilities.GetOfflineTime(data.offline), offlineCash);
        }

        collectGift.Collect(offlineCash * offlineCashFactor, null);
        offlineCash = 0;
        offlineCashFactor = 1;
        graphic.DoubleIdleCashRefreshDisplay();
		graphic.ShowPopup(false, _EventGraphic.Dialog.Collect);
        Sound.instance.Play("Collect");
    }

    /// <summary>
    /// Takes a signed delta, with negative values for spending. After the mission is complete every
    /// change is ignored. Each call refreshes the unlock, upgrade, fence and hire affordability
    /// flags against the new balance.
    /// </summary>
    public void SetCash(double value)
    {
        if (missionComplete)
            return;

        cash += value;
        graphic.CashDisplay(cash);

        CheckUnlockMineShaft();
        CheckUpdateMineShaft();
        CheckUpdateElevator();
		CheckUpdateWarehouse();
		CheckUnlockFence();
		CheckHireManager();
    }

    /// <summary>
    /// Idle income requires both an elevator and a warehouse manager, and counts only shafts that
    /// have a manager. The total is capped by the elevator and then by the warehouse capacity.
    /// Example: extraction 500, elevator 300, warehouse 400 → 300; 300 / 100 × idleCashRate 2 = 6.
    /// </summary>
    public void UpdateIdleCash()
    {
        if (elevator.Profiles != null && warehouse.Profiles != null)
        {
            double extraction = 0;
            for (int i = 0; i < mineShafts.Count; i++)
            {
                if (mineShafts[i].Profiles == null)
                    continue;

                extraction += mineShafts[i].Property.totalExtraction;
            }

            double materialTransported = extraction;
            if (materialTransported > elevator.Property.totalTransportation)
                materialTransported = elevator.Property.totalTransportation;

            if (materialTransported > warehouse.Property.totalTransportation)
                materialTransported = warehouse.Property.totalTransportation;

            idleCash = System.Math.Round(((materialTransported / 100) * configuration.general.idleCashRate));
        }
        else
            idleCash = 0;

        graphic.IdleCashDisplay(idleCash);
    }

    /// <summary>
    /// The barrier is hidden for good once the final shaft count is reached. At a multiple of
    /// floorStep it stays hidden while the fence for that depth is still pending (the mark equals
    /// the count). Otherwise it sits one offset below the last shaft; for example, last shaft at y
    /// −6 with offset 3 puts the barrier at −9.
    /// </summary>
    void UpdateBarrierPosition()
    {
        if (mineShafts.Count == unlockCondition)
        {
            barrier.gameObject.SetActive(false);
            return;
        }

        if (mineShafts.Count % configuration.mineShaft.floorStep == 0 && mineShafts.Count > 0)
        {
            if (data.fenceIndex == mineShafts.Count)
            {
                barrier.gameObject.SetActive(false);
                return;
            }
            else
            {
                if (!barrier.gameObject.activeInHierarchy)
                {
                    barrier.gameObject.SetActive(true);
                }
            }
        }

        if (mineShafts.Count > 0)
            barrier.position = mineShafts[mineShafts.Count - 1].transform.position + (Vector3.down * configuration.mineShaft.mineShaftOffset);
    }

    public void UnlockMineShaft()
    {
        // The price depends on how many shafts already exist, and an unaffordable request returns
        // before anything changes.
        double cashPrice = _EventSystem.instance.GetMineShaftUnlockPrice(mineShafts.Count);
        if (cashPrice > cash)
            return;

        Vector3 point = Vector3.zero;
        if (mineShafts.Count == 0)
        {
            point = barrier.position;
        }
        else
        {
            point = mineShafts[mineShafts.Count - 1].transform.position + (Vector3.down * configuration.mineShaft.mineShaftOffset);
        }
        GameObject mineShaft = Instantiate(mineShaftPrefab, point, Quaternion.identity);
        // The debris effect uses only the new shaft's height, at x = 0 and z = 0.
        Instantiate(debrisParticle, Vector3.up * point.y, Quaternion.identity);
        mineShafts.Add(mineShaft.GetComponent<_EventMineShaft>());
        float mineShaftDistance = mineShafts[mineShafts.Count - 1].ExploitedPoint.x - mineShafts[mineShafts.Count - 1].GatheringPoint.x;
        _EventMineShaft.Properties mineShaftProperty = _EventSystem.instance.GetMineShaftProperties(mineShaftDistance, mineShafts.Count - 1, 1, 1);
        mineShafts[mineShafts.Count - 1].Property = mineShaftProperty;
        mineShafts[mineShafts.Count - 1].Initialize();
        // The saved shaft list grows together with mineShafts. SaveData copies the two by index
        // and relies on them staying the same length.
        data.mineShaft.Add(mineShaftProperty);

        // The elevator cable is resized for the new depth, using the elevator's current speed,
        // loading speed and load.
        float floorOffset = configuration.mineShaft.mineShaftOffset * mineShafts.Count;
        double totalPerformance = _EventSystem.instance.GetTotalPerformance(1, floorOffset, elevator.Property.movementSpeed, elevator.Property.loadingSpeed, elevator.Property.load);

        elevator.UpdateCable(totalPerformance);
        Sound.instance.Play("Explosion");
        // UpdateFence must run before SetCash so that the new fence exists when SetCash's fence
        // check reads it. The fence check then re-evaluates affordability with the reduced
        // balance.
        UpdateFence();
        SetCash(-cashPrice);
        UpdateBarrierPosition();
    }

    /// <summary>
    /// Enables the unlock button and shows the price for the next shaft.
    /// </summary>
    void CheckUnlockMineShaft()
    {
        double price = _EventSystem.instance.GetMineShaftUnlockPrice(mineShafts.Count);
        unlockButton.Interactable(cash >= price);
        unlockPriceText.text = Utilities.ConvertCash(price);
    }

    /// <summary>
    /// Skipped while fewer than floorStep shafts exist, because the slot would be −1, and at the
    /// final count. A fence whose timer is already running keeps its current state.
    /// </summary>
    void CheckUnlockFence()
    {
        if (mineShafts.Count == unlockCondition)
            return;

        if (mineShafts.Count < configuration.mineShaft.floorStep)
            return;

        int fenceIndex = (mineShafts.Count / configuration.mineShaft.floorStep) - 1;
        if (fenceGroup[fenceIndex].Property.process)
            return;

        fenceGroup[fenceIndex].CanUnlock(fenceGroup[fenceIndex].Property.cashPrice <= cash);
    }

    /// <summary>
    /// For each shaft, the one-level price is discounted by the boost percentage. Example: price
    /// 1000 with upgradeCost 20 → 1000 − 10 × 20 = 800. The button state also gets the max
    /// affordable step count. An open shaft popup is redrawn.
    /// </summary>
    public void CheckUpdateMineShaft()
    {
        double upgradeCash = 0;
        int step = 0;
        for (int i = 0; i < mineShafts.Count; i++)
        {
            step = _EventSystem.instance.GetMaxUpgradeLevel(cash, mineShafts[i].Property.level, mineShafts[i].Boosts.upgradeCost, Position.MineShaft, mineShafts[i].Property.floor);
            upgradeCash = _EventSystem.instance.GetUpgradePrice(mineShafts[i].Property.level, 1, Position.MineShaft, mineShafts[i].Property.floor);
            upgradeCash -= (upgradeCash / 100) * mineShafts[i].Boosts.upgradeCost;
            mineShafts[i].CanUpgrade(upgradeCash <= cash, step);
        }

        if (mineShaftPropertyDisplay && targetMineShaft != null)
        {
            MineShaftPropertiesDisplay(targetMineShaft);
        }
    }

    public void CheckUpdateElevator()
    {
        int step = _EventSystem.instance.GetMaxUpgradeLevel(cash, elevator.Property.level, elevator.Boosts.upgradeCost, Position.Elevator, 0);
        double upgradeCash = _EventSystem.instance.GetUpgradePrice(elevator.Property.level, 1, Position.Elevator, 0);
        upgradeCash -= (upgradeCash / 100) * elevator.Boosts.upgradeCost;
        elevator.CanUpgrade(upgradeCash <= cash, step);
        if (elevatorPropertyDisplay)
            ElevatorPropertiesDisplay();
    }

    public void CheckUpdateWarehouse()
    {
        int step = _EventSystem.instance.GetMaxUpgradeLevel(cash, warehouse.Property.level, warehouse.Boosts.upgradeCost, Position.Warehouse, 0);
        double upgradeCash = _EventSystem.instance.GetUpgradePrice(warehouse.Property.level, 1, Position.Warehouse, 0);
        upgradeCash -= (upgradeCash / 100) * warehouse.Boosts.upgradeCost;
        warehouse.CanUpgrade(upgradeCash <= cash, step);
        if (warehousePropertyDisplay)
            WarehousePropertiesDisplay();
    }

    /// <summary>
    /// Only one hire popup is expected to be open. If several display flags were set, the last true
    /// flag in this order decides the price.
    /// </summary>
    public void CheckHireManager()
    {
        double price = 0;
        if (manager.ElevatorManagerDisplay)
        {
            price = system.GetManagerPrice(data.elevatorRecruitment, Position.Elevator);
        }

        if (manager.MineShaftManagerDisplay)
        {
            price = system.GetManagerPrice(data.mineShaftRecruitment, Position.MineShaft);
        }

        if (manager.WarehouseManagerDisplay)
        {
            price = system.GetManagerPrice(data.warehouseRecruitment, Position.Warehouse);
        }
        
        manager.UpdateHireManager(price, price <= cash);
    }

    public void SetUpgradeElevatorStep(int step)
    {
        upgradeElevatorStep = step;
        graphic.UpgradeStepDisplay(step, Position.Elevator);
        ElevatorPropertiesDisplay();
    }

    public void SetUpgradeMineShaftStep(int step)
    {
        upgradeMineShaftStep = step;
        graphic.UpgradeStepDisplay(step, Position.MineShaft);
        MineShaftPropertiesDisplay(targetMineShaft);
    }

    public void SetUpgradeWarehouseStep(int step)
    {
        upgradeWarehouseStep = step;
        graphic.UpgradeStepDisplay(step, Position.Warehouse);
        WarehousePropertiesDisplay();
    }

    /// <summary>
    /// Relies on targetUpgradeStep having been set by the last properties display. The new
    /// properties are generated for the current shaft depth at level + step.
    /// </summary>
    public void UpgradeElevator()
    {
        double price = _EventSystem.instance.GetUpgradePrice(elevator.Property.level, targetUpgradeStep, Position.Elevator, 0);
        price -= (price / 100) * elevator.Boosts.upgradeCost;
        if (cash < price)
            return;
        elevator.Upgrade(_EventSystem.instance.GetElevatorProperties(configuration.mineShaft.mineShaftOffset * mineShafts.Count, elevator.Property.level + targetUpgradeStep));
        SetCash(-price);
        ElevatorPropertiesDisplay();
        UpdateIdleCash();
        Sound.instance.Play("Upgrade");
    }

    /// <summary>
    /// The boost discount is applied before the affordability check, the same way as in
    /// CheckUpdateMineShaft.
    /// </summary>
    public void UpgradeMineShaft()
    {
        double price = _EventSystem.instance.GetUpgradePrice(targetMineShaft.Property.level, targetUpgradeStep, Position.MineShaft, targetMineShaft.Property.floor);
        price -= (price / 100) * targetMineShaft.Boosts.upgradeCost;
        if (cash < price)
            return;
        targetMineShaft.Upgrade(_EventSystem.instance.GetMineShaftProperties(targetMineShaft.Distance, targetMineShaft.Property.floor, targetMineShaft.Property.level + targetUpgradeStep, 1));
        SetCash(-price);
        MineShaftPropertiesDisplay(targetMineShaft);
        UpdateIdleCash();
        Sound.instance.Play("Upgrade");
        // Reaching maxLevel counts this shaft toward the mission, and equality with
        // unlockCondition ends it. The mission check runs after SetCash, so that payment still
        // goes through.
        if (targetMineShaft.Property.level == configuration.mineShaft.maxLevel)
        {
            data.currentUnlocked++;
            graphic.ConditionDisplay(data.currentUnlocked, unlockCondition);
            if (data.currentUnlocked == unlockCondition)
            {
                MissionComplete();
            }
        }
    }

    /// <summary>
    /// The unlocked-mission count grows only while it is below 2. Points are drawn randomly from a
    /// range of missionRewardPoints widened by offset on each side; for example, 100 with offset 10
    /// spans about 90 to 110. After this, missionComplete blocks further cash changes.
    /// </summary>
    void MissionComplete()
    {
        missionComplete = true;
        if (data.missionUnlocked < 2)
            data.missionUnlocked++;

        var mission = Array.Find<_EventConfiguration.Mission>(configuration.mission, (target) => { return target.missionTYPE == data.missionTYPE; });
        var points = UnityEngine.Random.Range(mission.missionRewardPoints - mission.offset, mission.missionRewardPoints + mission.offset);
        data.eventPoints += points;
        data.completed = true;
        data.onGoing = false;
        CloseMineShaftPopup();
        graphic.CompleteDisplay(points, data.eventPoints);
        graphic.ShowPopup(true, _EventGraphic.Dialog.Complete);
    }

    /// <summary>
    /// The recruitment counter is read before it is incremented, so the price reflects hires made
    /// so far. Example: elevatorRecruitment 3 → priced at 3, counter becomes 4.
    /// </summary>
    public Profile GetManagerProfile(Position position, bool noJunior = false)
    {
        int recruitment = 0;
        switch (position)
        {
            case Position.Elevator:
                recruitment = data.elevatorRecruitment;
                data.elevatorRecruitment++;
                break;

			case Position.MineShaft:
                recruitment = data.mineShaftRecruitment;
                data.mineShaftRecruitment++;
                break;

			case Position.Warehouse:
                recruitment = data.warehouseRecruitment;
                data.warehouseRecruitment++;
                break;
        }

        double price = 0;
        // The paid path deducts the price through SetCash, which also refreshes the hire button.
        if (!noJunior)
        {
            price = system.GetManagerPrice(recruitment, position);
            SetCash(-price);
            return system.GetManagerProfile(position, price);
        }

        // The free path charges nothing and keeps drawing profiles until one is not Junior.
        // CheckHireManager is called directly because the counter changed without a cash change.
        Profile profile = null;
        while (true)
        {
            profile = system.GetManagerProfile(position, 0);
            if (profile.experience == Experience.Junior)
                continue;

            CheckHireManager();
            return profile;
        }
    }

	public void ExitPopupDisplay(bool value)
    {
        graphic.ShowPopup(value, _EventGraphic.Dialog.Exit);
    }

    public void UpgradeWarehouse()
    {
        double price = _EventSystem.instance.GetUpgradePrice(warehouse.Property.level, targetUpgradeStep, Position.Warehouse, 0);
        price -= (price / 100) * warehouse.Boosts.upgradeCost;
        if (cash < price)
            return;
        warehouse.Upgrade(_EventSystem.instance.GetWarehouseProperties(warehouse.Distance, warehouse.Property.level + targetUpgradeStep));
        SetCash(-price);
        WarehousePropertiesDisplay();
        UpdateIdleCash();
        Sound.instance.Play("Upgrade");
    }

    /// <summary>
    /// Steps 1, 10 and 50 are used as chosen; any other setting uses the most levels the balance
    /// can buy. The step is clamped to 1..maxLevel−1; for example, maxLevel 400 gives 1..399. The
    /// upgrade button also needs level + step ≤ maxLevel. The result is stored in the shared
    /// targetUpgradeStep that UpgradeWarehouse spends.
    /// </summary>
    public void WarehousePropertiesDisplay()
    {
		warehousePropertyDisplay = true;
		if(upgradeWarehouseStep != 1 && upgradeWarehouseStep != 10 && upgradeWarehouseStep != 50)
		{
			targetUpgradeStep = _EventSystem.instance.GetMaxUpgradeLevel(cash, warehouse.Property.level, warehouse.Boosts.upgradeCost, Position.Warehouse, 0);
		}
		else
		{
			targetUpgradeStep = upgradeWarehouseStep;
		}
		
		targetUpgradeStep = Mathf.Clamp(targetUpgradeStep, 1, configuration.warehouse.maxLevel - 1);
        double price = _EventSystem.instance.GetUpgradePrice(warehouse.Property.level, targetUpgradeStep, Position.Warehouse, 0);
        price -= (price / 100) * warehouse.Boosts.upgradeCost;
        price = Math.Round(price);
        _EventWarehouse.Properties nextLevelProperties = _EventSystem.instance.GetWarehouseProperties(warehouse.Distance, warehouse.Property.level + targetUpgradeStep);
        graphic.LevelDisplay(warehouse.Property.level, Position.Warehouse);
        graphic.NextBoostAtLevelDisplay(_EventSystem.instance.GetNextBoostAtLevel(warehouse.Property.level, Position.Warehouse), warehouse.Property.level, configuration.warehouse.maxLevel, Position.Warehouse);
        graphic.LevelSlideDisplay(warehouse.Property.level, _EventSystem.instance.GetNextBoostAtLevel(warehouse.Property.level, Position.Warehouse), _EventSystem.instance.GetLastBoostAtLevel(warehouse.Property.level, Position.Warehouse), targetUpgradeStep, Position.Warehouse);
        // At max level the current properties are shown in place of next-level ones.
        graphic.WarehousePropertiesDisplay(warehouse.Property, warehouse.Property.level == configuration.warehouse.maxLevel ? warehouse.Property : nextLevelProperties);
        graphic.UpgradePriceDisplay(Utilities.ConvertCash(price), Position.Warehouse);
        graphic.UpgradeLevelDisplay(targetUpgradeStep, Position.Warehouse);
        graphic.UpgradeButtonDisplay(price <= cash && !(warehouse.Property.level + targetUpgradeStep > configuration.warehouse.maxLevel), Position.Warehouse);
        if (warehouse.Property.level == configuration.warehouse.maxLevel)
            graphic.MaxLevel(Position.Warehouse);
		graphic.ShowPopup(true, _EventGraphic.Dialog.Warehouse);
    }

    /// <summary>
    /// Works the same way as the warehouse popup, but next-level properties depend on the total
    /// shaft depth (offset × shaft count). The shared targetUpgradeStep is overwritten, so it is
    /// the last popup drawn that decides what UpgradeElevator buys.
    /// </summary>
    public void ElevatorPropertiesDisplay()
    {
        elevatorPropertyDisplay = true;
		if(upgradeElevatorStep != 1 && upgradeElevatorStep != 10 && upgradeElevatorStep != 50)
		{
			targetUpgradeStep = _EventSystem.instance.GetMaxUpgradeLevel(cash, elevator.Property.level, elevator.Boosts.upgradeCost, Position.Elevator, 0);
		}
		else
		{
			targetUpgradeStep = upgradeElevatorStep;
		}
		
		targetUpgradeStep = Mathf.Clamp(targetUpgradeStep, 1, configuration.elevator.maxLevel - 1);
        double price = _EventSystem.instance.GetUpgradePrice(elevator.Property.level, targetUpgradeStep, Position.Elevator, 0);
        price -= (price / 100) * elevator.Boosts.upgradeCost;
        price = Math.Round(price);
        _EventElevator.Properties nextLevelProperties = _EventSystem.instance.GetElevatorProperties(configuration.mineShaft.mineShaftOffset * mineShafts.Count, elevator.Property.level + targetUpgradeStep);
        graphic.LevelDisplay(elevator.Property.level, Position.Elevator);
        graphic.NextBoostAtLevelDisplay(_EventSystem.instance.GetNextBoostAtLevel(elevator.Property.level, Position.Elevator), elevator.Property.level, configuration.elevator.maxLevel, Position.Elevator);
        graphic.LevelSlideDisplay(elevator.Property.level, _EventSystem.instance.GetNextBoostAtLevel(elevator.Property.level, Position.Elevator), _EventSystem.instance.GetLastBoostAtLevel(elevator.Property.level, Position.Elevator), targetUpgradeStep, Position.Elevator);
        graphic.ElevatorPropertiesDisplay(elevator.Property, elevator.Property.level == configuration.elevator.maxLevel ? elevator.Property : nextLevelProperties);
        graphic.UpgradePriceDisplay(Utilities.ConvertCash(price), Position.Elevator);
        graphic.UpgradeLevelDisplay(targetUpgradeStep, Position.Elevator);
        graphic.UpgradeButtonDisplay(price <= cash && !(elevator.Property.level + targetUpgradeStep > configuration.elevator.maxLevel), Position.Elevator);
        if (elevator.Property.level == configuration.elevator.maxLevel)
            graphic.MaxLevel(Position.Elevator);
        graphic.ShowPopup(true, _EventGraphic.Dialog.Elevator);
    }

    /// <summary>
    /// Remembers the shaft so that cash changes and UpgradeMineShaft act on it. Example: step
    /// setting 10 at level 395 with maxLevel 400 → the step stays 10, but 405 &gt; 400 disables the
    /// button.
    /// </summary>
    public void MineShaftPropertiesDisplay(_EventMineShaft mineShaft)
    {
        mineShaftPropertyDisplay = true;
        targetMineShaft = mineShaft;
		if(upgradeMineShaftStep != 1 && upgradeMineShaftStep != 10 && upgradeMineShaftStep != 50)
		{
			targetUpgradeStep = _EventSystem.instance.GetMaxUpgradeLevel(cash, mineShaft.Property.level, targetMineShaft.Boosts.upgradeCost, Position.MineShaft, mineShaft.Property.floor);
		}
		else
		{
			targetUpgradeStep = upgradeMineShaftStep;
		}
		
		targetUpgradeStep = Mathf.Clamp(targetUpgradeStep, 1, configuration.mineShaft.maxLevel - 1);
        double price = _EventSystem.instance.GetUpgradePrice(mineShaft.Property.level, targetUpgradeStep, Position.MineShaft, mineShaft.Property.floor);
        price -= (price / 100) * mineShaft.Boosts.upgradeCost;
        price = Math.Round(price);
        _EventMineShaft.Properties nextLevelProperties = _EventSystem.instance.GetMineShaftProperties(mineShaft.Distance, mineShaft.Property.floor, mineShaft.Property.level + targetUpgradeStep, 1);
        graphic.LevelDisplay(mineShaft.Property.level, Position.MineShaft);
        graphic.NextBoostAtLevelDisplay(_EventSystem.instance.GetNextBoostAtLevel(mineShaft.Property.level, Position.MineShaft), mineShaft.Property.level, configuration.mineShaft.maxLevel, Position.MineShaft);
        graphic.LevelSlideDisplay(mineShaft.Property.level, _EventSystem.instance.GetNextBoostAtLevel(mineShaft.Property.level, Position.MineShaft), _EventSystem.instance.GetLastBoostAtLevel(mineShaft.Property.level, Position.MineShaft), targetUpgradeStep, Position.MineShaft);
        graphic.MineShaftPropertiesDisplay(mineShaft.Property, mineShaft.Property.level == configuration.mineShaft.maxLevel ? mineShaft.Property : nextLevelProperties);
        graphic.UpgradePriceDisplay(Utilities.ConvertCash(price), Position.MineShaft);
        graphic.UpgradeLevelDisplay(targetUpgradeStep, Position.MineShaft);
        graphic.UpgradeButtonDisplay(price <= cash && !(mineShaft.Property.level + targetUpgradeStep > configuration.mineShaft.maxLevel), Position.MineShaft);
        if (mineShaft.Property.level == configuration.mineShaft.maxLevel)
            graphic.MaxLevel(Position.MineShaft);
        graphic.ShowPopup(true, _EventGraphic.Dialog.MineShaft);
    }

    public void SettingDisplay()
    {
        graphic.ShowPopup(true, _EventGraphic.Dialog.Setting);
    }

    public void CloseSettingPopup()
    {
        graphic.ShowPopup(false, _EventGraphic.Dialog.Setting);
    }

    public void CloseElevatorPopup()
    {
        elevatorPropertyDisplay = false;
        graphic.ShowPopup(false, _EventGraphic.Dialog.Elevator);
    }

    /// <summary>
    /// Clearing targetMineShaft stops CheckUpdateMineShaft from redrawing the popup for a shaft
    /// that is no longer selected.
    /// </summary>
    public void CloseMineShaftPopup()

    {
        targetMineShaft = null;
        mineShaftPropertyDisplay = false;
        graphic.ShowPopup(false, _EventGraphic.Dialog.MineShaft);
    }

    public void CloseWarehousePopup()
    {
        warehousePropertyDisplay = false;
        graphic.ShowPopup(false, _EventGraphic.Dialog.Warehouse);
    }

    /// <summary>
    /// Also clears the three property-display flags through the individual close methods.
    /// </summary>
    public void CloseAllPopup()
    {
        manager.CloseConfirm();
        manager.CloseOverview();
        manager.CloseManagerPopup();
        graphic.QuitCancel();
        CloseSettingPopup();
        CloseElevatorPopup();
        CloseMineShaftPopup();
        CloseWarehousePopup();
        ExitPopupDisplay(false);
		graphic.ShowPopup(false, _EventGraphic.Dialog.Boost);
		graphic.ShowPopup(false, _EventGraphic.Dialog.Recollect);
    }

    /// <summary>
    /// Copies live component state back into the data object and stamps the offline time as a local
    /// DateTime string. The fence is saved only while one is pending: the count equals the mark, is
    /// positive and is below the final count.
    /// </summary>
    public void SaveData()
    {
        data.cash = cash;
        data.idleCash = idleCash;
        data.profile = manager.Profiles;
        data.elevator = elevator.Property;
        data.warehouse = warehouse.Property;
        data.offline = System.DateTime.Now.ToString();
        data.adsBoostRemaining = boost.AdsBoostRemaining;
        if (mineShafts.Count == data.fenceIndex && mineShafts.Count < unlockCondition && mineShafts.Count > 0)
        {
            int fenceIndex = (mineShafts.Count / configuration.mineShaft.floorStep) - 1;
            data.fence = fenceGroup[fenceIndex].Property;
        }
        for (int i = 0; i < data.mineShaft.Count; i++)
        {
            data.mineShaft[i] = mineShafts[i].Property;
        }
    }

	/// <summary>
	/// Saves and persists the data before the scene change destroys this object.
	/// </summary>
	public void ExitEventMine()
    {
        SaveData();
        _Database.instance.SetData(data);
        SceneManager.LoadScene("Splash");
    }

    /// <summary>
    /// Resets the event data, persists it and leaves the scene.
    /// </summary>
    public void Claim()
    {
        data.Initialize();
        _Database.instance.SetData(data);
        SceneManager.LoadScene("Splash");
    }

    /// <summary>
    /// On pause the state is saved. On resume, after Start has run, the pending fence receives the
    /// elapsed offline time and the offline reward is recomputed. Only the upper slot bound is
    /// checked before indexing.
    /// </summary>
    void OnApplicationPause(bool paused)
    {
        if (paused)
        {
            SaveData();
            _Database.instance.SetData(data);
        }
        else
        {
			if(started)
			{
				int fenceIndex = (data.fenceIndex / configuration.mineShaft.floorStep) - 1;
				if(fenceIndex <= fenceGroup.Length - 1)
				{
					fenceGroup[fenceIndex].Return(Utilities.GetOfflineTime(data.offline));
				}
				
				UpdateOfflineCash();
			}
        }
    }

    /// <summary>
    /// Persists the state on quit, matching the pause handler.
    /// </summary>
    void OnApplicationQuit()
    {
      SaveData(); 
      _Database.instance.SetData(data);
    }
}
