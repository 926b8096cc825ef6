using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The daily gift calendar: one gift a day, the next day's gift each time.
/// </summary>
public class DailyGifts : MonoBehaviour
{
    public enum GiftTYPE
    {
        Cash,
        SuperCash,
        Item
    }

    /// <summary>
    /// One day of the calendar, as the settings file gives it.
    /// </summary>
    [Serializable]
    public struct Gift
    {
        public GiftTYPE giftTYPE;
        /// <summary>
        /// Cash gifts pay this many times the instant cash, as the shop's coin packs do, so the
        /// gift keeps up with the player's income.
        /// </summary>
        public float instantCashFactor;
        public int superCash;
        public Item item;
    }

    /// <summary>
    /// One day slot of the calendar popup.
    /// </summary>
    [Serializable]
    public struct Day
    {
        public Text reward;
        public GameObject claimed;
        public GameObject today;
    }

    private int dailyGift;
    private DateTime lastGift;

    #region Setting
    /// <summary>
    /// The calendar, day 1 first. After the last day it starts again from day 1.
    /// </summary>
    [SerializeField]
    private Gift[] gifts;
    #endregion
    #region Reference
    [SerializeField]
    private Graphic graphic;
    /// <summary>
    /// One slot per gift, in the same order.
    /// </summary>
    [SerializeField]
    private Day[] days;
    #endregion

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

    /// <summary>
    /// A gift is due once the calendar day has changed since the last claim, however late in the
    /// day that claim was.
    /// </summary>
    private bool IsDue
    {
        get { return lastGift.Date < DateTime.Now.Date; }
    }

    /// <summary>
    /// Called at start and on resume: offers today's gift when one is due.
    /// </summary>
    public void Initialize()
    {
        if (!IsDue)
            return;

        Display();
        graphic.ShowPopup(true, Graphic.Dialog.DailyGift);
        Sound.instance.Play("Popup");
    }

    private void Display()
    {
        int today = dailyGift % gifts.Length;

        for (int i = 0; i < days.Length; i++)
        {
            days[i].reward.text = RewardText(gifts[i]);
            days[i].claimed.SetActive(i < today);
            days[i].today.SetActive(i == today);
        }
    }

    private string RewardText(Gift gift)
    {
        switch (gift.giftTYPE)
        {
            case GiftTYPE.Cash:
                return Utilities.ConvertCash(gift.instantCashFactor * Controller.instance.GetInstantCash());
            case GiftTYPE.SuperCash:
                return gift.superCash.ToString();
            default:
                return "x" + gift.item.boostEffective + " " + Utilities.ConvertTime(gift.item.boostDuration);
        }
    }

    /// <summary>
    /// Pays today's gift and moves the calendar on; a second claim the same day pays nothing.
    /// </summary>
    public void Claim()
    {
        if (!IsDue)
            return;

        Gift gift = gifts[dailyGift % gifts.Length];

        switch (gift.giftTYPE)
        {
            case GiftTYPE.Cash:
                // Recomputed at claim time, like the shop's coin packs, so it follows current
                // income rather than the figure shown when the popup opened.
                Controller.instance.SetCash(gift.instantCashFactor * Controller.instance.GetInstantCash());
                break;
            case GiftTYPE.SuperCash:
                Controller.instance.SetSuperCash(gift.superCash);
                break;
            case GiftTYPE.Item:
                // A copy, because the inventory stacks into the item it is given and the calendar
                // entry must stay as the settings file has it.
                Inventory.instance.Add(new Item { itemTYPE = gift.item.itemTYPE, boostDuration = gift.item.boostDuration,
                    boostEffective = gift.item.boostEffective, itemCount = gift.item.itemCount });
                break;
        }

        dailyGift++;
        lastGift = DateTime.Now;

        Notify.instance.ShowNotification("Daily gift received.");
        Sound.instance.Play("Rewarded");
        CloseDailyGiftPopup();
    }

    public void CloseDailyGiftPopup()
    {
        graphic.ShowPopup(false, Graphic.Dialog.DailyGift);
    }
}
