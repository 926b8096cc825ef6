using System;
using UnityEngine;

/// <summary>
/// The daily gift calendar: one gift a day, the next day's gift each time.
/// </summary>
public class DailyGifts : MonoBehaviour
{
    private int dailyGift;
    private DateTime lastGift;

    /// <summary>Day reached in the calendar.</summary>
    public int DailyGift
    {
        get { return dailyGift; }
        set { dailyGift = value; }
    }

    /// <summary>When the last gift was claimed; DateTime.MinValue when never.</summary>
    public DateTime LastGift
    {
        get { return lastGift; }
        set { lastGift = value; }
    }

    public void Initialize()
    {
    }

    public void CloseDailyGiftPopup()
    {
    }
}
