using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The daily mission offer in the main mine: one mission at a time, played in the mission mine,
/// and the next one only after a wait counted from the start of the last.
/// </summary>
public class DailyMission : MonoBehaviour
{
    #region Structs
    /// <summary>The daily quest, saved with the game.</summary>
    [Serializable]
    public struct Properties
    {
        public MissionTYPE missionTYPE;
        public double cashBonus;
        public int superCashBonus;
        /// <summary>When the running mission started, as DateTime text; empty when none runs.</summary>
        public string currentMissionTime;
        /// <summary>When the last mission started, as DateTime text; empty when never.</summary>
        public string lastMissionTime;
        public MissionState missionState;

        public void Initialize()
        {
            missionTYPE = MissionTYPE.Beginner;
            cashBonus = 0;
            superCashBonus = 0;
            currentMissionTime = string.Empty;
            lastMissionTime = string.Empty;
            missionState = MissionState.Available;
        }
    }
    #endregion

    #region Private Variables
    private Properties properties;
    private Coroutine countdown;
    private WaitForSeconds waitForSeconds;
    #endregion

    #region Setting
    /// <summary>
    /// Seconds from the start of one mission to the next offer.
    /// </summary>
    [SerializeField]
    private int missionInterval = 0;
    #endregion

    #region Reference
    [SerializeField]
    private Setting setting = null;
    [SerializeField]
    private Graphic graphic = null;
    /// <summary>
    /// The main-screen button that opens the popup; shown once daily missions are on.
    /// </summary>
    [SerializeField]
    private GameObject missionButton = null;
    [SerializeField]
    private GameObject notifyIcon = null;
    [SerializeField]
    private GameObject startButton = null;
    [SerializeField]
    private Text missionLabel = null;
    [SerializeField]
    private Text cashBonusLabel = null;
    [SerializeField]
    private Text superCashBonusLabel = null;
    [SerializeField]
    private Text timerLabel = null;
    #endregion

    #region Properties
    public Properties Property
    {
        get { return properties; }
        set { properties = value; }
    }

    /// <summary>
    /// Seconds left before the next mission; the wait runs from the start of the last mission,
    /// which is what the mission mine keeps in lastMissionTime.
    /// </summary>
    private int WaitRemaining
    {
        get
        {
            if (properties.lastMissionTime == string.Empty)
                return 0;

            return Mathf.Clamp(missionInterval - Utilities.GetOfflineTime(properties.lastMissionTime), 0, missionInterval);
        }
    }
    #endregion

    #region Initialize
    /// <summary>
    /// Called at start, when missions switch on and on resume: a completed mission makes way for
    /// the next, one step harder, once the wait is over.
    /// </summary>
    public void Initialize()
    {
        if (properties.missionState == MissionState.Complete && WaitRemaining == 0)
        {
            if (properties.missionTYPE != MissionTYPE.Advanced)
                properties.missionTYPE++;

            properties.missionState = MissionState.Available;
        }

        missionButton.SetActive(true);
        notifyIcon.SetActive(properties.missionState != MissionState.Complete);

        if (countdown != null)
            StopCoroutine(countdown);

        if (properties.missionState == MissionState.Complete)
        {
            waitForSeconds = new WaitForSeconds(1.0f);
            countdown = StartCoroutine(Countdown());
        }

        Display();
    }
    #endregion

    #region Logic
    /// <summary>
    /// The bonus pays for rewardTime seconds of the mine's idle income at the moment it is worked
    /// out, so it keeps up with the player's progress; the super cash bonus is fixed per type.
    /// </summary>
    private void Offer()
    {
        Setting.MissionReward reward = setting.missionReward[(int)properties.missionTYPE];

        properties.cashBonus = Controller.instance.GetIdleCash() * reward.rewardTime;
        properties.superCashBonus = reward.superCashBonus;
    }

    private void Display()
    {
        // A finished mission keeps showing what it paid until the next offer.
        if (properties.missionState != MissionState.Complete)
            Offer();

        missionLabel.text = Enum.GetName(typeof(MissionTYPE), properties.missionTYPE);
        cashBonusLabel.text = Utilities.ConvertCash(properties.cashBonus);
        superCashBonusLabel.text = properties.superCashBonus.ToString();
        timerLabel.text = properties.missionState == MissionState.Complete ? "Next mission in " + Utilities.ConvertTime(WaitRemaining) : string.Empty;
        startButton.SetActive(properties.missionState != MissionState.Complete);
    }

    private IEnumerator Countdown()
    {
        while (WaitRemaining > 0)
        {
            timerLabel.text = "Next mission in " + Utilities.ConvertTime(WaitRemaining);
            yield return waitForSeconds;
        }

        countdown = null;
        Initialize();
    }
    #endregion

    #region Button
    public void DailyMissionDisplay()
    {
        // Worked out again on opening, as the idle income may have grown since the offer.
        Display();
        graphic.ShowPopup(true, Graphic.Dialog.DailyMission);
    }

    /// <summary>
    /// Starts the mission on offer: the bonus is fixed now, the quest is marked running, and the
    /// main mine saves and leaves through Splash, which opens the mission mine for a running quest.
    /// </summary>
    public void AcceptMission()
    {
        if (properties.missionState == MissionState.Complete)
            return;

        Offer();
        properties.missionState = MissionState.OnGoing;
        properties.currentMissionTime = DateTime.Now.ToString();

        graphic.ShowPopup(false, Graphic.Dialog.DailyMission);
        Controller.instance.ComeInMission();
    }

    public void CloseDailyMissionPopup()
    {
        graphic.ShowPopup(false, Graphic.Dialog.DailyMission);
    }
    #endregion
}
