using System;
using UnityEngine;

/// <summary>
/// The daily mission offer in the main mine.
/// </summary>
public class DailyMission : MonoBehaviour
{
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

    private Properties properties;

    public Properties Property
    {
        get { return properties; }
        set { properties = value; }
    }

    public void Initialize()
    {
    }
}
