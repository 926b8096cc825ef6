/*
 * Combines timed item boosts, a rewarded-ad boost, a permanent multiplier and a subscription
 * multiplier into one income multiplier, and counts the timed parts down once per second.
 * Initialize scales the ad settings by SkillBuilder percentages and then calls BoostCalculate, so
 * ItemBoosts must already hold a list. BoostCalculate rebuilds the multiplier, the shortest
 * remaining time and the panels, starts the Boosting coroutine when time remains, and asks
 * Controller to refresh idle cash. AddItemBoost, AddAdsBoost and the ForeverBoost setter each end
 * in BoostCalculate, and Boosting calls it again once expired items are pruned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Boost : MonoBehaviour 
{
    public static Boost instance = null;
    /// <summary>
    /// Static, so the subscription multiplier is shared by every Boost and keeps its value between
    /// scene loads.
    /// </summary>
    public static int boostSubscription = 0;
    /// <summary>
    /// Holds the value from the last BoostCalculate call and does not recompute on read.
    /// </summary>
    public float BoostEffective { get { return totalBoostEffective; } }
    public int AdsBoostRemaining { get { return adsBoostRemaining; } set { adsBoostRemaining = value; } }
    public List<ItemBoost> ItemBoosts { get { return itemBoost; } set { itemBoost = value; } }
    public int IdleCashBoost 
    { 
        get { return idleCashBoost; } 
        set { 
                idleCashBoost = value;
                // The label is hidden while the multiplier is 1 or lower.
                idleCashBoostLabel.gameObject.SetActive(idleCashBoost > 1);
                idleCashBoostLabel.text = "x" + idleCashBoost.ToString();
        } 
    }
    public int ForeverBoost { 
        get { return foreverBoost; } 
        // Setting 0 is treated as 1 by BoostCalculate, which overwrites the field with 1.
        set { foreverBoost = value; BoostCalculate();} 
    }
    public int BoostSubscription { get { return boostSubscription;} set { boostSubscription = value; } }

    private bool boosting = false;
    private int foreverBoost = 0;
    private int idleCashBoost;
    private int adsBoostBonusTime;
    private int adsBoostRemaining;
    private int adsBoostMaxDuration;
    private int totalBoostRemaining;
    private float adsBoostEffective;
    private float totalBoostEffective;
    
    private List<ItemBoost> itemBoost;
    private WaitForSeconds waitForSeconds;

    /// <summary>
    /// Each entry maps an effective and maintant pair to the icon shown in an inventory slot.
    /// </summary>
    [System.Serializable]
    public struct BoostSprite 
    {
        public Sprite icon;
        public int maintant;
        public int effective;
    }

    [Header("Screen")]
    [SerializeField]
    private Graphic graphic;
    [SerializeField]
    private GameObject boostBorderAds;
    [SerializeField]
    private GameObject boostBorderAll;
    [SerializeField]
    private Text boostTotalLabel;
    [SerializeField]
    private Text boostRemaining;
    [SerializeField]
    private Text idleCashBoostLabel;

    [Header("Boost")]
    [SerializeField]
    private Text boostTimeBonus;
    [SerializeField]
    private Text boostEffectiveBonus;
    [SerializeField]
    private RectTransform fillBarInner;
    [SerializeField]
    private RectTransform fillBarOuter;

    [Header("Inventory")]
    [SerializeField]
    private GameObject boostEnabledPanel;
    [SerializeField]
    private GameObject boostDisablePanel;
    [SerializeField]
    private Text inventoryBoostRemaining;
    [SerializeField]
    private Text inventoryBoostEffective;
    [SerializeField]
    private Image[] boostItemIcon;
    [SerializeField]
    private BoostSprite[] boostSprite;

    private void Awake()
    {
        instance = this;
    }

    public Sprite GetBoostSprite(int effective, int maintain)
    {
        // With no match Array.Find returns the default struct, so the result is a null sprite.
        return Array.Find(boostSprite, target => target.effective == effective && target.maintant == maintain).icon;
    }

    private void BoostCalculate()
    {
        // Only items with boostMaintant above zero add their value; for example, maintained items
        // worth 2 and 3 give 5, an ad boost of 2 makes 10, and a subscription of 2 gives x20.
        float effective = 0;
        for(int i=0; i<itemBoost.Count; i++)
        {
            if(itemBoost[i].boostMaintant > 0)
            {
                effective += itemBoost[i].boostEffective;
            }
        }

        // With no maintained item the base is 1, so the other multipliers still apply on their
        // own.
        if(effective == 0)
        {
            effective = 1f;
        }

        if(adsBoostRemaining > 0)
        {
            effective *= adsBoostEffective;
        }

        boostBorderAds.SetActive(adsBoostRemaining > 0);

        if(foreverBoost == 0)
        {
            foreverBoost = 1;
        }

        effective *= foreverBoost;

        if(boostSubscription == 0)
        {
            boostSubscription = 1;
        }

        totalBoostEffective = effective * boostSubscription;

        inventoryBoostEffective.text = boostTotalLabel.text = "x" + totalBoostEffective.ToString();
        boostBorderAll.SetActive(totalBoostEffective > 1);

        // The shortest time across all items is used, including items whose maintant is zero.
        if(itemBoost.Count > 0)
        {
            totalBoostRemaining = itemBoost[0].boostRemaining;
            for(int i=0; i<itemBoost.Count; i++)
            {
                if(itemBoost[i].boostRemaining < totalBoostRemaining)
                {
                    totalBoostRemaining = itemBoost[i].boostRemaining;
                }
            }
        }
        else
        {
            totalBoostRemaining = 0;
        }

        // Each icon slot shows the item at the same index, and slots past the item count are
        // hidden.
        for(int i=0; i<boostItemIcon.Length; i++)
        {
            if(i < itemBoost.Count)
            {
                boostItemIcon[i].sprite = GetBoostSprite(itemBoost[i].boostEffective, itemBoost[i].boostMaintant);
                boostItemIcon[i].SetNativeSize();
                boostItemIcon[i].transform.parent.gameObject.SetActive(true); 
            }
            else
            {
                boostItemIcon[i].transform.parent.gameObject.SetActive(false);
            }
        }

        // Ad time replaces item time only when it is shorter and nonzero; items at 120 and ads at
        // 30 give 30. When that reaches 0, Boosting recalculates and carries on with the 90 the
        // items have left.
        if(totalBoostRemaining > 0)
        {
            if(adsBoostRemaining > 0 && adsBoostRemaining < totalBoostRemaining)
            {
                totalBoostRemaining = adsBoostRemaining;
            }
        }
        else
        {
            totalBoostRemaining = adsBoostRemaining;
        }

        // The Forever label is written only when no timed boost remains and the permanent
        // multiplier is above 1.
        if(totalBoostRemaining == 0 && foreverBoost > 1)
        {
            inventoryBoostRemaining.text = "Forever";
        }

        // The boosting flag keeps a second coroutine from starting while one is already counting.
        if(totalBoostRemaining > 0 && !boosting)
        {        
            StartCoroutine(Boosting());
        }

        boostDisablePanel.SetActive(totalBoostRemaining == 0 && foreverBoost == 1);
        boostEnabledPanel.SetActive(totalBoostRemaining > 0 || foreverBoost > 1);
        Controller.instance.UpdateIdleCash();
    }

    public void Initialize(int adsBoostBonusTime, int adsBoostMaxDuration, int adsBoostEffective)
    {
        // The int cast drops the fractional part, so a 600 bonus with a 50 percent skill becomes
        // 900.
        this.adsBoostBonusTime = adsBoostBonusTime + (int)(adsBoostBonusTime * SkillBuilder.instance.Property.adsBoostTime / 100f);
        // Kept as a float, so a base of 2 with a 25 percent skill gives 2.5.
        this.adsBoostEffective = adsBoostEffective + adsBoostEffective * SkillBuilder.instance.Property.adsBoostBonus / 100f;
        this.adsBoostMaxDuration = adsBoostMaxDuration + (int)(adsBoostMaxDuration * SkillBuilder.instance.Property.maximumAdsBoostTime / 100f);
        waitForSeconds = new WaitForSeconds(1);

        BoostCalculate();
        AdsBoostPopupDisplay();
    }

    public void AddItemBoost(ItemBoost boost)
    {
        // Entries are matched by effective value alone, so a matching boost only extends the
        // existing entry's time and its maintant is dropped.
        ItemBoost itemBoost = this.itemBoost.Find(target => target.boostEffective == boost.boostEffective);
        if(itemBoost != null)
        {
            itemBoost.boostRemaining += boost.boostRemaining;
        }
        else
        {
            this.itemBoost.Add(boost);
        }
        BoostCalculate();
    }

    public void AddAdsBoost()
    {
        if(MyAdvertisement.instance.IsReady())
        {
            MyAdvertisement.instance.ShowReward(
                success: () => {
                    adsBoostRemaining += adsBoostBonusTime;
                    // The ad time is capped at the maximum; 1700 left plus a 900 bonus with a 2400
                    // cap gives 2400.
                    adsBoostRemaining = Mathf.Clamp(adsBoostRemaining, 0, adsBoostMaxDuration);
                    AdsBoostRemainingDisplay();
                    AdsBoostPopupDisplay();
                    BoostCalculate();

                    Tracking.instance.AdsRevenue("BoostIncome");
                },
                failed: () => {
                    Notify.instance.ShowNotification("No video rewarded.");
                    Sound.instance.Play("Notification");
                }
            );
        }
        else
        {
            Notify.instance.ShowNotification("No video rewarded.");
            Sound.instance.Play("Notification");
        }
    }

    private void AdsBoostPopupDisplay()
    {
        // The time another ad would really add, because of the cap: a 2400 cap with 2000 left and
        // a 900 bonus shows 400.
        int timeBonus = adsBoostMaxDuration - adsBoostRemaining;
        timeBonus = Mathf.Clamp(timeBonus, 0, adsBoostBonusTime);
        boostTimeBonus.text = "for an additional " + Utilities.ConvertTime(timeBonus);
        boostEffectiveBonus.text = "x" + adsBoostEffective.ToString() + " income";

        // The inner bar previews the time after one more ad as a fraction of the cap, and the
        // outer bar shows the current time.
        float fill = adsBoostRemaining + adsBoostBonusTime;
        fill = Mathf.Clamp(fill, adsBoostBonusTime, adsBoostMaxDuration) / adsBoostMaxDuration;
        Vector2 size = fillBarInner.sizeDelta;
        // Widths run from 25 to 380, so an empty bar still stays visible.
        size.x = Mathf.Clamp(380 * fill, 25f, 380f);
        fillBarInner.sizeDelta = size;

        fill = (float)adsBoostRemaining / adsBoostMaxDuration;
        size = fillBarOuter.sizeDelta;
        size.x = Mathf.Clamp(380 * fill, 25f, 380f);
        fillBarOuter.sizeDelta = size;
    }

    private void AdsBoostRemainingDisplay()
    {
        boostRemaining.text = Utilities.ConvertTime(adsBoostRemaining);
    }

    private IEnumerator Boosting()
    {
        // The flag is cleared only when the loop ends, so BoostCalculate calls made inside the
        // loop just update totalBoostRemaining and do not start a new coroutine.
        boosting = true;

        while(totalBoostRemaining > 0)
        {
            // The ad counter runs on its own and can reach zero while item time still remains.
            if(adsBoostRemaining > 0)
            {
                AdsBoostPopupDisplay();
                AdsBoostRemainingDisplay();
                adsBoostRemaining--;

                if(adsBoostRemaining == 0)
                {
                    boostRemaining.text = "BOOST";
                }
            }

            inventoryBoostRemaining.text = Utilities.ConvertTime(totalBoostRemaining);
            totalBoostRemaining--;

            for(int i=0; i<itemBoost.Count; i++)
            {
                // Every item loses a second on each tick, whatever its maintant.
                itemBoost[i].boostRemaining--;
            }

            yield return waitForSeconds;

            // Expired items are removed only after the wait, and BoostCalculate then restarts the
            // loop if a longer boost remains. A boost added during the wait resets the countdown
            // from the expired item's zero, so the item itself is checked as well.
            if(totalBoostRemaining == 0 || itemBoost.Exists(target => target.boostRemaining == 0))
            {
                itemBoost.RemoveAll(target => target.boostRemaining == 0);
                BoostCalculate();
            }
        }

        boosting = false;
    }

    public void OpenBoostPopup()
    {
        graphic.ShowPopup(true, Graphic.Dialog.Boost);
    }

    public void CloseBoostPopup()
    {
        graphic.ShowPopup(false, Graphic.Dialog.Boost);
    }
}
