using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The event mine's save, kept apart from the main save. A persistent object made in the Splash
/// scene; the main mine reads its completed flag and points, the Events scene the whole run.
/// </summary>
public class _Database : MonoBehaviour
{
    public static _Database instance = null;

    private const string saveKey = "_Database";
    private Data data;

    #region Structs
    [Serializable]
    public class Data
    {
        public double cash;
        public double idleCash;
        /// <summary>When the event mine was last saved, as DateTime text; empty means never.</summary>
        public string offline = string.Empty;
        public int adsBoostRemaining;
        public List<_EventMineShaft.Properties> mineShaft = new List<_EventMineShaft.Properties>();
        public _EventElevator.Properties elevator;
        public _EventWarehouse.Properties warehouse;
        public List<Profile> profile = new List<Profile>();
        public int fenceIndex;
        public _EventFence.Properties fence;
        public int elevatorRecruitment;
        public int mineShaftRecruitment;
        public int warehouseRecruitment;
        public MissionTYPE missionTYPE;
        /// <summary>Highest difficulty unlocked, 0 to 2.</summary>
        public int missionUnlocked;
        /// <summary>Shafts at max level in this run.</summary>
        public int currentUnlocked;
        public int eventPoints;
        /// <summary>An event run was finished and its result is waiting in the main mine.</summary>
        public bool completed;
        /// <summary>An event run is being played.</summary>
        public bool onGoing;

        /// <summary>
        /// A fresh run: the mine is emptied, while the difficulty, unlocks, points and the finished
        /// flag carry over.
        /// </summary>
        public void Initialize()
        {
            cash = 0;
            idleCash = 0;
            offline = string.Empty;
            adsBoostRemaining = 0;
            mineShaft = new List<_EventMineShaft.Properties>();
            elevator = new _EventElevator.Properties();
            warehouse = new _EventWarehouse.Properties();
            profile = new List<Profile>();
            fenceIndex = 0;
            fence = new _EventFence.Properties();
            elevatorRecruitment = 0;
            mineShaftRecruitment = 0;
            warehouseRecruitment = 0;
            currentUnlocked = 0;
        }
    }
    #endregion

    #region Monobehaviour Events
    private void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;
        DontDestroyOnLoad(gameObject);

        string json = PlayerPrefs.GetString(saveKey, string.Empty);
        data = json == string.Empty ? new Data() : JsonUtility.FromJson<Data>(json);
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
}
