/*
 * Runs a repeating gift cycle. After an initial delay the piglet flies between random screen
 * points, returns to a resting point, hides for a cooldown and flies again. Each stage ends by
 * starting the next coroutine, so one stage runs at a time; ForceClose stops them all and restarts
 * at Cooldown. A click pauses movement through onFocus and opens a popup with either a cash gift
 * or a super cash ad, which is limited by a count and a timestamp kept in PlayerPrefs. Collecting
 * or cancelling sets collect, which ends the current flight early.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class PigletGift : MonoBehaviour
{
    /// <summary>
    /// Set once the current offer is taken or declined. It makes Flying break out and blocks
    /// further clicks until the next Flying resets it.
    /// </summary>
    private bool collect;
    /// <summary>
    /// True while the popup is open. Flying and Return stop moving, and the flight timer stops
    /// counting, while it is set.
    /// </summary>
    private bool onFocus;
    /// <summary>
    /// Tracks the model's current facing so Flip can toggle the flag and the x scale together.
    /// </summary>
    private bool facingRight;
    /// <summary>
    /// Percentage cut from cooldownTime in Cooldown.
    /// </summary>
    private int reduceTime;
    private float timing;
    private double idleCash;
    private Vector2 target;
    private RectTransform pigletModel;
    private WaitForSeconds waitForSeconds;

    /// <summary>
    /// Get PigAdsTime Through String
    /// </summary>
    private string pigAdsTime = "PigAdsTime";

    /// <summary>
    /// Ads Watched
    /// </summary>
    private string pigAdsCount = "PigAdsCount";

    #region Setting
    [SerializeField]
    private float returnSpeed;
    [SerializeField]
    private float flyingSpeed;
    [SerializeField]
    private float delayTime;
    [SerializeField]
    private float flyingTime;
    [SerializeField]
    private float superCashAdsRatio;
    [SerializeField]
    private double minCashBonus;
    [SerializeField]
    private int cooldownTime;
    [SerializeField]
    private int superCashAdsValue;
    [SerializeField]
    private int adsGiftValueTime;
    [SerializeField]
    private int freeGiftValueTime;
    public int ReduceTime { get { return reduceTime; } set { reduceTime = value; } }
    /// <summary>
    /// Number of super cash ads watched in the current window, kept in PlayerPrefs so it survives
    /// restarts.
    /// </summary>
    public int PigAdsCount { get { return PlayerPrefs.GetInt(pigAdsCount, 0); } set { PlayerPrefs.SetInt(pigAdsCount, value); } }
    /// <summary>
    /// Written as a time string when the count reaches three; ClickOnPiglet parses it back to
    /// measure the wait.
    /// </summary>
    public string PigAdsTime { get { return PlayerPrefs.GetString(pigAdsTime, string.Empty); } set { PlayerPrefs.SetString(pigAdsTime, value); } }
    #endregion
    #region Reference
    [SerializeField]
    private GameObject cashLayout;
    [SerializeField]
    private GameObject superCashLayour;
    [SerializeField]
    private RectTransform piglet;
    [SerializeField]
    private RectTransform screen;
    [SerializeField]
    private RectTransform[] resting;
    [SerializeField]
    private Graphic graphic;
    [SerializeField]
    private Button pigletButton;
    [SerializeField]
    private CollectItem collectItem;
    #endregion
    #region Initialize
    /// <summary>
    /// Must run before the cycle starts. It caches the first child of piglet, which Flip mirrors,
    /// and the one-second wait that Cooldown reuses, then starts Delay.
    /// </summary>
    public void Initialize()
    {
        facingRight = false;
        pigletModel = piglet.GetChild(0).GetComponent<RectTransform>();
        waitForSeconds = new WaitForSeconds(1);
        StartCoroutine(Delay());
    }

    private IEnumerator Delay()
    {
        yield return new WaitForSeconds(delayTime);
        StartCoroutine(Flying());
    }
    #endregion
    #region Logic
    private IEnumerator Flying()
    {
        // Each flight starts from a random resting point and clears the click state left by the
        // previous one.
        piglet.anchoredPosition = resting[UnityEngine.Random.Range(0, resting.Length)].localPosition;
        piglet.gameObject.SetActive(true);
        pigletButton.interactable = true;
        collect = false;
        timing = 0;

        target = RandomPosition();
        // Flips only when the target lies on the side opposite the current facing; an equal x
        // keeps the facing.
        if ((target.x > piglet.anchoredPosition.x && !facingRight) || (target.x < piglet.anchoredPosition.x && facingRight)) Flip();

        while (timing < flyingTime)
        {
            if (!onFocus)
            {
                timing += Time.deltaTime;
                piglet.anchoredPosition = Vector2.MoveTowards(piglet.anchoredPosition, target, Time.deltaTime * flyingSpeed);
                // Checked after the move, so a taken gift ends the flight on the next unfocused
                // frame and goes straight to Return.
                if (collect) break;
                // Exact equality works because MoveTowards returns the target itself once it is
                // within one step.
                if (piglet.anchoredPosition == target)
                {
                    target = RandomPosition();
                    if ((target.x > piglet.anchoredPosition.x && !facingRight) || (target.x < piglet.anchoredPosition.x && facingRight))
                        Flip();
                }
            }
            yield return null;
        }
        StartCoroutine(Return());
    }

    /// <summary>
    /// Moves back to a random resting point at returnSpeed, pausing while focused, then hands over
    /// to Cooldown.
    /// </summary>
    private IEnumerator Return()
    {
        target = resting[UnityEngine.Random.Range(0, resting.Length)].localPosition;
        if ((target.x > piglet.anchoredPosition.x && !facingRight) || (target.x < piglet.anchoredPosition.x && facingRight)) Flip();
        while (piglet.anchoredPosition != target)
        {
            if (!onFocus)
                piglet.anchoredPosition = Vector2.MoveTowards(piglet.anchoredPosition, target, Time.deltaTime * returnSpeed);
            yield return null;
        }
        StartCoroutine(Cooldown());
    }

    private IEnumerator Cooldown()
    {
        piglet.gameObject.SetActive(false);
        int cooldown = cooldownTime;
        // Example: cooldownTime 300 and reduceTime 20 give 300 - (int)(3 * 20) = 240 ticks. A
        // reduceTime of 100 or more leaves zero or less, and the wait is skipped.
        cooldown -= (int)((cooldown / 100f) * reduceTime);
        while (cooldown > 0)
        {
            // One tick per second through the cached wait object.
            yield return waitForSeconds;
            if (cooldown > 0) cooldown--;
        }
        StartCoroutine(Flying());
    }

    /// <summary>
    /// Acts only while the popup is open. It stops every stage coroutine, moves the piglet to a
    /// resting point, closes the popup and restarts at Cooldown, which hides the piglet.
    /// </summary>
    public void ForceClose()
    {
        if (!onFocus) return;
        onFocus = false;
        StopAllCoroutines();
        piglet.anchoredPosition = resting[UnityEngine.Random.Range(0, resting.Length)].localPosition;
        graphic.ShowPopup(false, Graphic.Dialog.PiggyBank);
        StartCoroutine(Cooldown());
    }

    public void ClickOnPiglet()
    {
        if (collect) return;
        onFocus = true;
        // The value 100 forces the cash offer whenever superCashAdsRatio is below 100. That
        // happens while three ads have been watched within the lockout window.
        int superCashAdsRandom = 100;
        if (PigAdsCount >= 3)
        {
            // After three ads, a new roll is allowed only once more than 43200 seconds (12 hours)
            // have passed since PigAdsTime; the count then restarts at zero.
            if (DateTime.Now.Subtract(Convert.ToDateTime(PigAdsTime)).TotalSeconds > 43200)
            {
                PigAdsCount = 0;
                superCashAdsRandom = UnityEngine.Random.Range(0, 101);
            }
        }
        else superCashAdsRandom = UnityEngine.Random.Range(0, 101);
        // The roll is 0 to 100. Above the ratio the cash gift is shown; at or below it the super
        // cash ad is offered. With a ratio of 30, a roll of 25 offers the ad and 31 shows cash.
        if (superCashAdsRandom > superCashAdsRatio)
        {
            idleCash = Controller.instance.GetIdleCash();
            // Idle cash is raised to at least minCashBonus, and the popup shows the free gift
            // multiple of it.
            if (idleCash < minCashBonus) idleCash = minCashBonus;
            graphic.CashPiggyBankDisplay(idleCash * freeGiftValueTime);
        }
        cashLayout.SetActive(superCashAdsRandom > superCashAdsRatio);
        superCashLayour.SetActive(superCashAdsRandom <= superCashAdsRatio);
        graphic.ShowPopup(true, Graphic.Dialog.PiggyBank);
        Sound.instance.Play("Popup");
    }

    /// <summary>
    /// Shared by both gift buttons. It ends this flight's offer, recomputes idle cash with the same
    /// minimum as the display, and hands factor times that amount to collectItem from the piglet's
    /// transform.
    /// </summary>
    private void Collect(int factor)
    {
        collect = true;
        onFocus = false;
        pigletButton.interactable = false;
        idleCash = Controller.instance.GetIdleCash();
        if (idleCash < minCashBonus) idleCash = minCashBonus;
        collectItem.Collect(idleCash * factor, piglet.transform);
        Sound.instance.Play("Collect");
        graphic.ShowPopup(false, Graphic.Dialog.PiggyBank);
    }

    public void CollectFreeGift()
    {
        Collect(freeGiftValueTime);
    }

    /// <summary>
    /// The ad multiple is paid only in the success callback. A failed or unavailable ad just
    /// notifies the player and leaves the popup open.
    /// </summary>
    public void CollectAdsGift()
    {
        if (MyAdvertisement.instance.IsReady())
        {
            MyAdvertisement.instance.ShowReward(() => {
                Collect(adsGiftValueTime);
                Tracking.instance.AdsRevenue("Coin_Drone");
            },() => {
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
    /// Picks a point within the screen rect's size, centred on zero. A 1080 by 1920 rect gives x in
    /// -540..540 and y in -960..960.
    /// </summary>
    private Vector2 RandomPosition()
    {
        float bgWidth = screen.rect.width;
        float bgHeight = screen.rect.height;
        float x = UnityEngine.Random.Range(-(bgWidth / 2), (bgWidth / 2));
        float y = UnityEngine.Random.Range(-(bgHeight / 2), (bgHeight / 2));
        return new Vector2(x, y);
    }

    /// <summary>
    /// Mirrors the model child by negating its x scale and keeps facingRight in step.
    /// </summary>
    private void Flip()
    {
        facingRight = !facingRight;
        Vector3 scale = pigletModel.localScale;
        scale.x *= -1;
        pigletModel.localScale = scale;
    }
    #endregion
    #region Button
    /// <summary>
    /// Declines the offer the same way Collect does but pays nothing. The flight then ends and the
    /// cycle continues.
    /// </summary>
    public void Cancel()
    {
        collect = true;
        onFocus = false;
        pigletButton.interactable = false;
        graphic.ShowPopup(false, Graphic.Dialog.PiggyBank);
    }

    /// <summary>
    /// Cancel closes the popup right after the ad request, whatever its result; the reward arrives
    /// later through the callback.
    /// </summary>
    public void WatchAdsToGetSuperCash()
    {
        if (MyAdvertisement.instance.IsReady())
        {
            MyAdvertisement.instance.ShowReward(() => {
                PigAdsCount += 1;
                // The third watched ad stamps the current time, which starts the 12-hour lockout
                // checked in ClickOnPiglet.
                if (PigAdsCount >= 3)
                {
                    PigAdsTime = DateTime.Now.ToString();
                }
                Controller.instance.SetSuperCash(superCashAdsValue);
                Notify.instance.ShowNotification("Received " + superCashAdsValue.ToString() + " Super Cash");
                Sound.instance.Play("Purchased");
                Tracking.instance.AdsRevenue("SuperCash_Drone");
            },() => {
                Notify.instance.ShowNotification("No video rewarded.");
                Sound.instance.Play("Notification");
            });
        }
        else
        {
            Notify.instance.ShowNotification("No video rewarded.");
            Sound.instance.Play("Notification");
        }
        Cancel();
    }
    #endregion
}
