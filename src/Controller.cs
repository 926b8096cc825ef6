/*
 * Runs one mine scene of an idle game. On Start it reads the saved Database.Data and builds
 * shafts, elevator, warehouse, fences, managers and boosts from the target mine's record, then
 * works out idle cash and any offline reward. Cash and super cash live here, and SetCash is the
 * hub: after each call it re-checks what can be upgraded, unlocked or hired, and refreshes any
 * open property popup. Upgrade and unlock actions get prices and new properties from Model, apply
 * them, charge cash and recompute idle cash. SaveData copies live component state back into data,
 * and pause, quit and scene changes then hand that to Database before another scene loads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;

public class Controller : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake to this scene's controller; a static handle other scripts can use to reach
    /// it.
    /// </summary>
    public static Controller instance = null;

    /// <summary>
    /// cash is the live balance, changed through SetCash; idleCash is the idle income rate set by
    /// UpdateIdleCash; offlineCash is the pending reward from UpdateOfflineCash, cleared by
    /// CollectIdleCash.
    /// </summary>
    private double cash, idleCash, offlineCash;
    private float activeTime;
    /// <summary>
    /// superCash is the premium balance, changed through SetSuperCash; offlineCashFactor is 1
    /// normally, 2 after a rewarded ad, and is reset to 1 on collect.
    /// </summary>
    private int superCash, offlineCashFactor = 1;
    /// <summary>
    /// Per-building step picked in its popup: 1, 10 or 50 are used as given, and any other value
    /// means as many levels as cash affords. targetUpgradeStep is the step the last opened popup
    /// resolved to, and the Upgrade methods use it, so a popup must be shown before its upgrade
    /// runs.
    /// </summary>
    private int upgradeElevatorStep = 1, upgradeMineShaftStep = 1, upgradeWarehouseStep = 1,
        targetUpgradeStep, lastOfflineDuration;
    /// <summary>
    /// started lets OnApplicationPause run its resume work only after Start; the three display
    /// flags mark which upgrade popup is open so the CheckUpdate methods re-render it after cash
    /// changes.
    /// </summary>
    private bool started, elevatorPropertyDisplay, warehousePropertyDisplay, mineShaftPropertyDisplay;
    private Mineral mineral;
    /// <summary>
    /// Mine entries are edited by copying data.mine[targetMine] into a local, changing it and
    /// storing it back; keep that pattern when touching mine fields.
    /// </summary>
    private Database.Data data;
    /// <summary>
    /// Shaft whose popup is open; set by MineShaftPropertyDisplay and cleared by
    /// CloseMineShaftPopup, and UpgradeMineShaft and SetUpgradeMineShaftStep act on it.
    /// </summary>
    private MineShaft targetMineShaft;
    private List<ItemBoost> itemBoost;
    /// <summary>
    /// Live shaft components in floor order; entry i matches data.mine[targetMine].mineShaft[i],
    /// which SaveData relies on when copying properties back by index.
    /// </summary>
    private List<MineShaft> mineShafts;

    [SerializeField]
    private Shop shop;
    [SerializeField]
    private Model model;
    [SerializeField]
    private Sound sound;
    [SerializeField]
    private Boost boost;
    [SerializeField]
    private Gacha gacha;
    [SerializeField]
    private Rating rating;
    [SerializeField]
    private Setting setting;
    [SerializeField]
    private Graphic graphic;
    [SerializeField]
    private Manager manager;
    [SerializeField]
    private WorldMap worldMap;
    [SerializeField]
    private Elevator elevator;
    [SerializeField]
    private Warehouse warehouse;
    [SerializeField]
    private Inventory inventory;
    [SerializeField]
    private DailyGifts dailyGifts;
    [SerializeField]
    private Environment environment;
    [SerializeField]
    private CollectItem collectCash;
    [SerializeField]
    private DailyMission dailyMission;
    [SerializeField]
    private SkillBuilder skillBuilder;
    [SerializeField]
    private EventController events;
    [SerializeField]
    private Collectible collectible;
    [SerializeField]
    private PigletGift pigGift;
    [SerializeField]
    private PopupShow popupShow;
    [SerializeField]
    private Recollect recollect;
    [SerializeField]
    private Transform barrier;
    [SerializeField]
    private GUIButton unlockButton;
    [SerializeField]
    private GameObject debrisParticle;
    [SerializeField]
    private GameObject mineShaftPrefab;
    [SerializeField]
    private TMPro.TextMeshPro unlockSuperCash;
    [SerializeField]
    private TMPro.TextMeshPro unlockPriceLabel;
    [SerializeField]
    private SCBonus superCashBonus;
    /// <summary>
    /// Fences in unlock order: the current one is index = fenceIndex / barrierUnlockStep - 1, so
    /// with step 5 and fenceIndex 10 the index is 1.
    /// </summary>
    [SerializeField]
    private Fence[] fenceGroup;
    [SerializeField]
    private GameObject[] moreGameIcon, moreGameBanner;

    private void Awake()
    {
        instance = this;
        // Set before any Start, because MineralMine and MineralSpark read it in theirs.
        mineral = (Mineral)Database.instance.GetData.targetMine;
    }

    /// <summary>
    /// Load order matters: LoadMineFirstTime must create the mine record before anything indexes
    /// data.mine[targetMine], and LoadMineShaft must fill mineShafts before elevator, warehouse,
    /// managers, fence and mission read it.
    /// </summary>
    private void Start()
    {
        // Set first, so a pause and resume from here on runs the resume branch.
        started = true;
        data = Database.instance.GetData;

        // pigGift is switched on in UnlockMineShaft once three shafts exist, so earlier saves skip
        // this setup.
        if (data.pigGift)
            pigGift.Initialize();

        LoadMineFirstTime();
        LoadSkillBuilder();
        LoadCollectible();
        LoadDailyGifts();

        LoadMineShaft();

        LoadElevator();
        LoadWarehouse();
        LoadInventory();
        LoadManager();
        LoadFence();
        LoadDailyMission();

        // Runs after the loads because SetCash's checks read elevator, warehouse, shaft and fence
        // properties.
        Initialize();

        LoadBoost();
    }

    private void Initialize()
    {
        // cash and superCash start at 0 in a fresh scene, so these additive calls load the saved
        // balances; SetCash also runs every affordability check once.
        SetCash(data.cash);
        SetSuperCash(data.superCash);

        // The offline reward multiplies idleCash, so idle cash must be refreshed first.
        UpdateIdleCash();
        UpdateOfflineCash();
    }

    private void LoadMineFirstTime()
    {
        // Only a save with no mine records gets the configured starting cash and the defaults from
        // data.Initialize.
        if (data.mine.Count > 0)
            return;

        data.cash = setting.configuration.startedCash;
        data.Initialize();
    }

    private void LoadMineShaft()
    {
        mineShafts = new List<MineShaft>();

        GameObject shaftGameObject = null;
        Vector3 position = Vector3.zero;

        for (int i = 0; i < data.mine[data.targetMine].mineShaft.Count; i++)
        {
            // Shafts stack downward from the barrier's start: shaft i sits mineShaftOffset * i
            // below it, so offset 3 puts shaft 2 six units down.
            position = barrier.position + Vector3.down * (setting.mineShaft.mineShaftOffset * i);
            shaftGameObject = Instantiate(mineShaftPrefab, position, Quaternion.identity);

            mineShafts.Add(shaftGameObject.GetComponent<MineShaft>());
            // Saved properties are set before Initialize(this), which hands the shaft this
            // controller.
            mineShafts[i].Property = data.mine[data.targetMine].mineShaft[i];
            mineShafts[i].Initialize(this);
        }

        // With all shafts placed, moves the barrier under the last one or hides it.
        UpdateBarrier();
    }

    private void LoadElevator()
    {
        // A mine with no shafts yet gets a fresh elevator from Model with level 1 and step 0, the
        // argument order UpgradeElevator uses, instead of its saved record.
        if (mineShafts.Count != 0)
            elevator.Property = data.mine[data.targetMine].elevator;
        else
            elevator.Property = model.GetElevatorProperty(setting.mineShaft.mineShaftOffset, 1, 0);

        elevator.MineShafts = mineShafts;
        elevator.Initialize(setting.mineShaft.mineShaftOffset);
    }

    private void LoadEnvironment()
    {
    }

    private void LoadWarehouse()
    {
        if (mineShafts.Count == 0)
        {
            // Horizontal span from exploited point to gathering point feeds Model's warehouse
            // figures.
            float distance = warehouse.GatheringPoint.x - warehouse.ExploitedPoint.x;
            warehouse.Property = model.GetWarehouseProperty(distance, 1, 0);
        }
        else
            warehouse.Property = data.mine[data.targetMine].warehouse;

        warehouse.Initialize();
    }

    private void LoadFence()
    {
        // A fenceIndex of 0 means unset, so the first fence is placed at barrierUnlockStep shafts
        // and written back to the record.
        if (data.mine[data.targetMine].fenceIndex == 0)
        {
            Database.Mine mine = data.mine[data.targetMine];
            mine.fenceIndex = setting.mineShaft.barrierUnlockStep;
            data.mine[data.targetMine] = mine;
        }

        // No fence is reached until that many shafts exist.
        if (mineShafts.Count < setting.mineShaft.barrierUnlockStep)
            return;

        // E.g. fenceIndex 10 with step 5 gives index 10 / 5 - 1 = 1.
        int index = data.mine[data.targetMine].fenceIndex / setting.mineShaft.barrierUnlockStep - 1;

        // Fences before the current one are already broken and get hidden; the current one is set
        // up only when the shaft count equals its fenceIndex, meaning the player stands at it.
        for (int i = 0; i < fenceGroup.Length; i++)
        {
            if (index == i)
            {
                if (mineShafts.Count == data.mine[data.targetMine].fenceIndex)
                {
                    // A saved fence that is not locked needs no setup, and returning here also
                    // ends the loop.
                    if (!data.mine[data.targetMine].fence.locked)
                        return;

                    Fence.Properties prop = data.mine[data.targetMine].fence;

                    // An unlock timer that was running when the app closed keeps running offline:
                    // elapsed offline time comes off remaining, floored at 0.
                    if (data.mine[data.targetMine].fence.process && !data.mine[data.targetMine].fence.unlock)
                    {
                        prop.remaining -= Utilities.GetOfflineTime(data.mine[data.targetMine].offline);

                        if (prop.remaining < 0)
                            prop.remaining = 0;
                    }

                    fenceGroup[i].Property = prop;
                    fenceGroup[i].Initialize(this);
                }
            }
            else if (index > i)
                fenceGroup[i].gameObject.SetActive(false);
        }
    }

    private void LoadInventory()
    {
        // When the shared list is null it is built once from every mine's itemList in mine order;
        // once set, the per-mine lists are not read here.
        if (data.itemList == null)
        {
            data.itemList = new List<Item>();

            for (int i = 0; i < data.mine.Count; i++)
                if (data.mine[i].itemList.Count > 0)
                    for (int j = 0; j < data.mine[i].itemList.Count; j++)
                        data.itemList.Add(data.mine[i].itemList[j]);
        }

        inventory.Items = data.itemList;
    }

    private void LoadManager()
    {
        // A prestige reset drops the mine's managers in Database.Mine.Initialize, so the managers
        // found here were hired since and stay.
        manager.Profiles = data.mine[data.targetMine].profile;

        // Created on first use so manager.Cards is never handed a null list.
        if (data.cards == null)
            data.cards = new List<ManagerCard>();

        manager.Cards = data.cards;

        Profile profile = null;

        // Only assigned profiles are placed, and each gets a skillAction closure that fires its
        // building's ManagerSkill(false).
        for(int i = 0; i < data.mine[data.targetMine].profile.Count; i++)
        {
            if (!data.mine[data.targetMine].profile[i].assign)
                continue;

            if (data.mine[data.targetMine].profile[i].position == Position.MineShaft)
            {
                profile = data.mine[data.targetMine].profile[i];
                // profile is declared outside the loop and reused, so a closure reading
                // profile.floor would see the last profile assigned; copying floor to a
                // per-iteration local pins this one.
                int floor = profile.floor;
                profile.skillAction = () =>
                {
                    mineShafts[floor].ManagerSkill(false);
                };
                // The profile's floor must be a valid index into mineShafts.
                mineShafts[data.mine[data.targetMine].profile[i].floor].Profiles = profile;
                mineShafts[data.mine[data.targetMine].profile[i].floor].ManagerAssign();
            }
            
            if(data.mine[data.targetMine].profile[i].position == Position.Elevator)
            {
                profile = data.mine[data.targetMine].profile[i];
                profile.skillAction = () =>
                {
                    elevator.ManagerSkill(false);
                };
                elevator.Profiles = data.mine[data.targetMine].profile[i];
                elevator.ManagerAssign();
            }

            if (data.mine[data.targetMine].profile[i].position == Position.Warehouse)
            {
                profile = data.mine[data.targetMine].profile[i];
                profile.skillAction = () =>
                {
                    warehouse.ManagerSkill(false);
                };

                warehouse.Profiles = data.mine[data.targetMine].profile[i];
                warehouse.ManagerAssign();
            }
        }
    }

    private void LoadBoost()
    {
        // Offline time is taken off the ad boost and each item boost, each floored at 0: 300 left
        // and 500 offline gives 0.
        int offTime = Utilities.GetOfflineTime(data.mine[data.targetMine].offline);
        int boostRemaining = data.mine[data.targetMine].adsBoostRemaining;

        boostRemaining -= offTime;

        if (boostRemaining < 0)
            boostRemaining = 0;

        boost.AdsBoostRemaining = boostRemaining;

        itemBoost = data.mine[data.targetMine].itemBoost;
        for(int i = 0; i < itemBoost.Count; i++)
        {
            itemBoost[i].boostRemaining -= offTime;

            if (itemBoost[i].boostRemaining < 0)
                itemBoost[i].boostRemaining = 0;
        }

        // Item boosts that ran out are removed before the list goes to Boost.
        itemBoost.RemoveAll(target => target.boostRemaining == 0);

        boost.ItemBoosts = itemBoost;

        boost.ForeverBoost = data.foreverBoost;
        boost.IdleCashBoost = data.idleCashBoost;
        boost.Initialize(setting.boost.duration, setting.boost.maxDuration, setting.boost.effective);
    }

    private void LoadDailyGifts()
    {
        dailyGifts.DailyGift = data.dailyGifts;

        // An empty lastGift becomes the text of a default DateTime, so Convert.ToDateTime below
        // always gets a parsable string in the same culture it was written in.
        if (data.lastGift == String.Empty)
            data.lastGift = new DateTime().ToString();

        dailyGifts.LastGift = Convert.ToDateTime(data.lastGift);
        dailyGifts.Initialize();
    }

    private void LoadDailyMission()
    {
        // Missions switch on for good once the mine has more than 5 shafts, and the flag is saved
        // to Database at once; UnlockFence can also switch them on.
        if (mineShafts.Count > 5 && !data.mission)
        {
            data.mission = true;
            Database.instance.SetData(data);
        }

        if (!data.mission)
            return;

        dailyMission.Property = data.quest;
        dailyMission.Initialize();
    }

    private void LoadSkillBuilder()
    {
        skillBuilder.Property = data.skill;
        skillBuilder.Initialize();
    }

    private void LoadCollectible()
    {
        // A null minerUnlockSkin marks collectible data that was never initialized.
        if (data.collectible.minerUnlockSkin == null)
            data.collectible.Initialize();

        collectible.Property = data.collectible;
        collectible.Initialize();
    }

    public void UpdateIdleCash()
    {
        // Idle income exists only when both elevator and warehouse have managers. It is then the
        // chain's bottleneck: managed shafts' summed extraction, capped by elevator and warehouse
        // transport, scaled by idleCashRate percent and rounded. Extraction 500, elevator 300,
        // warehouse 400, rate 10 gives 300 / 100 * 10 = 30.
        if(elevator.Profiles != null && warehouse.Profiles != null)
        {
            double totalExtraction = 0;
            for (int i = 0; i < mineShafts.Count; i++)
            {
                // Shafts without a manager add nothing to idle income.
                if (mineShafts[i].Profiles == null)
                    continue;

                totalExtraction += mineShafts[i].Property.totalExtraction;
            }

            double totalPerformance = totalExtraction;

            if (totalPerformance > elevator.Property.totalTransportation)
                totalPerformance = elevator.Property.totalTransportation;

            if (totalPerformance > warehouse.Property.totalTransportation)
                totalPerformance = warehouse.Property.totalTransportation;

            idleCash = Math.Round((totalPerformance / 100) * setting.configuration.idleCashRate);
        }
        else
            idleCash = 0;

        // The super-cash unlock price depends on idleCash, so its label is refreshed here and
        // shown only while idleCash is positive.
        if (idleCash > 0)
            unlockSuperCash.text = model.GetMineShaftPriceWithSuperCash(mineShafts.Count, idleCash).ToString();

        unlockSuperCash.transform.parent.gameObject.SetActive(idleCash > 0);

        graphic.IdleCashDisplay(idleCash);
    }

    private void UpdateBarrier()
    {
        // At maxFloor no more shafts can be added, so the barrier is hidden.
        if(mineShafts.Count == setting.mineShaft.maxFloor)
        {
            barrier.gameObject.SetActive(false);
            return;
        }

        // At a multiple of barrierUnlockStep a fence blocks the way. With step 5, at 5 shafts and
        // fenceIndex 5 the barrier hides; after UnlockFence raises fenceIndex to 10 it shows
        // again.
        if (mineShafts.Count % setting.mineShaft.barrierUnlockStep == 0 && mineShafts.Count > 0)
        {
            if (data.mine[data.targetMine].fenceIndex == mineShafts.Count)
            {
                barrier.gameObject.SetActive(false);
                return;
            }

            if (!barrier.gameObject.activeInHierarchy)
                barrier.gameObject.SetActive(true);
        }

        // The barrier moves one offset below the last shaft; with no shafts it keeps its place,
        // which UnlockMineShaft uses for the first shaft.
        if(mineShafts.Count > 0)
            barrier.position = mineShafts[mineShafts.Count - 1].transform.position + Vector3.down * setting.mineShaft.mineShaftOffset;

        double unlockPrice = model.GetMineShaftPriceWithCash(mineShafts.Count);

        // The unlock button is enabled only when cash covers the price for the next shaft.
        unlockButton.Interactable(cash >= unlockPrice);
        unlockPriceLabel.text = Utilities.ConvertCash(unlockPrice);
    }

    public void UnlockFence()
    {
        Database.Mine mine = data.mine[data.targetMine];
        // Pushes the next fence one step further, so with step 5 fenceIndex goes from 5 to 10.
        mine.fenceIndex += setting.mineShaft.barrierUnlockStep;
        data.mine[data.targetMine] = mine;

        // The fence broken is picked from the shaft count, the same way CheckUnlockFence picks the
        // one it enables.
        int index = mineShafts.Count / setting.mineShaft.barrierUnlockStep - 1;

        Instantiate(debrisParticle, fenceGroup[index].transform.position, Quaternion.identity);
        fenceGroup[index].gameObject.SetActive(false);
        // Runs after fenceIndex changed, so the barrier reappears below the last shaft.
        UpdateBarrier();

        // If missions were still off, this unlock switches them on, saves, pushes data to Database
        // and starts the mission panel.
        if (data.mission)
            return;

        data.mission = true;
        SaveData();

        Database.instance.SetData(data);
        dailyMission.Initialize();
    }

    private void UpdateFence()
    {
        // Called right after a shaft is added; past maxFloor there is no fence to prepare.
        if (mineShafts.Count == setting.mineShaft.maxFloor)
            return;

        // Only a count at a multiple of barrierUnlockStep reaches a fence.
        if (mineShafts.Count % setting.mineShaft.barrierUnlockStep != 0)
            return;

        int index = data.mine[data.targetMine].fenceIndex / setting.mineShaft.barrierUnlockStep - 1;

        // Gives the fence at fenceIndex fresh properties priced for this shaft count, then sets
        // its button from cash.
        fenceGroup[index].Property = model.GetFenceProperty(mineShafts.Count);
        fenceGroup[index].CanUnlock(fenceGroup[index].Property.cashPrice <= cash);
        fenceGroup[index].Initialize(this);
    }

    private void UpdateOfflineCash()
    {
        int max = setting.configuration.maxStorageTime;
        int offTime = Utilities.GetOfflineTime(data.mine[data.targetMine].offline);

        // Offline time is capped at maxStorageTime. Times of zero or under minStorageTime, or a mine
        // with no idle cash, give no reward and go straight to the event or offline popup flow.
        offTime = Mathf.Clamp(offTime, 0, max);

        // Kept for GetLastOfflineTime.
        lastOfflineDuration = offTime;

        if (offTime == 0 || offTime < setting.configuration.minStorageTime || idleCash == 0)
        {
            // A set completed flag on _Database's data is consumed once: cleared and saved, then
            // the event popup follows half a second later instead of the offline popup closing.
            if(_Database.instance.GetData.completed)
            {
                _Database.Data newData = _Database.instance.GetData;
                newData.completed = false;
                _Database.instance.SetData(newData);

                StartCoroutine(DelayToShowEventPopup());
            }
            else
                popupShow.CloseOfflinePopup();

            return;
        }

        // Item boost effects are summed, with 1 when there are none, then multiplied by
        // foreverBoost when nonzero and by the ad effect while an ad boost runs. Items 2 and 3,
        // foreverBoost 2 and ad effect 2 give (2 + 3) * 2 * 2 = 20.
        int totalBoost = 0;

        itemBoost = data.mine[data.targetMine].itemBoost;
        for (int i = 0; i < itemBoost.Count; i++)
            totalBoost += itemBoost[i].boostEffective;

        if (totalBoost == 0)
            totalBoost = 1;

        totalBoost *= (data.foreverBoost == 0 ? 1 : data.foreverBoost);

        if (data.mine[data.targetMine].adsBoostRemaining > 0)
            totalBoost *= setting.boost.effective;

        // idleCash 30, offTime 100, boost 20 and idleCashBoost 1 give 60000.
        offlineCash = idleCash * offTime * totalBoost * data.idleCashBoost;

        // A zero result, such as when idleCashBoost is 0, returns with no popup flow at all.
        if (offlineCash == 0)
            return;

        graphic.OfflineCashDisplay(offlineCash);
        graphic.OfflineTimeDisplay(offTime);

        // All other popups close first so the collect dialog stands alone.
        CloseAllPopup();
        graphic.ShowPopup(true, Graphic.Dialog.Collect);
    }

    /// <summary>
    /// Same boost math as UpdateOfflineCash, but over the full maxStorageTime, giving what a full
    /// storage would pay, formatted by ConvertCash.
    /// </summary>
    public string GetFullOfflineCash()
    {
        int totalBoost = 0;
        double fullOfflineCash = 0;

        itemBoost = data.mine[data.targetMine].itemBoost;
        for (int i = 0; i < itemBoost.Count; i++)
            totalBoost += itemBoost[i].boostEffective;

        if (totalBoost == 0)
            totalBoost = 1;

        totalBoost *= (data.foreverBoost == 0 ? 1 : data.foreverBoost);

        if (data.mine[data.targetMine].adsBoostRemaining > 0)
            totalBoost *= setting.boost.effective;

        fullOfflineCash = idleCash * setting.configuration.maxStorageTime * totalBoost * data.idleCashBoost;

        return Utilities.ConvertCash(fullOfflineCash);
    }

    public int GetLastOfflineTime()
    {
        return lastOfflineDuration;
    }

    private void CheckUnlockNewShaft()
    {
        double unlockPrice = model.GetMineShaftPriceWithCash(mineShafts.Count);

        unlockButton.Interactable(unlockPrice <= cash);
    }

    public void CheckUpdateMineShaft()
    {
        double upgradePrice = 0;
        int maxLevel = 0;
        for (int i = 0; i < mineShafts.Count; i++)
        {
            maxLevel = model.GetMaxUpgradeLevel(cash, mineShafts[i].Property.floor, mineShafts[i].Property.level, Position.MineShaft, mineShafts[i].Boosts.upgradeCost);

            upgradePrice = model.GetUpgradePrice(mineShafts[i].Property.floor, mineShafts[i].Property.level, 1, Position.MineShaft);
            upgradePrice -= (upgradePrice / 100) * mineShafts[i].Boosts.upgradeCost;

            mineShafts[i].CanUpgrade(upgradePrice <= cash, maxLevel);
        }

        if (mineShaftPropertyDisplay && targetMineShaft != null)
            MineShaftPropertyDisplay(targetMineShaft);
    }

    public void CheckUpdateElevator()
    {
        double upgradePrice = 0;
        int maxLevel = model.GetMaxUpgradeLevel(cash, 0, elevator.Property.level, Position.Elevator, elevator.Boosts.upgradeCost);

        upgradePrice = model.GetUpgradePrice(0, elevator.Property.level, 1, Position.Elevator);
        upgradePrice -= (upgradePrice / 100) * elevator.Boosts.upgradeCost;

        elevator.CanUpgrade(upgradePrice <= cash, maxLevel);

        if (elevatorPropertyDisplay)
            ElevatorPropertyDisplay();
    }

    public void CheckUpdateWarehouse()
    {
        double upgradePrice = 0;
        int maxLevel = model.GetMaxUpgradeLevel(cash, 0, warehouse.Property.level, Position.Warehouse, warehouse.Boosts.upgradeCost);

        upgradePrice = model.GetUpgradePrice(0, warehouse.Property.level, 1, Position.Warehouse);
        upgradePrice -= (upgradePrice / 100) * warehouse.Boosts.upgradeCost;

        warehouse.CanUpgrade(upgradePrice <= cash, maxLevel);

        if (warehousePropertyDisplay)
            WarehousePropertyDisplay();
    }

    private void CheckUnlockFence()
    {
        if (mineShafts.Count == setting.mineShaft.maxFloor)
            return;

        if (mineShafts.Count < setting.mineShaft.barrierUnlockStep)
            return;

        int index = mineShafts.Count / setting.mineShaft.barrierUnlockStep - 1; 

        if (fenceGroup[index].Property.process)
            return;

        fenceGroup[index].CanUnlock(fenceGroup[index].Property.cashPrice <= cash);
    }

    public void CheckHireManager()
    {
        double price = 0;

        if (manager.ElevatorManagerDisplay)
            price = model.GetManagerPrice(data.mine[data.targetMine].elevatorRecruitment, Position.Elevator);

        if (manager.MineShaftManagerDisplay)
            price = model.GetManagerPrice(data.mine[data.targetMine].mineShaftRecruitment, Position.MineShaft);

        if (manager.WarehouseManagerDisplay)
            price = model.GetManagerPrice(data.mine[data.targetMine].warehouseRecruitment, Position.Warehouse);

        manager.UpdateHireManager(price, price <= cash);
    }

    public void SetSuperCash(int value)
    {
        superCash += value;
        graphic.SuperCashDisplay(superCash);
    }

    #region - OFFLINE UPGRADE -

    public void DoubleIdleCashReward()
    {
        if (MyAdvertisement.instance.IsReady())
        {
            // The first callback runs after a rewarded ad pays out; the second, like an unready
            // ad, only shows a notice.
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

    private void DoubleIdleCash()
    {
        // Only the displayed figure doubles here; CollectIdleCash applies the factor when it pays.
        offlineCashFactor = 2;

        graphic.OfflineCashDisplay(offlineCash * offlineCashFactor);
        graphic.DoubleIdleCashRewardedDisplay();
    }

    public void CollectIdleCash()
    {
        // An undoubled reward goes to Recollect with a fresh offline time reading and the base
        // amount.
        if (offlineCashFactor == 1)
        {
            int offTime = Utilities.GetOfflineTime(data.mine[data.targetMine].offline);
            recollect.Initialize(offTime, offlineCash);
        }

        // Pays base times factor, then resets both, so a second collect pays nothing.
        collectCash.Collect(offlineCash * offlineCashFactor);
        offlineCash = 0;
        offlineCashFactor = 1;

        graphic.DoubleIdleCashRefreshDisplay();
        graphic.ShowPopup(false, Graphic.Dialog.Collect);
        Sound.instance.Play("Collect");

        if(_Database.instance.GetData.completed)
        {
            _Database.Data newData = _Database.instance.GetData;
            newData.completed = false;
            _Database.instance.SetData(newData);

            StartCoroutine(DelayToShowEventPopup());
        }
        else
            popupShow.CloseOfflinePopup();
    }

    /// <summary>
    /// Waits half a second before opening the event popup.
    /// </summary>
    IEnumerator DelayToShowEventPopup()
    {
        yield return new WaitForSeconds(.5f);
        events.EventPopupDisplay();
    }

    #endregion

    public double GetInstantCash()
    {
        return model.GetInstantCash(idleCash);
    }

    public double GetIdleCash()
    {
        return idleCash;
    }

    public Mineral GetMineral
    { get { return mineral; } }

    public Database.Data Data
    { set { data = value; } get { return data; } }

    public List<MineShaft> MineShafts
    { get { return mineShafts; } }

    public Profile GetManagerProfile(Profile oldProfile)
    {
        return model.GetManagerProfile(oldProfile);
    }

    public Profile GetManagerProfile(Experience experience, Position position, double price)
    {
        return model.GetManagerProfile(experience, position, price);
    }

    /// <summary>
    /// Each call raises the building's recruitment count in the mine record. Paid hires are priced
    /// from the count before the increment, charged through SetCash and given a profile at that
    /// price; with noJunior the hire is free and Model is asked again until the profile is not
    /// Junior.
    /// </summary>
    public Profile GetManagerProfile(Position position, bool noJunior = false)
    {
        int recruitment = 0;
        Database.Mine mine = data.mine[data.targetMine];

        switch (position)
        {
            case Position.Elevator:
                recruitment = data.mine[data.targetMine].elevatorRecruitment;
                mine.elevatorRecruitment += 1;
                data.mine[data.targetMine] = mine;
                break;
            case Position.MineShaft:
                recruitment = data.mine[data.targetMine].mineShaftRecruitment;
                mine.mineShaftRecruitment += 1;
                data.mine[data.targetMine] = mine;
                break;
            case Position.Warehouse:
                recruitment = data.mine[data.targetMine].warehouseRecruitment;
                mine.warehouseRecruitment += 1;
                data.mine[data.targetMine] = mine;
                break;
        }

        double price = 0;

        if (!noJunior)
        {
            price = model.GetManagerPrice(recruitment, position);

            SetCash(-price);
            return model.GetManagerProfile(position, price);
        }
        else
        {
            Profile profile = null;

            do
            {
                profile = model.GetManagerProfile(position, 0);
            }
            while (profile.experience == Experience.Junior);

            // The paid path refreshes the hire button through SetCash; the free path calls
            // CheckHireManager itself because the recruitment count still changed.
            CheckHireManager();
            return profile;
        }
    }

    /// <summary>
    /// Counts the hire like GetManagerProfile but charges nothing here and returns Model's
    /// president manager for the position.
    /// </summary>
    public Profile GetPresidentProfile(Position position)
    {
        int recruitment = 0;

        Database.Mine mine = data.mine[data.targetMine];

        switch (position)
        {
            case Position.Elevator:
                recruitment = data.mine[data.targetMine].elevatorRecruitment;

                mine.elevatorRecruitment += 1;
                data.mine[data.targetMine] = mine;
                break;
            case Position.MineShaft:
                recruitment = data.mine[data.targetMine].mineShaftRecruitment;

                mine.mineShaftRecruitment += 1;
                data.mine[data.targetMine] = mine;
                break;
            case Position.Warehouse:
                recruitment = data.mine[data.targetMine].warehouseRecruitment;

                mine.warehouseRecruitment += 1;
                data.mine[data.targetMine] = mine;
                break;
        }

        return model.GetPresidentManager(position);
    }

    public int GetSuperCash
    { get { return superCash; } }

    /// <summary>
    /// Spending passes a negative value. After the balance changes, the shaft, elevator and
    /// warehouse upgrades, new shaft, fence and hire buttons are all re-checked.
    /// </summary>
    public void SetCash(double value)
    {
        cash += value;

        graphic.CashDisplay(cash);

        CheckUpdateMineShaft();
        CheckUpdateElevator();
        CheckUpdateWarehouse();

        CheckUnlockNewShaft();

        CheckUnlockFence();
        CheckHireManager();
    }

    /// <summary>
    /// Doubles cash and sets superCash to 5000 directly, without SetCash, so buttons are not
    /// re-checked until the next SetCash call.
    /// </summary>
    public void Cheat()
    {
        cash += cash;
        superCash = 5000;

        graphic.CashDisplay(cash);
        graphic.SuperCashDisplay(superCash);
    }

    /// <summary>
    /// Stores the chosen step and re-renders the popup, which resolves it into targetUpgradeStep.
    /// </summary>
    public void SetUpgradeElevatorStep(int step)
    {
        upgradeElevatorStep = step;
        graphic.UpgradeStepDisplay(step, Position.Elevator);
        ElevatorPropertyDisplay();
    }

    public void SetUpgradeMineShaftStep(int step)
    {
        upgradeMineShaftStep = step;
        graphic.UpgradeStepDisplay(step, Position.MineShaft);
        // MineShaftPropertyDisplay reads targetMineShaft, so this needs an open shaft popup.
        MineShaftPropertyDisplay(targetMineShaft);
    }

    public void SetUpgradeWarehouseStep(int step)
    {
        upgradeWarehouseStep = step;
        graphic.UpgradeStepDisplay(step, Position.Warehouse);
        WarehousePropertyDisplay();
    }

    public void UnlockMineShaftWithSuperCash()
    {
        // Super-cash price depends on shaft count and idleCash; a short balance stops here with a
        // notice before any confirmation.
        int newMineShaftCost = model.GetMineShaftPriceWithSuperCash(mineShafts.Count, idleCash);

        if (newMineShaftCost > superCash)
        {
            Notify.instance.ShowNotification("Not enough cash.");
            Sound.instance.Play("Notification");

            return;
        }

        Confirm.instance.ShowConfirm(() =>
        {
            // The shaft is added first so UpdateFence, UpdateBarrier and Tracking see the new
            // count; the cost is the one captured before confirming.
            UnlockMineShaft();
            UpdateFence();

            SetSuperCash(-newMineShaftCost);
            UpdateIdleCash();
            UpdateBarrier();

            Tracking.instance.SuperCashUseUnlockRoom(newMineShaftCost, mineShafts.Count);
        }, "Do you want to unlock mine shaft for <color=#5CEC1FFF>" + newMineShaftCost.ToString() + "</color> super cash?");
    }

    public void UnlockMineShaftWithCash()
    {
        double mineShaftCost = model.GetMineShaftPriceWithCash(mineShafts.Count);

        // Returns with no notice when cash is short; CheckUnlockNewShaft keeps the button disabled
        // in that case.
        if (mineShaftCost > cash)
            return;

        UnlockMineShaft();
        UpdateFence();

        // Charged after the shaft exists, so SetCash's checks price the following shaft.
        SetCash(-mineShaftCost);
        UpdateIdleCash();
        UpdateBarrier();

        // A full-screen ad shows from the second shaft on.
        if (mineShafts.Count >= 2)
            FullAdsManager.instance.ShowFullAds(TypeAds.OpenBasement);
    }

    private void UnlockMineShaft()
    {
        Vector3 position = Vector3.zero;

        // The first shaft takes the barrier's spot; later ones go one offset below the last.
        if (mineShafts.Count == 0)
            position = barrier.position;
        else
            position = mineShafts[mineShafts.Count - 1].transform.position + Vector3.down * setting.mineShaft.mineShaftOffset;

        GameObject shaftGameObject = Instantiate(mineShaftPrefab, position, Quaternion.identity);
        // Debris spawns at x = 0, level with the new shaft.
        Instantiate(debrisParticle, Vector3.up * position.y, Quaternion.identity);

        mineShafts.Add(shaftGameObject.GetComponent<MineShaft>());

        float distance = mineShafts[mineShafts.Count - 1].ExploitedPoint.x - mineShafts[mineShafts.Count - 1].GatheringPoint.x;
        // The multiplier depends on the mine type and its resetCount.
        float mineMultiplier = model.GetMineMultiplier((Mineral)data.targetMine, data.mine[data.targetMine].resetCount);
        // The new shaft is floor Count - 1 at level 1 with step 0.
        MineShaft.Properties prop = model.GetMineShaftProperty(distance, mineShafts.Count - 1, 1, 0, mineMultiplier);

        mineShafts[mineShafts.Count - 1].Property = prop;
        mineShafts[mineShafts.Count - 1].Initialize(this);

        // Also added to the saved list, keeping indices aligned with mineShafts.
        data.mine[data.targetMine].mineShaft.Add(prop);

        // Depth for the elevator's new transport figure: offset 3 with 4 shafts gives 12.
        float floorOffset = setting.mineShaft.mineShaftOffset * mineShafts.Count;

        double totalTransportation = model.GetTotalPerformance(1, floorOffset, elevator.Property.movementSpeed, elevator.Property.loadingSpeed, elevator.Property.load);
        elevator.UpdateCable(mineShafts.Count - 1, setting.mineShaft.mineShaftOffset, totalTransportation);
        sound.Play("Explosion");

        // If the shaft above has a manager with time left on the above/below income skill, the new
        // shaft gets that bonus at once.
        if (mineShafts.Count >= 2 && mineShafts[mineShafts.Count - 2].Profiles != null)
            if (mineShafts[mineShafts.Count - 2].Profiles.maintainRemaining > 0)
                if (mineShafts[mineShafts.Count - 2].Profiles.skill == Skill.MultiplyIncomesCurrentAboveBelowShafts)
                {
                    mineShafts[mineShafts.Count - 1].BonusTotalExtraction(mineShafts[mineShafts.Count - 2].Profiles.effective);
                }

        if (mineShafts.Count >= 3 && !data.pigGift)
        {
            data.pigGift = true;
            pigGift.Initialize();
        }

        // The rating prompt appears at exactly five shafts, unless Rated is already nonzero.
        if (mineShafts.Count == 5 && rating.Rated == 0)
            graphic.ShowPopup(true, Graphic.Dialog.Rating);
    }

    public void UpgradeElevator()
    {
        // Uses the targetUpgradeStep from the last ElevatorPropertyDisplay, less the upgradeCost
        // percent: 1000 with 20 gives 800.
        double upgradePrice = model.GetUpgradePrice(0, elevator.Property.level, targetUpgradeStep, Position.Elevator);
        upgradePrice -= (upgradePrice / 100) * elevator.Boosts.upgradeCost;

        if (cash < upgradePrice)
            return;

        // Model decides the super-cash bonus from the old level and the level after this step.
        int addSuperCash = model.GetSuperCashBonus(elevator.Property.level + targetUpgradeStep, elevator.Property.level, Position.Elevator);

        if (addSuperCash > 0)
        {
            SetSuperCash(addSuperCash);
            sound.Play("Bonus");
            superCashBonus.Show(addSuperCash);
        }

        // The old properties are kept for the upgrade effect.
        Elevator.Properties oldProp = elevator.Property;
        Elevator.Properties newProp = model.GetElevatorProperty(setting.mineShaft.mineShaftOffset * mineShafts.Count, elevator.Property.level, targetUpgradeStep);
        elevator.Upgrade(newProp);

        // Charged after Upgrade so SetCash's checks see the new level; the popup then re-renders
        // from the new state.
        SetCash(-upgradePrice);
        ElevatorPropertyDisplay();
        graphic.UpgradeElevatorEffect(oldProp, newProp);

        // Transport capacity changed, so idle income is recomputed.
        UpdateIdleCash();
        Sound.instance.Play("Upgrade");
    }

    public void UpgradeMineShaft()
    {
        // Acts on targetMineShaft, the shaft whose popup is open.
        double upgradePrice = model.GetUpgradePrice(targetMineShaft.Property.floor, targetMineShaft.Property.level, targetUpgradeStep, Position.MineShaft);
        upgradePrice -= (upgradePrice / 100) *  targetMineShaft.Boosts.upgradeCost;

        if (cash < upgradePrice)
            return;

        float distance = targetMineShaft.ExploitedPoint.x - targetMineShaft.GatheringPoint.x;
        int addSuperCash = model.GetSuperCashBonus(targetMineShaft.Property.level + targetUpgradeStep, targetMineShaft.Property.level, Position.MineShaft);

        if (addSuperCash > 0)
        {
            SetSuperCash(addSuperCash);
            sound.Play("Bonus");
            superCashBonus.Show(addSuperCash);
        }

        float mineMultiplier = model.GetMineMultiplier((Mineral)data.targetMine, data.mine[data.targetMine].resetCount);

        MineShaft.Properties oldProp = targetMineShaft.Property;
        MineShaft.Properties newProp = model.GetMineShaftProperty(distance, targetMineShaft.Property.floor, targetMineShaft.Property.level, targetUpgradeStep, mineMultiplier);
        targetMineShaft.Upgrade(newProp);

        SetCash(-upgradePrice);
        MineShaftPropertyDisplay(targetMineShaft);
        graphic.UpgradeMineShaftEffect(oldProp, newProp);

        UpdateIdleCash();
        Sound.instance.Play("Upgrade");
    }

    public void UpgradeWarehouse()
    {
        double upgradePrice = model.GetUpgradePrice(0, warehouse.Property.level, targetUpgradeStep, Position.Warehouse);
        upgradePrice -= (upgradePrice / 100) *  warehouse.Boosts.upgradeCost;

        if (cash < upgradePrice)
            return;

        float distance = warehouse.GatheringPoint.x - warehouse.ExploitedPoint.x;
        int addSuperCash = model.GetSuperCashBonus(warehouse.Property.level + targetUpgradeStep, warehouse.Property.level, Position.Warehouse);

        if(addSuperCash > 0)
        {
            SetSuperCash(addSuperCash);
            sound.Play("Bonus");
            superCashBonus.Show(addSuperCash);
        }

        Warehouse.Properties oldProp = warehouse.Property;
        Warehouse.Properties newProp = model.GetWarehouseProperty(distance, warehouse.Property.level, targetUpgradeStep);
        warehouse.Upgrade(newProp);

        SetCash(-upgradePrice);
        WarehousePropertyDisplay();
        graphic.UpgradeWarehouseEffect(oldProp, newProp);

        UpdateIdleCash();
        Sound.instance.Play("Upgrade");
    }

    public void WarehousePropertyDisplay()
    {
        warehousePropertyDisplay = true;

        // Steps 1, 10 and 50 are used as chosen; any other value means the most levels cash
        // affords.
        if (upgradeWarehouseStep != 1 && upgradeWarehouseStep != 10 && upgradeWarehouseStep != 50)
            targetUpgradeStep = model.GetMaxUpgradeLevel(cash, 0, warehouse.Property.level, Position.Warehouse, warehouse.Boosts.upgradeCost);
        else
            targetUpgradeStep = upgradeWarehouseStep;

        // The step is never below 1, so the popup always previews at least one level.
        targetUpgradeStep = Mathf.Clamp(targetUpgradeStep, 1, int.MaxValue);

        int addSuperCash = model.GetSuperCashBonus(warehouse.Property.level + targetUpgradeStep, warehouse.Property.level, Position.Warehouse);

        double upgradePrice = model.GetUpgradePrice(0, warehouse.Property.level, targetUpgradeStep, Position.Warehouse);
        upgradePrice -= (upgradePrice / 100) * warehouse.Boosts.upgradeCost;
        // The shown price is rounded after the discount, and the button is enabled against that
        // rounded value.
        upgradePrice = Math.Round(upgradePrice);

        float distance = warehouse.GatheringPoint.x - warehouse.ExploitedPoint.x;
        Warehouse.Properties newProperty = model.GetWarehouseProperty(distance, warehouse.Property.level, targetUpgradeStep);

        graphic.BonusSuperCashDisplay(addSuperCash, Position.Warehouse);
        graphic.LevelDisplay(warehouse.Property.level, Position.Warehouse);
        graphic.NextBoostAtLevelDisplay(model.GetNextBoostAtLevel(warehouse.Property.level, Position.Warehouse), Position.Warehouse);
        graphic.LevelSlideDisplay(warehouse.Property.level, model.GetNextBoostAtLevel(warehouse.Property.level, Position.Warehouse), model.GetLastBoostAtLevel(warehouse.Property.level, Position.Warehouse),
            targetUpgradeStep, Position.Warehouse);
        graphic.WarehousePropertyDisplay(warehouse.Property, newProperty);
        graphic.UpgradePriceDisplay(Utilities.ConvertCash(upgradePrice), Position.Warehouse);
        graphic.UpgradeLevelDisplay(targetUpgradeStep, Position.Warehouse);
        graphic.UpgradeButtonDisplay(upgradePrice <= cash, Position.Warehouse);
        graphic.ShowPopup(true, Graphic.Dialog.Warehouse);
    }

    public void ElevatorPropertyDisplay()
    {
        elevatorPropertyDisplay = true;

        if (upgradeElevatorStep != 1 && upgradeElevatorStep != 10 && upgradeElevatorStep != 50)
            targetUpgradeStep = model.GetMaxUpgradeLevel(cash, 0, elevator.Property.level, Position.Elevator, elevator.Boosts.upgradeCost);
        else
            targetUpgradeStep = upgradeElevatorStep;

        targetUpgradeStep = Mathf.Clamp(targetUpgradeStep, 1, int.MaxValue);

        int addSuperCash = model.GetSuperCashBonus(elevator.Property.level + targetUpgradeStep, elevator.Property.level, Position.Elevator);

        double upgradePrice = model.GetUpgradePrice(0, elevator.Property.level, targetUpgradeStep, Position.Elevator);
        upgradePrice -= (upgradePrice / 100) * elevator.Boosts.upgradeCost;
        upgradePrice = Math.Round(upgradePrice);

        // The preview uses the current depth, offset times shaft count.
        Elevator.Properties newProperty = model.GetElevatorProperty(setting.mineShaft.mineShaftOffset * mineShafts.Count, elevator.Property.level, targetUpgradeStep);

        graphic.BonusSuperCashDisplay(addSuperCash, Position.Elevator);
        graphic.LevelDisplay(elevator.Property.level, Position.Elevator);
        graphic.NextBoostAtLevelDisplay(model.GetNextBoostAtLevel(elevator.Property.level, Position.Elevator), Position.Elevator);
        graphic.LevelSlideDisplay(elevator.Property.level, model.GetNextBoostAtLevel(elevator.Property.level, Position.Elevator), model.GetLastBoostAtLevel(elevator.Property.level, Position.Elevator),
            targetUpgradeStep, Position.Elevator);
        graphic.ElevatorPropertyDisplay(elevator.Property, newProperty);
        graphic.UpgradePriceDisplay(Utilities.ConvertCash(upgradePrice), Position.Elevator);
        graphic.UpgradeLevelDisplay(targetUpgradeStep, Position.Elevator);
        graphic.UpgradeButtonDisplay(upgradePrice <= cash, Position.Elevator);
        graphic.ShowPopup(true, Graphic.Dialog.Elevator);
    }

    public void MineShaftPropertyDisplay(MineShaft mineShaft)
    {
        mineShaftPropertyDisplay = true;
        // Remembered so CheckUpdateMineShaft and UpgradeMineShaft act on this shaft.
        targetMineShaft = mineShaft;

        if (upgradeMineShaftStep != 1 && upgradeMineShaftStep != 10 && upgradeMineShaftStep != 50)
            targetUpgradeStep = model.GetMaxUpgradeLevel(cash, mineShaft.Property.floor, mineShaft.Property.level, Position.MineShaft, targetMineShaft.Boosts.upgradeCost);
        else
            targetUpgradeStep = upgradeMineShaftStep;

        targetUpgradeStep = Mathf.Clamp(targetUpgradeStep, 1, int.MaxValue);

        int addSuperCash = model.GetSuperCashBonus(mineShaft.Property.level + targetUpgradeStep, mineShaft.Property.level, Position.MineShaft);

        double upgradePrice = model.GetUpgradePrice(mineShaft.Property.floor, mineShaft.Property.level, targetUpgradeStep, Position.MineShaft);
        upgradePrice -= (upgradePrice / 100) * mineShaft.Boosts.upgradeCost;
        upgradePrice = Math.Round(upgradePrice);

        float distance = mineShaft.ExploitedPoint.x - mineShaft.GatheringPoint.x;
        float mineMultiplier = model.GetMineMultiplier((Mineral)data.targetMine, data.mine[data.targetMine].resetCount);
        MineShaft.Properties newProperty = model.GetMineShaftProperty(distance, mineShaft.Property.floor, mineShaft.Property.level, targetUpgradeStep, mineMultiplier);

        graphic.BonusSuperCashDisplay(addSuperCash, Position.MineShaft);
        graphic.LevelDisplay(mineShaft.Property.level, Position.MineShaft);
        graphic.NextBoostAtLevelDisplay(model.GetNextBoostAtLevel(mineShaft.Property.level, Position.MineShaft), Position.MineShaft);
        graphic.LevelSlideDisplay(mineShaft.Property.level, model.GetNextBoostAtLevel(mineShaft.Property.level, Position.MineShaft), model.GetLastBoostAtLevel(mineShaft.Property.level, Position.MineShaft),
            targetUpgradeStep, Position.MineShaft);
        graphic.MineShaftPropertyDisplay(mineShaft.Property, newProperty);
        graphic.UpgradePriceDisplay(Utilities.ConvertCash(upgradePrice), Position.MineShaft);
        graphic.UpgradeLevelDisplay(targetUpgradeStep, Position.MineShaft);
        graphic.UpgradeButtonDisplay(upgradePrice <= cash, Position.MineShaft);
        graphic.ShowPopup(true, Graphic.Dialog.MineShaft);
    }

    public void InventoryDisplay()
    {
        graphic.ShowPopup(true, Graphic.Dialog.Inventory);
    }

    public void SettingDisplay()
    {
        graphic.ShowPopup(true, Graphic.Dialog.Setting);
    }

    public void CloseElevatorPopup()
    {
        // Clearing the flag stops CheckUpdateElevator from re-rendering a closed popup.
        elevatorPropertyDisplay = false;
        graphic.ShowPopup(false, Graphic.Dialog.Elevator);
    }

    public void CloseMineShaftPopup()
    {
        // Cleared so CheckUpdateMineShaft stops refreshing this popup.
        targetMineShaft = null;
        mineShaftPropertyDisplay = false;
        graphic.ShowPopup(false, Graphic.Dialog.MineShaft);
    }

    public void CloseWarehousePopup()
    {
        warehousePropertyDisplay = false;
        graphic.ShowPopup(false, Graphic.Dialog.Warehouse);
    }

    public void CloseSettingPopup()
    {
        moreGameBanner[0].SetActive(false);
        graphic.ShowPopup(false, Graphic.Dialog.Setting);
    }

    public void CloseInventoryPopup()
    {
        graphic.ShowPopup(false, Graphic.Dialog.Inventory);
    }

    private void OnApplicationPause(bool paused)
    {
        // Pausing saves and pushes data to Database; SaveData stamps mine.offline, which resume
        // and the next load measure from.
        if (paused)
        {
            SaveData();
            Database.instance.SetData(data);
        }

        if (!paused && started)
        {
            // On resume the current fence's timer, offline reward, missions, gifts and shop catch
            // up with the time since that stamp.
            int index = data.mine[data.targetMine].fenceIndex / setting.mineShaft.barrierUnlockStep - 1;
            // Skips the fence when fenceIndex points past the last fence.
            if(index <= fenceGroup.Length - 1)
                fenceGroup[index].Return(Utilities.GetOfflineTime(data.mine[data.targetMine].offline));

            if (data.mission)
                dailyMission.Initialize();

            UpdateOfflineCash();

            dailyGifts.Initialize();
            shop.Initialize();
        }
    }

    private void OnApplicationQuit()
    {
        SaveData();
        Database.instance.SetData(data);
    }

    /// <summary>
    /// Writes live state into data only; callers follow with Database.instance.SetData to persist
    /// it.
    /// </summary>
    public void SaveData()
    {
        data.cash = cash;
        data.superCash = superCash;
        data.dailyGifts = dailyGifts.DailyGift;
        data.foreverBoost = boost.ForeverBoost;
        data.idleCashBoost = boost.IdleCashBoost;
        data.lastGift = dailyGifts.LastGift.ToString();
        data.skill = skillBuilder.Property;
        data.collectible = collectible.Property;
        data.quest = dailyMission.Property;
        data.cards = manager.Cards;

        data.itemList = inventory.Items;

        Database.Mine mine = data.mine[data.targetMine];
        mine.idleCash = idleCash;
        mine.elevator = elevator.Property;
        mine.warehouse = warehouse.Property;
        mine.profile = manager.Profiles;
        mine.itemBoost = boost.ItemBoosts;
        // The offline timestamp is local time as text; GetOfflineTime measures from it.
        mine.offline = System.DateTime.Now.ToString();
        mine.adsBoostRemaining = boost.AdsBoostRemaining;

        // A fence's state is saved only while the player stands at it: shaft count equals
        // fenceIndex, with at least one shaft and below maxFloor.
        if (mineShafts.Count == data.mine[data.targetMine].fenceIndex)
        {
            if (mineShafts.Count < setting.mineShaft.maxFloor && mineShafts.Count > 0)
            {
                int index = mineShafts.Count / setting.mineShaft.barrierUnlockStep - 1;
                mine.fence = fenceGroup[index].Property;
            }
        }

        // Copies by index, so both shaft lists must have the same length.
        for (int i = 0; i < mine.mineShaft.Count; i++)
            mine.mineShaft[i] = mineShafts[i].Property;

        data.mine[data.targetMine] = mine;
    }

    public void UnlockMine(int index)
    {
        double price = model.GetMineUnlockPrice((Mineral)index);

        if (price <= cash)
        {
            // Deducted directly because EnterMine saves and reloads the scene; the index must
            // match the appended position in data.mine for that record to load.
            cash -= price;

            Database.Mine newData = new Database.Mine();
            newData.Initialize();
            data.mine.Add(newData);

            EnterMine(index);
        }
        else
        {
            Notify.instance.ShowNotification("Not enough coin.");
            Sound.instance.Play("Notification");
        }
    }

    public void ResetMine(int index)
    {
        // Prestige price comes from Model for the next reset count.
        double price = model.GetPrestigePrice((Mineral)index, data.mine[index].resetCount + 1);

        if (price <= cash)
        {
            SetCash(-price);
            SetSuperCash(model.GetSuperCashBonusOnReset((Mineral)index));

            //Allow building skill tree
            skillBuilder.UpgradeSkillTree();

            // Saves first so the balances after payment are kept; the mine record is then read and
            // reset, dropping the live values just written for it.
            SaveData();

            Database.Mine mine = data.mine[index];
            int resetCount = mine.resetCount;
            mine.Initialize();

            // resetCount survives Initialize and goes up by one.
            mine.resetCount = resetCount + 1;
            data.mine[index] = mine;
            data.targetMine = index;

            Database.instance.SetData(data);
            SceneManager.LoadScene("Splash");
        }
        else
        {
            Notify.instance.ShowNotification("Not enough coin.");
            Sound.instance.Play("Notification");
        }
    }

    public void EnterMine(int index)
    {
        // A different mine saves, retargets and reloads through Splash; the same index only closes
        // the world map.
        if (index != data.targetMine)
        {
            SaveData();

            data.targetMine = index;
            Database.instance.SetData(data);

            SceneManager.LoadScene("Splash");
        }
        else
            worldMap.CloseWorldMap();
    }

    public void ComeInMission()
    {
        // Saves and reloads through Splash with the same target mine.
        SaveData();
        Database.instance.SetData(data);
        SceneManager.LoadScene("Splash");
    }

    public void ComeInEventMine()
    {
        SaveData();
        Database.instance.SetData(data);
        // Saves, then loads the Events scene.
        SceneManager.LoadScene("Events");
    }

    /// <summary>
    /// Closes every dialog this controller knows of; the Close*Popup calls also clear the three
    /// display flags and targetMineShaft.
    /// </summary>
    public void CloseAllPopup()
    {
        collectible.CloseCollectible();
        skillBuilder.ClosePrestigeTower();
        worldMap.PrestigePopupClose();
        worldMap.CloseWorldMap();
        pigGift.ForceClose();
        events.CloseAllPopup();

        manager.CloseConfirm();
        manager.CloseOverview();
        manager.CloseManagerPopup();

        gacha.CloseGachaPopup();
        Confirm.instance.CloseConfirm();
        popupShow.ClosePopup();
        graphic.QuitCancel();

        CloseSettingPopup();
        CloseElevatorPopup();
        CloseMineShaftPopup();
        CloseWarehousePopup();
        CloseInventoryPopup();

        shop.CloseShop();

        graphic.ShowPopup(false, Graphic.Dialog.Boost);
        graphic.ShowPopup(false, Graphic.Dialog.Social);
        graphic.ShowPopup(false, Graphic.Dialog.Recollect);
        graphic.ShowPopup(false, Graphic.Dialog.DailyMission);

        dailyGifts.CloseDailyGiftPopup();
        graphic.ShowPopup(false, Graphic.Dialog.Rating);

        graphic.ShowPopup(false, Graphic.Dialog.MoreGame);
    }

    public void Download(int index)
    {
        // Index 0 opens a store page; other indices do nothing.
        switch (index)
        {
            case 0:
                Application.OpenURL("market://details?id=com.example.idlegame");
                break;
        }
    }
}
