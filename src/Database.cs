using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The main game's save. One persistent object, made in the Splash scene, that keeps the save for
/// every scene and writes it to PlayerPrefs whenever a scene hands it back with SetData.
/// </summary>
public class Database : MonoBehaviour
{
    public static Database instance = null;

    private const string saveKey = "Database";
    private const string firstOpenKey = "FirstOpen";
    private Data data;

    #region Structs
    /// <summary>
    /// Everything saved for the player. A class, so the scene that holds it and the save share one
    /// record.
    /// </summary>
    [Serializable]
    public class Data
    {
        public double cash;
        public int superCash;
        /// <summary>Index of the mine being played, into mine.</summary>
        public int targetMine;
        /// <summary>One entry per unlocked mine, in unlock order. Empty until the first launch.</summary>
        public List<Mine> mine = new List<Mine>();
        /// <summary>Daily missions are switched on.</summary>
        public bool mission;
        /// <summary>The gift drone is switched on.</summary>
        public bool pigGift;
        public DailyMission.Properties quest;
        public SkillBuilder.Properties skill;
        public Collectible.Properties collectible;
        /// <summary>Day reached in the daily gift calendar.</summary>
        public int dailyGifts;
        /// <summary>When the last daily gift was claimed, as DateTime text; empty means never.</summary>
        public string lastGift = string.Empty;
        public int foreverBoost;
        /// <summary>Multiplies offline cash, so it starts at 1.</summary>
        public int idleCashBoost = 1;
        public List<Item> itemList;
        public List<ManagerCard> cards;

        /// <summary>
        /// First launch: one new mine to play, and no gifts, boosts, items or cards yet. Cash is set
        /// by the caller and kept.
        /// </summary>
        public void Initialize()
        {
            Mine first = new Mine();
            first.Initialize();

            mine = new List<Mine> { first };
            targetMine = 0;
            superCash = 0;
            mission = false;
            pigGift = false;
            quest.Initialize();
            skill = new SkillBuilder.Properties();
            collectible.Initialize();
            dailyGifts = 0;
            lastGift = string.Empty;
            foreverBoost = 1;
            idleCashBoost = 1;
            itemList = new List<Item>();
            cards = new List<ManagerCard>();
        }
    }

    /// <summary>
    /// One mine's save. A struct: callers copy it out of the list, change it and write it back.
    /// </summary>
    [Serializable]
    public struct Mine
    {
        public List<MineShaft.Properties> mineShaft;
        public Elevator.Properties elevator;
        public Warehouse.Properties warehouse;
        /// <summary>Shaft count of the next fence; 0 until the first fence is set up.</summary>
        public int fenceIndex;
        public Fence.Properties fence;
        /// <summary>When the mine was last saved, as DateTime text; empty means never.</summary>
        public string offline;
        public List<Profile> profile;
        public List<ItemBoost> itemBoost;
        /// <summary>Items of older saves, kept per mine; moved to Data.itemList once.</summary>
        public List<Item> itemList;
        public int adsBoostRemaining;
        public int elevatorRecruitment;
        public int mineShaftRecruitment;
        public int warehouseRecruitment;
        public int resetCount;
        public double idleCash;

        /// <summary>
        /// An empty mine: no shafts, managers, boosts or fence, never saved. The caller keeps the
        /// reset count where it needs it.
        /// </summary>
        public void Initialize()
        {
            mineShaft = new List<MineShaft.Properties>();
            elevator = new Elevator.Properties();
            warehouse = new Warehouse.Properties();
            fenceIndex = 0;
            fence = new Fence.Properties();
            offline = string.Empty;
            profile = new List<Profile>();
            itemBoost = new List<ItemBoost>();
            itemList = new List<Item>();
            adsBoostRemaining = 0;
            elevatorRecruitment = 0;
            mineShaftRecruitment = 0;
            warehouseRecruitment = 0;
            resetCount = 0;
            idleCash = 0;
        }
    }
    #endregion

    #region Monobehaviour Events
    private void Awake()
    {
        // The Splash scene makes a new copy each time it loads; the first one stays for the whole
        // run.
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;
        DontDestroyOnLoad(gameObject);

        string json = PlayerPrefs.GetString(saveKey, string.Empty);
        data = json == string.Empty ? new Data() : JsonUtility.FromJson<Data>(json);

        if (!PlayerPrefs.HasKey(firstOpenKey))
            PlayerPrefs.SetString(firstOpenKey, DateTime.Now.Date.ToString("yyyy-MM-dd"));

        // Each launch of the app counts as a session (the offers wait for the second); trips
        // between mines reload the main mine but come back through this one object.
        PlayerPrefs.SetInt("NewUserSession", PlayerPrefs.GetInt("NewUserSession", 0) + 1);
    }
    #endregion

    public Data GetData
    {
        get { return data; }
    }

    public void SetData(Data data)
    {
        this.data = data;
        PlayerPrefs.SetString(saveKey, JsonUtility.ToJson(data));
    }

    /// <summary>
    /// Whether this is the day the game was first opened, for the analytics of screen views.
    /// </summary>
    public bool FirstOpen()
    {
        return PlayerPrefs.GetString(firstOpenKey, string.Empty) == DateTime.Now.Date.ToString("yyyy-MM-dd");
    }
}
