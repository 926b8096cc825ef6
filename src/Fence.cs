/*
 * Runs a purchasable barrier through three stages: locked with a cash price, a timed countdown,
 * then unlocked. Initialize must run first; it stores the Controller, the bar size and the
 * one-second wait, then resumes whichever stage the Properties flags mark. The Process coroutine
 * ticks remaining down each second and calls Display. Ads, super cash and Return shorten or end
 * the countdown, and every path reaches Unlock, after which a second UnlockFence press reports the
 * barrier to the Controller.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class Fence : MonoBehaviour
{
    /// <summary>
    /// Saved barrier state. Remaining and duration are in seconds, since Process removes one per
    /// one-second wait, and remaining/duration is the share of time left.
    /// </summary>
    [System.Serializable]
    public struct Properties
    {
        public bool unlock;
        public bool locked;
        public bool process;

        public int reduced;
        public int duration;
        public int remaining;
        public int superCashPrice;

        public double cashPrice;
    }

    private float fillBarWidth;
    private float fillBarHeight;

    private Controller controller;
    private Properties properties;

    private WaitForSeconds waitForSeconds;

    [SerializeField] private GameObject content;
    [SerializeField] private GameObject description;
    [SerializeField] private GameObject unlockLayout;
    [SerializeField] private GameObject processLayout;

    [SerializeField] private GUIButton unlockButton;

    [SerializeField] private TextMeshPro durationLabel;
    [SerializeField] private TextMeshPro cashPriceLabel;
    [SerializeField] private TextMeshPro processTimeLabel;
    [SerializeField] private TextMeshPro reducedTimeLabel;
    [SerializeField] private TextMeshPro superCashPriceLabel;
    [SerializeField] private SpriteRenderer processFillBar;

    /// <summary>
    /// Properties is a struct returned by value, so editing a field of the result changes nothing;
    /// assign a whole struct back.
    /// </summary>
    public Properties Property { get => properties; set => properties = value; }

    public void CanUnlock(bool value)
    {
        unlockButton.Interactable(value);
    }

    public void Initialize(Controller controller)
    {
        this.controller = controller;

        content.SetActive(true);

        // The bar's size is read once here, and Display scales against it.
        fillBarWidth = processFillBar.size.x;
        fillBarHeight = processFillBar.size.y;

        waitForSeconds = new WaitForSeconds(1.0f);

        if (properties.process)
        {
            unlockButton.gameObject.SetActive(false);
            processLayout.SetActive(true);

            StartCoroutine(Process());
        }
        else if (properties.locked)
        {
            durationLabel.text = Utilities.ConvertTime(properties.duration);
            cashPriceLabel.text = Utilities.ConvertCash(properties.cashPrice);

            unlockLayout.SetActive(true);
        }
    }

    private void ReduceTimeProcess()
    {
        // Clamps at zero: 100 seconds left with reduced 300 gives 0 and ends the countdown, while
        // 500 left gives 200.
        properties.remaining = properties.remaining < properties.reduced ? 0 : properties.remaining - properties.reduced;
        if (properties.remaining == 0)
        {
            StopAllCoroutines();
            Unlock();
        }
        else
        {
            Display();
        }
    }
    public void UnlockFence()
    {
        // One button serves two stages. While processing, it only completes once Unlock has set
        // remaining to zero; otherwise it buys a locked barrier.
        if (properties.process)
        {
            if (properties.remaining == 0)
            {

                properties.unlock = true;
                controller.UnlockFence();
                Sound.instance.Play("Explosion");
            }
        }
        else if (properties.locked)
        {
            unlockLayout.SetActive(false);
            unlockButton.gameObject.SetActive(false);

            controller.SetCash(-properties.cashPrice);

            properties.process = true;
            processLayout.SetActive(true);

            StartCoroutine(Process());
        }
    }

    public void WatchAdsToReduceProcessTime()
    {
        // Time is cut only in the reward callback; if no ad is ready or no reward is given, the
        // player just sees a notification.
        if (MyAdvertisement.instance.IsReady())
        {
            MyAdvertisement.instance.ShowReward(() =>
            {
                ReduceTimeProcess();
                Tracking.instance.AdsRevenue("Barrier");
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

    public void UnlockFenceWithSuperCash()
    {
        int superCash = controller.GetSuperCash;
        // Price scales with time left: superCashPrice 50 with 30 of 120 seconds left gives 0.25,
        // then 12.5, rounded up to 13.
        float percent = properties.remaining / (float)properties.duration;
        int cost = Mathf.CeilToInt(properties.superCashPrice * percent);

        if (cost > superCash)
        {
            Notify.instance.ShowNotification("Not enough cash.");
            Sound.instance.Play("Notification");
        }
        else
        {
            // Super cash is deducted only after the player confirms.
            Confirm.instance.ShowConfirm(() =>
            {
                controller.SetSuperCash(-cost);
                StopAllCoroutines();
                Unlock();
                Tracking.instance.SuperCashUseUnlockBarrier(cost, properties.superCashPrice / 50);
            },
            "Do you want to remove barrier for <color=#5CEC1FFF>" + cost.ToString() + "</color> super cash?");
        }
    }

    private void Unlock()
    {
        properties.remaining = 0;
        unlockButton.gameObject.SetActive(true);

        processLayout.SetActive(false);
        description.SetActive(true);

        CanUnlock(true);
    }

    private void Display()
    {
        float percent = 0.0f;

        Vector2 size = Vector2.zero;

        processTimeLabel.text = Utilities.ConvertTime(properties.remaining);

        size = processFillBar.size;

        // The bar is never narrower than its height: a 4 by 1 bar with 10% left computes 0.4,
        // which is then clamped up to 1.
        percent = properties.remaining / (float)properties.duration;
        size.x = percent * fillBarWidth;
        size.x = Mathf.Clamp(size.x, fillBarHeight, fillBarWidth);

        processFillBar.size = size;

        superCashPriceLabel.text = Mathf.CeilToInt(properties.superCashPrice * percent).ToString();
    }

    private IEnumerator Process()
    {
        reducedTimeLabel.text = "-" + Utilities.ConvertTime(properties.reduced);
        superCashPriceLabel.text = properties.superCashPrice.ToString();

        while (properties.remaining > 0)
        {
            Display();

            yield return waitForSeconds;

            // Return may set remaining to zero during the wait, so it is checked again to keep it
            // from going negative.
            if (properties.remaining > 0)
            {
                properties.remaining -= 1;
            }
        }

        Unlock();
    }

    public void Return(int seconds)
    {
        // Shortens only a running countdown, clamped at zero: 50 left minus 80 gives 0, and the
        // Process loop then calls Unlock after its current wait.
        if (properties.process && properties.remaining > 0)
        {
            properties.remaining = properties.remaining - seconds >= 0 ? properties.remaining - seconds : 0;
        }
    }
}
