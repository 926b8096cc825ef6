/*
 * Runs one mission mine. It holds the mission's own cash, builds shafts on demand and prices and
 * applies upgrades for shafts, elevator and warehouse. Every cash change goes through SetCash,
 * which refreshes the unlock button, every upgrade availability, manager hiring and whichever
 * property popup is open. Upgrade methods act on targetUpgradeStep, which the matching display
 * method sets, so a display must come before its upgrade. The mission ends when enough shafts
 * reach max level; the rewards are then written to saved data and progress stops.
 */
using UnityEngine;
using TMPro;
using UnityEngine.SceneManagement;
using System;
using System.Collections.Generic;

public class _Controller : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; other scripts reach the controller through this static field.
    /// </summary>
    public static _Controller instance = null;

    /// <summary>
    /// Mission-local cash: it starts at zero, gets startCash in Start and is never written to the
    /// saved data.
    /// </summary>
    private double cash;
    private double idleCash;

    /// <summary>
    /// Number of shafts that must reach max level; it is also the count of shafts per barrier
    /// section.
    /// </summary>
    private int unlockCondition = 0;
    private int currentUnlocked = 0;
    /// <summary>
    /// Shared by the three popups and overwritten by whichever display method ran last.
    /// </summary>
    private int targetUpgradeStep = 0;
    /// <summary>
    /// Steps 1, 10 and 50 are used as given; any other value means the most levels the current cash
    /// can buy.
    /// </summary>
    private int upgradeElevatorStep = 1;
    private int upgradeMineShaftStep = 1;
    private int upgradeWarehouseStep = 1;

    private bool missionComplete;
    /// <summary>
    /// While a popup flag is true, SetCash redraws that popup so its price and button follow the
    /// cash.
    /// </summary>
    private bool elevatorPropertyDisplay;
    private bool warehousePropertyDisplay;
    private bool mineShaftPropertyDisplay;

    private Database.Data data;
    /// <summary>
    /// The shaft whose popup is open; it is null after CloseMineShaftPopup.
    /// </summary>
    private _MineShaft targetMineShaft;
    /// <summary>
    /// Shafts in unlock order, so an index equals that shaft's floor. The elevator is given this
    /// same list object, so shafts added later are visible to it.
    /// </summary>
    private List<_MineShaft> mineShafts;

    [SerializeField]
    private _System system;
    [SerializeField]
    private _Graphic graphic;
    [SerializeField]
    private _Manager manager;
    [SerializeField]
    private _Elevator elevator;
    [SerializeField]
    private _Warehouse warehouse;
    [SerializeField]
    private _Configuration configuration;

    [SerializeField]
    private Transform barrier;
    [SerializeField]
    private GUIButton unlockButton;
    [SerializeField]
    private GameObject debrisParticle;
    [SerializeField]
    private GameObject mineShaftPrefab;
    [SerializeField]
    private TextMeshPro unlockPriceText;
    [SerializeField]
    private GameObject[] barrierGroup;

    private void Awake()
    {
        instance = this;
    }

    public List<_MineShaft> MineShafts
	{
        get
		{
            return mineShafts;
        }
	}

    private void Start()
    {
        data = Database.instance.GetData;
        currentUnlocked = 0;
        // Uses the first mission entry whose type matches the saved quest.
        unlockCondition = Array.Find(configuration.mission, target => target.missionTYPE == data.quest.missionTYPE).unlockMineCondition;
        graphic.ConditionDisplay(currentUnlocked,unlockCondition);

        // A condition of 10 hides the first barrier group and 15 hides the first two; other values
        // leave every group active.
        switch (unlockCondition)
        {
            case 10:
                barrierGroup[0].SetActive(false);
                break;
            case 15:
                barrierGroup[0].SetActive(false);
                barrierGroup[1].SetActive(false);
                break;
        }

        // Must exist before UpdateBarrierPosition and CheckUnlockMineShaft, which read its Count.
        mineShafts = new List<_MineShaft>();

        UpdateBarrierPosition();
        CheckUnlockMineShaft();

        // The elevator starts at level 1 sized for one floor of depth; upgrades later resize it
        // for offset times shaft count.
        elevator.Property = _System.instance.GetElevatorProperties(configuration.mineShaft.mineShaftOffset, 1);
        elevator.MineShafts = mineShafts;
        elevator.Initialize(configuration.mineShaft.mineShaftOffset);

        warehouse.Property = _System.instance.GetWarehouseProperties(warehouse.Distance, 1);
        warehouse.Initialize();

        // Cash is zero here, so this sets the start cash and also runs every availability check.
        SetCash(configuration.general.startCash);
        UpdateIdleCash();
    }

    /// <summary>
    /// Takes a signed delta: spending passes a negative value. Every check is rerun after each
    /// change.
    /// </summary>
    public void SetCash(double value)
    {
        // Once the mission is complete, cash and displays freeze.
        if (missionComplete) return;

        cash += value;

        graphic.CashDisplay(cash);

        CheckUnlockMineShaft();
        CheckUpdateMineShaft();
        CheckUpdateElevator();
        CheckUpdateWarehouse();
        CheckHireManager();
    }

    /// <summary>
    /// Idle income needs both elevator and warehouse to have Profiles, and only shafts with
    /// Profiles add extraction. The sum is capped by elevator and warehouse transport. For example,
    /// shafts at 300, elevator at 200 and warehouse at 250 give 200; with a rate of 5 that is
    /// round(200 / 100 * 5) = 10.
    /// </summary>
    public void UpdateIdleCash()
    {
        if (elevator.Profiles != null && warehouse.Profiles != null)
        {
            double totalSpeedExtraction = 0d; 

            for (int i = 0; i < mineShafts.Count; i++)
            {
                if (mineShafts[i].Profiles == null) continue;

                totalSpeedExtraction += mineShafts[i].Property.totalExtraction;
            }

            double performance = totalSpeedExtraction;

            if (performance > elevator.Property.totalTransportation) performance = elevator.Property.totalTransportation;
            if (performance > warehouse.Property.totalTransportation) performance = warehouse.Property.totalTransportation;

            idleCash = Math.Round((performance / 100d) * configuration.general.idleCashRate);
        }
        else
        {
            idleCash = 0d;
        }

        graphic.IdleCashDisplay(idleCash);
    }

    /// <summary>
    /// Hides the barrier when the shaft count is a nonzero multiple of the condition. For example,
    /// with a condition of 10 and 10 shafts it is hidden. Otherwise it moves one offset below the
    /// last shaft, and with no shafts it stays where placed.
    /// </summary>
    private void UpdateBarrierPosition()
    {
        if (mineShafts.Count == unlockCondition)
        {
            barrier.gameObject.SetActive(false);
            return;
        }

        if (mineShafts.Count % unlockCondition == 0 && mineShafts.Count > 0)
        {
            barrier.gameObject.SetActive(false);
            return;
        }

        if (mineShafts.Count > 0) barrier.position = mineShafts[mineShafts.Count - 1].transform.position + Vector3.down * configuration.mineShaft.mineShaftOffset;
    }

    /// <summary>
    /// The price depends on how many shafts exist. The first shaft is built at the barrier, and
    /// each later one is built one offset below the previous shaft.
    /// </summary>
    public void UnlockMineShaft()
    {
        double unlockPrice = _System.instance.GetMineShaftUnlockPrice(mineShafts.Count);

        if (unlockPrice > cash) return;

        Vector3 gatheringPoint = Vector3.zero;

        if (mineShafts.Count == 0)
        {
            gatheringPoint = barrier.position;
        }
        else
        {
            gatheringPoint = mineShafts[mineShafts.Count - 1].transform.position + Vector3.down * configuration.mineShaft.mineShaftOffset;
        }

        GameObject mineShaftObject = Instantiate(mineShaftPrefab, gatheringPoint, Quaternion.identity);
        // The debris is placed on the vertical axis at the new shaft's height, because x and z are
        // zeroed.
        Instantiate(debrisParticle, Vector3.up * gatheringPoint.y, Quaternion.identity);
        mineShafts.Add(mineShaftObject.GetComponent<_MineShaft>());

        // The shaft's working distance is the horizontal gap between its exploited and gathering
        // points.
        float distance = mineShafts[mineShafts.Count - 1].ExploitedPoint.x - mineShafts[mineShafts.Count - 1].GatheringPoint.x;
        // New shafts start at level 1, with the floor equal to the list index.
        _MineShaft.Properties properties = _System.instance.GetMineShaftProperties(distance, mineShafts.Count-1, 1, 1f);

        mineShafts[mineShafts.Count - 1].Property = properties;
        mineShafts[mineShafts.Count - 1].Initialize();

        // The elevator cable is resized for the new depth, which is the offset times the shaft
        // count.
        float offset = configuration.mineShaft.mineShaftOffset * mineShafts.Count;

        double performance = _System.instance.GetTotalPerformance(1, offset, elevator.Property.movementSpeed, elevator.Property.loadingSpeed, elevator.Property.load);

        elevator.UpdateCable(performance);

        Sound.instance.Play("Explosion");
        // Paid after the shaft is added, so the unlock button's next price uses the new count.
        SetCash(-unlockPrice);
        UpdateBarrierPosition();
    }

    private void CheckUnlockMineShaft()
    {
        double price = _System.instance.GetMineShaftUnlockPrice(mineShafts.Count);
        unlockButton.Interactable(cash >= price);
        unlockPriceText.text = Utilities.ConvertCash(price);
    }

    /// <summary>
    /// Checks a one-level upgrade for each shaft, with the boost taken off as a percentage. For
    /// example, a price of 1000 with upgradeCost 20 becomes 1000 - 10 * 20 = 800.
    /// </summary>
    public void CheckUpdateMineShaft()
    {
        double price = 0d;
        int maxLevel = 0;

        for (int i = 0; i < mineShafts.Count; i++)
        {
            maxLevel = _System.instance.GetMaxUpgradeLevel(cash, mineShafts[i].Property.level, mineShafts[i].Boosts.upgradeCost, Position.MineShaft, mineShafts[i].Property.floor);
            price = _System.instance.GetUpgradePrice(mineShafts[i].Property.level, 1, Position.MineShaft,mineShafts[i].Property.floor);
            price -= (price / 100d) * mineShafts[i].Boosts.upgradeCost;
            mineShafts[i].CanUpgrade(price <= cash, maxLevel);
        }

        // Keeps an open shaft popup in step with the new cash.
        if (mineShaftPropertyDisplay && targetMineShaft != null) MineShaftPropertiesDisplay(targetMineShaft);
    }

    public void CheckUpdateElevator()
    {
        int maxLevel = _System.instance.GetMaxUpgradeLevel(cash, elevator.Property.level, elevator.Boosts.upgradeCost, Position.Elevator,0);
        double price = _System.instance.GetUpgradePrice(elevator.Property.level, 1, Position.Elevator,0);
        price -= (price / 100d) * elevator.Boosts.upgradeCost;
        elevator.CanUpgrade(price <= cash, maxLevel);

        if(elevatorPropertyDisplay) ElevatorPropertiesDisplay();
    }

    public void CheckUpdateWarehouse()
    {
        int maxLevel = _System.instance.GetMaxUpgradeLevel(cash, warehouse.Property.level, warehouse.Boosts.upgradeCost, Position.Warehouse,0);
        double price = _System.instance.GetUpgradePrice(warehouse.Property.level, 1, Position.Warehouse,0);
        price -= (price / 100d) * warehouse.Boosts.upgradeCost;
        warehouse.CanUpgrade(price <= cash, maxLevel);

        if(warehousePropertyDisplay) WarehousePropertiesDisplay();
    }

    public void CheckHireManager()
    {
        manager.UpdateHireManager(cash);
    }

    /// <summary>
    /// Redisplays after the step changes, so targetUpgradeStep, the price and the preview are
    /// recomputed.
    /// </summary>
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
    /// The charged price is not rounded, unlike the displayed one, so it can differ from the label
    /// by up to half a unit.
    /// </summary>
    public void UpgradeElevator()
    {
        double price = _System.instance.GetUpgradePrice(elevator.Property.level,targetUpgradeStep, Position.Elevator,0);
        price -= (price / 100d) * elevator.Boosts.upgradeCost;

        if (cash < price) return;

        // The new properties are for the current level plus the step, at the current elevator
        // depth.
        elevator.Upgrade(_System.instance.GetElevatorProperties(configuration.mineShaft.mineShaftOffset * mineShafts.Count, elevator.Property.level + targetUpgradeStep));
        // Paid after Upgrade, so the checks in SetCash see the new level.
        SetCash(-price);
        ElevatorPropertiesDisplay();
        UpdateIdleCash();
        Sound.instance.Play("Upgrade");
    }

    public void UpgradeMineShaft()
    {
        double price = _System.instance.GetUpgradePrice(targetMineShaft.Property.level,targetUpgradeStep, Position.MineShaft, targetMineShaft.Property.floor);
        price -= (price/100d) * targetMineShaft.Boosts.upgradeCost;

        if (cash < price) return;

        targetMineShaft.Upgrade(_System.instance.GetMineShaftProperties(targetMineShaft.Distance, targetMineShaft.Property.floor, targetMineShaft.Property.level + targetUpgradeStep,1f));
        SetCash(-price);
        MineShaftPropertiesDisplay(targetMineShaft);
        UpdateIdleCash();
        Sound.instance.Play("Upgrade");

        // Counts a shaft only on the upgrade that lands exactly on max level.
        if (targetMineShaft.Property.level == configuration.mineShaft.maxLevel)
        {
            currentUnlocked++;
            graphic.ConditionDisplay(currentUnlocked, unlockCondition);

            if (currentUnlocked == unlockCondition) MissionComplete();
        }
    }

    /// <summary>
    /// The flag is set first, so SetCash ignores any later change. The quest bonuses go into saved
    /// cash, the mission is marked complete and the data is saved before the popup shows.
    /// </summary>
    private void MissionComplete()
    {
        missionComplete = true;

        data.cash += data.quest.cashBonus;
        data.superCash += data.quest.superCashBonus;
        data.quest.lastMissionTime = data.quest.currentMissionTime;
        data.quest.currentMissionTime = string.Empty;
        data.quest.missionState = MissionState.Complete;

        Database.instance.SetData(data);
        CloseMineShaftPopup();
        graphic.CompleteDisplay(data.quest.cashBonus,data.quest.superCashBonus,true);
        graphic.ShowPopup(true, _Graphic.Dialog.Complete);
    }

    public void DoubleReward()
    {
        if (MyAdvertisement.instance.IsReady())
        {
            // On success the bonuses are added a second time and shown doubled, then saved. On
            // failure, or when no ad is ready, a notification is shown instead.
            MyAdvertisement.instance.ShowReward(() => {

                data.cash += data.quest.cashBonus;
                data.superCash += data.quest.superCashBonus;
                graphic.CompleteDisplay(data.quest.cashBonus*2d, data.quest.superCashBonus*2, false);
                Database.instance.SetData(data);
                Tracking.instance.AdsRevenue("DoubleMissionReward");
            },
            () => {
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

    /// <summary>
    /// Back to the main mine through Splash, from the complete popup or from the exit dialog.
    /// </summary>
    public void Claim()
    {
        // Leaving before the mission is complete gives it up: the quest goes back on offer, so
        // Splash opens the main mine rather than this mission again. Mission progress is never
        // saved, so a later try starts from the start cash.
        if (!missionComplete)
        {
            data.quest.currentMissionTime = string.Empty;
            data.quest.missionState = MissionState.Available;
            Database.instance.SetData(data);
        }

        SceneManager.LoadScene("Splash");
    }

    public void ExitPopupDisplay(bool value)
    {
        graphic.ShowPopup(value, _Graphic.Dialog.Exit);
    }

    public void UpgradeWarehouse()
    {
        double price = _System.instance.GetUpgradePrice(warehouse.Property.level, targetUpgradeStep, Position.Warehouse, 0);
        price -= (price / 100d) * warehouse.Boosts.upgradeCost;

        if (cash < price) return;

        warehouse.Upgrade(_System.instance.GetWarehouseProperties(warehouse.Distance, warehouse.Property.level + targetUpgradeStep));
        SetCash(-price);
        WarehousePropertiesDisplay();
        UpdateIdleCash();
        Sound.instance.Play("Upgrade");
    }

    /// <summary>
    /// Chooses the step and clamps it to between 1 and maxLevel minus one. For example, with
    /// maxLevel 200 the step is at most 199. The price is rounded, and the preview shows level plus
    /// step, or the current properties again at max level.
    /// </summary>
    public void WarehousePropertiesDisplay()
    {
        warehousePropertyDisplay = true;

        if (upgradeWarehouseStep != 1 && upgradeWarehouseStep != 10 && upgradeWarehouseStep != 50)
        {
            targetUpgradeStep = _System.instance.GetMaxUpgradeLevel(cash, warehouse.Property.level, warehouse.Boosts.upgradeCost, Position.Warehouse, 0);
        }
        else
        {
            targetUpgradeStep = upgradeWarehouseStep;
        }

        targetUpgradeStep = Mathf.Clamp(targetUpgradeStep, 1, configuration.warehouse.maxLevel - 1);

        double upgradePrice = _System.instance.GetUpgradePrice(warehouse.Property.level, targetUpgradeStep, Position.Warehouse, 0);
        upgradePrice -= (upgradePrice / 100d) * warehouse.Boosts.upgradeCost;
        upgradePrice = Math.Round(upgradePrice);

        _Warehouse.Properties after = _System.instance.GetWarehouseProperties(warehouse.Distance, warehouse.Property.level + targetUpgradeStep);

        graphic.LevelDisplay(warehouse.Property.level, Position.Warehouse);
        graphic.NextBoostAtLevelDisplay(_System.instance.GetNextBoostAtLevel(warehouse.Property.level, Position.Warehouse), warehouse.Property.level, configuration.warehouse.maxLevel, Position.Warehouse);
        graphic.LevelSlideDisplay(warehouse.Property.level, _System.instance.GetNextBoostAtLevel(warehouse.Property.level, Position.Warehouse), _System.instance.GetLastBoostAtLevel(warehouse.Property.level, Position.Warehouse), targetUpgradeStep, Position.Warehouse);
        graphic.WarehousePropertiesDisplay(warehouse.Property,warehouse.Property.level == configuration.warehouse.maxLevel?warehouse.Property: after);
        graphic.UpgradePriceDisplay(Utilities.ConvertCash(upgradePrice), Position.Warehouse);
        graphic.UpgradeLevelDisplay(targetUpgradeStep, Position.Warehouse);
        // The button needs enough cash and must not pass max level. For example, level 195 with
        // step 10 reaches 205, which is over 200, so it stays disabled.
        graphic.UpgradeButtonDisplay(upgradePrice <= cash && !(warehouse.Property.level + targetUpgradeStep > configuration.warehouse.maxLevel), Position.Warehouse);

        if (warehouse.Property.level == configuration.warehouse.maxLevel) graphic.MaxLevel(Position.Warehouse);

        // Shown again on each refresh from SetCash, so a refresh keeps the popup open.
        graphic.ShowPopup(true, _Graphic.Dialog.Warehouse);
    }

    public void ElevatorPropertiesDisplay()
    {
        elevatorPropertyDisplay = true;

        if (upgradeElevatorStep != 1 && upgradeElevatorStep != 10 && upgradeElevatorStep != 50)
        {
            targetUpgradeStep = _System.instance.GetMaxUpgradeLevel(cash, elevator.Property.level, elevator.Boosts.upgradeCost, Position.Elevator,0);
        }
        else
        {
            targetUpgradeStep = upgradeElevatorStep;
        }

        targetUpgradeStep = Mathf.Clamp(targetUpgradeStep, 1, configuration.elevator.maxLevel - 1);

        double upgradePrice = _System.instance.GetUpgradePrice(elevator.Property.level, targetUpgradeStep, Position.Elevator, 0);
        upgradePrice -= (upgradePrice / 100d) * elevator.Boosts.upgradeCost;
        upgradePrice = Math.Round(upgradePrice);

        // Previewed at the current depth, the offset times the shaft count, as UpgradeElevator
        // uses.
        _Elevator.Properties after = _System.instance.GetElevatorProperties(configuration.mineShaft.mineShaftOffset * mineShafts.Count, elevator.Property.level + targetUpgradeStep);

        graphic.LevelDisplay(elevator.Property.level, Position.Elevator);
        graphic.NextBoostAtLevelDisplay(_System.instance.GetNextBoostAtLevel(elevator.Property.level, Position.Elevator), elevator.Property.level,configuration.elevator.maxLevel, Position.Elevator);
        graphic.LevelSlideDisplay(elevator.Property.level, _System.instance.GetNextBoostAtLevel(elevator.Property.level, Position.Elevator), _System.instance.GetLastBoostAtLevel(elevator.Property.level, Position.Elevator), targetUpgradeStep, Position.Elevator);
        graphic.ElevatorPropertiesDisplay(elevator.Property, elevator.Property.level == configuration.elevator.maxLevel ? elevator.Property : after);
        graphic.UpgradePriceDisplay(Utilities.ConvertCash(upgradePrice), Position.Elevator);
        graphic.UpgradeLevelDisplay(targetUpgradeStep, Position.Elevator);
        graphic.UpgradeButtonDisplay(upgradePrice <= cash && !(elevator.Property.level + targetUpgradeStep > configuration.elevator.maxLevel), Position.Elevator);

        if (elevator.Property.level == configuration.elevator.maxLevel) graphic.MaxLevel(Position.Elevator);

        graphic.ShowPopup(true, _Graphic.Dialog.Elevator);
    }

    public void MineShaftPropertiesDisplay(_MineShaft mineShaft)
    {
        mineShaftPropertyDisplay = true;
        // Recorded so that UpgradeMineShaft, step changes and SetCash refreshes all act on this
        // shaft.
        targetMineShaft = mineShaft;

        if (upgradeMineShaftStep != 1 && upgradeMineShaftStep != 10 && upgradeMineShaftStep != 50)
        {
            targetUpgradeStep = _System.instance.GetMaxUpgradeLevel(cash, mineShaft.Property.level, targetMineShaft.Boosts.upgradeCost, Position.MineShaft, mineShaft.Property.floor);
        }
        else
        {
            targetUpgradeStep = upgradeMineShaftStep;
        }

        targetUpgradeStep = Mathf.Clamp(targetUpgradeStep, 1, configuration.mineShaft.maxLevel - 1);

        double upgradePrice = _System.instance.GetUpgradePrice(mineShaft.Property.level, targetUpgradeStep, Position.MineShaft, mineShaft.Property.floor);
        upgradePrice -= (upgradePrice / 100d) * mineShaft.Boosts.upgradeCost;
        upgradePrice = Math.Round(upgradePrice);

        // Previewed with the shaft's own distance and floor, so each floor prices and scales on
        // its own.
        _MineShaft.Properties after = _System.instance.GetMineShaftProperties(mineShaft.Distance, mineShaft.Property.floor, mineShaft.Property.level + targetUpgradeStep,1f);

        graphic.LevelDisplay(mineShaft.Property.level, Position.MineShaft);
        graphic.NextBoostAtLevelDisplay(_System.instance.GetNextBoostAtLevel(mineShaft.Property.level, Position.MineShaft), mineShaft.Property.level, configuration.mineShaft.maxLevel, Position.MineShaft);
        graphic.LevelSlideDisplay(mineShaft.Property.level, _System.instance.GetNextBoostAtLevel(mineShaft.Property.level, Position.MineShaft), _System.instance.GetLastBoostAtLevel(mineShaft.Property.level, Position.MineShaft), targetUpgradeStep, Position.MineShaft);
        graphic.MineShaftPropertiesDisplay(mineShaft.Property, mineShaft.Property.level == configuration.mineShaft.maxLevel ? mineShaft.Property : after);
        graphic.UpgradePriceDisplay(Utilities.ConvertCash(upgradePrice), Position.MineShaft);
        graphic.UpgradeLevelDisplay(targetUpgradeStep, Position.MineShaft);
        graphic.UpgradeButtonDisplay(upgradePrice <= cash && !(mineShaft.Property.level + targetUpgradeStep > configuration.mineShaft.maxLevel), Position.MineShaft);

        if (mineShaft.Property.level == configuration.mineShaft.maxLevel) graphic.MaxLevel(Position.MineShaft);

        graphic.ShowPopup(true, _Graphic.Dialog.MineShaft);
    }

    public void SettingDisplay()
    {
        graphic.ShowPopup(true, _Graphic.Dialog.Setting);
    }

    public void CloseSettingPopup()
    {
        graphic.ShowPopup(false, _Graphic.Dialog.Setting);
    }

    /// <summary>
    /// Clearing the flag stops SetCash from reopening this popup on the next cash change.
    /// </summary>
    public void CloseElevatorPopup()
    {
        elevatorPropertyDisplay = false;
        graphic.ShowPopup(false, _Graphic.Dialog.Elevator);
    }

    public void CloseMineShaftPopup()
    {
        targetMineShaft = null;
        mineShaftPropertyDisplay = false;
        graphic.ShowPopup(false, _Graphic.Dialog.MineShaft);
    }

    public void CloseWarehousePopup()
    {
        warehousePropertyDisplay = false;
        graphic.ShowPopup(false, _Graphic.Dialog.Warehouse);
    }

    /// <summary>
    /// Closes every dialog, including the manager dialogs, and clears all three popup flags and the
    /// target shaft.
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
        graphic.ShowPopup(false, _Graphic.Dialog.Boost);
    }
}
