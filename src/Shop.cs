/*
 * Runs the in-game shop: it fills booth UI from product arrays, sells boosts and cash packs for
 * super cash, sells super cash through in-app purchases, and grants super cash for rewarded ads.
 * Start calls Initialize, which fetches server time and resets the daily free grant when the day
 * changes. OpenShop refreshes prices, booths and ad state before showing the popup. Ad limits
 * persist in PlayerPrefs under four keys, and after three bonus ads a four-hour countdown
 * coroutine locks the ad button.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class Shop : MonoBehaviour
{
    public enum ProductTYPE
    {
        Boost,
        SuperCash,
        InstantCash
    }

    /// <summary>
    /// One struct serves every product kind, and which fields matter depends on productTYPE:
    /// boostDuration and boostEffective for Boost, instantCashFactor for cash products, and
    /// superCash for store packs.
    /// </summary>
    [Serializable]
    public struct Product
    {
        public ProductTYPE productTYPE;
        public Sprite iconProduct;
        public Sprite iconBoost;
        public string appStoreID;
        public string googlePlayID;
        public int superCash;
        public int productPrice;
        public int boostDuration;
        public int boostEffective;
        public double instantCash;
        public float instantCashFactor;
    }

    [Serializable]
    public struct SuperCashAds
    {
        public int bonusSuperCash;
        public Text superCashBonus;
        public Text cooldownRemaining;
        public Button watchAdsButton;
        public GameObject free;
        public GameObject available;
        public GameObject unavailable;
        /// <summary>
        /// These badges are shown only while the daily free grant is still unclaimed.
        /// </summary>
        public GameObject[] notification;
    }

    [SerializeField] private Network network;
    [SerializeField] private Graphic graphic;
    [SerializeField] private RectTransform freeCashRect;
    [SerializeField] private GameObject chestInfoPopup;
    [SerializeField] private GameObject chestInfoOverlay;
    [SerializeField] private SuperCashAds superCashAds;
    /// <summary>
    /// Each product array is matched by index to its booth array below, so every booth array must
    /// be at least as long as its product array or Display throws.
    /// </summary>
    [SerializeField] private Product[] superCashProduct;
    [SerializeField] private Product[] coinProduct;
    [SerializeField] private Product[] purchasedProduct;
    [SerializeField] private GameObject[] superCashBooth;
    [SerializeField] private GameObject[] coinBooth;
    [SerializeField] private GameObject[] purchasedBooth;
    [SerializeField] private GameObject removeAds;

    /// <summary>
    /// These are the PlayerPrefs key names. The stored values survive restarts, so renaming a key
    /// loses the saved ad state.
    /// </summary>
    private string lastGetAds = "LastGetAds";
    private string lastWatchAds = "LastWatchAds";
    private string freeSuperCash = "FreeSuperCash";
    private string bonusAdsCount = "BonusAdsCount";

    /// <summary>
    /// This flag is true while a Cooldown coroutine is running, which keeps CheckAdsCount from
    /// starting a second one.
    /// </summary>
    private bool cooldown;
    /// <summary>
    /// Set from the server response in Initializing; it keeps its default value if the request
    /// fails.
    /// </summary>
    private DateTime current;
    private DateTime lastGet;
    private WaitForSeconds waitForSeconds;

    [SerializeField] private GameObject moreGame;

    /// <summary>
    /// A value of 0 means today's free grant is unclaimed and 1 means it has been taken;
    /// Initializing sets it back to 0 when the day changes.
    /// </summary>
    public int FreeSuperCash
    {
        get
        {
            return PlayerPrefs.GetInt(freeSuperCash, 0);
        }
        set
        {
            PlayerPrefs.SetInt(freeSuperCash, value);
        }
    }
    /// <summary>
    /// Counts rewarded ads watched after the free grant; once it reaches 3, the ad button stays
    /// locked until the cooldown ends.
    /// </summary>
    public int BonusAdsCount
    {
        get
        {
            return PlayerPrefs.GetInt(bonusAdsCount, 0);
        }
        set
        {
            PlayerPrefs.SetInt(bonusAdsCount, value);
        }
    }

    /// <summary>
    /// Written with DateTime.ToString and read back with Convert.ToDateTime, both using the current
    /// culture; an empty string means no grant has been recorded.
    /// </summary>
    public string LastGetAds
    {
        get
        {
            return PlayerPrefs.GetString(lastGetAds, string.Empty);
        }
        set
        {
            PlayerPrefs.SetString(lastGetAds, value);
        }
    }
    /// <summary>
    /// Marks when the current cooldown started; an empty string means no cooldown is active.
    /// </summary>
    public string LastWatchAds
    {
        get
        {
            return PlayerPrefs.GetString(lastWatchAds, string.Empty);
        }
        set
        {
            PlayerPrefs.SetString(lastWatchAds, value);
        }
    }

    private void Start()
    {
        // Created once here and reused on every tick of Cooldown, so no new wait object is
        // allocated each second.
        waitForSeconds = new WaitForSeconds(1f);
        Initialize();
    }

    public void Initialize()
    {
        StartCoroutine(Initializing());
        // The more-games object is shown only when the named app is not installed on the device.
        moreGame.SetActive(!Utilities.CheckAppInstallation("com.bud.farm.grass.idle.firm.hempire.miner.tycoon"));
    }

    IEnumerator Initializing()
    {
        // The response body is parsed below as a Unix timestamp in seconds.
        WWW www = new WWW("http://time.example/index.php?index=get_time");
        yield return www;

        // If the request fails, nothing is reset and the saved grant state is kept as it is.
        if (www.error == null)
        {
            current = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // The epoch plus the returned seconds is converted to local time, so it can be
            // compared with LastGetAds, which was saved from DateTime.Now.
            current = current.AddSeconds(Convert.ToDouble(www.text)).ToLocalTime();

            if (LastGetAds != string.Empty)
            {
                lastGet = Convert.ToDateTime(LastGetAds);
                // Only the day and month are compared. When either differs, FreeSuperCash goes
                // back to 0, the timestamp is cleared and the panel is refreshed.
                if (lastGet.Day != current.Day || lastGet.Month != current.Month)
                {
                    FreeSuperCash = 0;
                    LastGetAds = string.Empty;
                    CheckAdsCount();
                }
            }
            else
            {
                // No grant has been recorded yet, so this only refreshes the badges and the ad
                // panel.
                CheckAdsCount();
            }
        }
    }

    /// <summary>
    /// Fills each booth from the product at the same index. The layout is fixed: child 0 holds the
    /// main text, child 1's child 1 the icon, and child 2's child 0 the price, so a booth prefab
    /// with a different layout breaks these lookups. Instant cash is Controller's current instant
    /// cash times the factor; for example, 500 at factor 2 shows 1000.
    /// </summary>
    private void Display()
    {
        for (int i = 0; i < superCashProduct.Length; i++)
        {
            if (superCashProduct[i].productTYPE == ProductTYPE.Boost)
            {
                superCashBooth[i].transform.GetChild(0).GetComponent<Text>().text = Utilities.ConvertTime(superCashProduct[i].boostDuration);
            }
            if (superCashProduct[i].productTYPE == ProductTYPE.InstantCash)
            {
                // Product is a struct, so assigning through the array index updates the stored
                // element itself.
                superCashProduct[i].instantCash = Controller.instance.GetInstantCash() * superCashProduct[i].instantCashFactor;

                superCashBooth[i].transform.GetChild(0).GetComponent<Text>().text = Utilities.ConvertCash(superCashProduct[i].instantCash);
            }
            superCashBooth[i].transform.GetChild(2).GetChild(0).GetComponent<Text>().text = superCashProduct[i].productPrice.ToString();
            superCashBooth[i].transform.GetChild(1).GetChild(1).GetComponent<Image>().sprite = superCashProduct[i].iconProduct;
            superCashBooth[i].transform.GetChild(1).GetChild(1).GetComponent<Image>().SetNativeSize();
        }

        for (int i = 0; i < coinProduct.Length; i++)
        {
            coinProduct[i].instantCash = Controller.instance.GetInstantCash() * coinProduct[i].instantCashFactor;

            coinBooth[i].transform.GetChild(0).GetComponent<Text>().text = Utilities.ConvertCash(coinProduct[i].instantCash);
            coinBooth[i].transform.GetChild(2).GetChild(0).GetComponent<Text>().text = coinProduct[i].productPrice.ToString();
            coinBooth[i].transform.GetChild(1).GetChild(1).GetComponent<Image>().sprite = coinProduct[i].iconProduct;
            coinBooth[i].transform.GetChild(1).GetChild(1).GetComponent<Image>().SetNativeSize();
        }

        for (int i = 0; i < purchasedProduct.Length; i++)
        {
            purchasedBooth[i].transform.GetChild(0).GetComponent<Text>().text = purchasedProduct[i].superCash.ToString();
            purchasedBooth[i].transform.GetChild(1).GetChild(1).GetComponent<Image>().sprite = purchasedProduct[i].iconProduct;
            purchasedBooth[i].transform.GetChild(1).GetChild(1).GetComponent<Image>().SetNativeSize();
            // The localized price uses the same index that BuySuperCash passes to the store, so
            // the order of purchasedProduct must match the store's product order.
            purchasedBooth[i].transform.GetChild(2).GetChild(0).GetComponent<Text>().text = InAppPurchase.instance.GetLocalizePrice(i);
        }

        superCashAds.superCashBonus.text = superCashAds.bonusSuperCash.ToString();
    }

    /// <summary>
    /// Recomputes only the InstantCash entries of superCashProduct; coin packs are recomputed only
    /// in Display.
    /// </summary>
    private void UpdateInstantCash()
    {
        for (int i = 0; i < superCashProduct.Length; i++)
        {
            if (superCashProduct[i].productTYPE == ProductTYPE.InstantCash)
            {
                superCashProduct[i].instantCash = Controller.instance.GetInstantCash() * superCashProduct[i].instantCashFactor;
                superCashBooth[i].transform.GetChild(0).GetComponent<Text>().text = Utilities.ConvertCash(superCashProduct[i].instantCash);
            }
        }
    }

    /// <summary>
    /// These steps run before the popup opens, so it appears with current prices and ad state.
    /// While the free grant is unclaimed, the view is positioned at the free cash booth instead of
    /// the passed rect.
    /// </summary>
    public void OpenShop(RectTransform rect)
    {
        CheckShowRemoveAds();
        UpdateInstantCash();
        Display();
        CheckAdsCount();

        if (FreeSuperCash == 0)
            graphic.SetShopBoothPosition(freeCashRect);
        else
            graphic.SetShopBoothPosition(rect);

        graphic.ShowPopup(true, Graphic.Dialog.Shop);
    }

    private void CheckShowRemoveAds()
    {
        // If the "Paid" key exists at all, whatever its value, the remove-ads offer is hidden.
        removeAds.SetActive(!PlayerPrefs.HasKey("Paid"));
    }

    public void CloseShop()
    {
        chestInfoPopup.SetActive(false);
        chestInfoOverlay.SetActive(false);
        graphic.ShowPopup(false, Graphic.Dialog.Shop);
    }

    #region PURCHASE
    public void RemoveAds()
    {
        // The purchase starts only after the connectivity check, and its completion callback hides
        // the offer.
        network.CheckInternetConnection(() =>
        {
            InAppPurchase.instance.RemoveAds(() =>
            {
                Notify.instance.ShowNotification("Purchase Complete.");
                removeAds.SetActive(false);
                Sound.instance.Play("Purchased");
            });
        });
    }

    /// <summary>
    /// Compares the price with current super cash before confirming. The charge happens only in the
    /// confirm callback, using the price captured when the product was selected.
    /// </summary>
    public void SelectProduct(int index)
    {
        int productPrice = superCashProduct[index].productPrice;
        int superCash = Controller.instance.GetSuperCash;

        if (productPrice > superCash)
        {
            Notify.instance.ShowNotification("Not enough cash.");
            Sound.instance.Play("Notification");
        }
        else
        {
            Confirm.instance.ShowConfirm(() =>
            {
                BuyBoostAndInstantCash(index, productPrice);
            }, "Do you want to buy this item for <color=#5CEC1FFF>" + productPrice.ToString() + "</color> super cash?");
        }
    }

    public void SelectCoinPack(int index)
    {
        int productPrice = coinProduct[index].productPrice;
        int superCash = Controller.instance.GetSuperCash;

        if (productPrice > superCash)
        {
            Notify.instance.ShowNotification("Not enough cash.");
            Sound.instance.Play("Notification");
        }
        else
        {
            Confirm.instance.ShowConfirm(() =>
            {
                BuyCoin(index, productPrice);
            }, "Do you want to buy this coin pack for <color=#5CEC1FFF>" + productPrice.ToString() + "</color> super cash?");
        }
    }

    /// <summary>
    /// Grants the item first and charges last through SetSuperCash(-price), the same call this
    /// class uses with positive amounts for grants. A boost goes into the inventory as one
    /// BoostIncome item. Instant cash is recomputed at purchase time rather than taken from the
    /// displayed value.
    /// </summary>
    private void BuyBoostAndInstantCash(int index, int price)
    {
        Item item = new Item();
        if (superCashProduct[index].productTYPE == ProductTYPE.Boost)
        {
            item.boostDuration = superCashProduct[index].boostDuration;
            item.boostEffective = superCashProduct[index].boostEffective;
            item.itemTYPE = ItemTYPE.BoostIncome;
            item.itemCount = 1;

            Inventory.instance.Add(item);

            Notify.instance.ShowNotification("Item moved to inventory.");

            Tracking.instance.SuperCashUseBuyBoost(price, "Boost" + item.boostEffective + "_" + item.boostDuration);
        }
        if (superCashProduct[index].productTYPE == ProductTYPE.InstantCash)
        {
            double cash = superCashProduct[index].instantCashFactor * Controller.instance.GetInstantCash();
            Controller.instance.SetCash(cash);
            Notify.instance.ShowNotification("Purchase Complete.");
            Tracking.instance.SuperCashUseBuyCash(price, "x" + superCashProduct[index].instantCashFactor + "IdleCashIn12h");
        }
        Controller.instance.SetSuperCash(-price);

        Sound.instance.Play("Purchased");
    }

    /// <summary>
    /// Follows the same grant-then-charge order as the instant-cash branch above, applied to coin
    /// packs.
    /// </summary>
    private void BuyCoin(int index, int price)
    {
        double cash = coinProduct[index].instantCashFactor * Controller.instance.GetInstantCash();
        Debug.Log(cash);
        Controller.instance.SetCash(cash);
        Notify.instance.ShowNotification("Purchase Complete.");
        Tracking.instance.SuperCashUseBuyCash(price, "x" + coinProduct[index].instantCashFactor + "IdleCashIn12h");
        Controller.instance.SetSuperCash(-price);
        Sound.instance.Play("Purchased");
    }
    #endregion

    #region IAP
    /// <summary>
    /// The super cash granted is read from purchasedProduct at the same index that was passed to
    /// the store.
    /// </summary>
    public void BuySuperCash(int index)
    {
        network.CheckInternetConnection(() =>
        {
            InAppPurchase.instance.BuyProduct(index, () =>
            {
                Notify.instance.ShowNotification("Purchase Complete.");
                Controller.instance.SetSuperCash(purchasedProduct[index].superCash);
                Sound.instance.Play("Purchased");
                Tracking.instance.IAP("SuperCash_" + purchasedProduct[index].superCash.ToString());
            });
        });
    }
    #endregion

    #region Free Cash
    /// <summary>
    /// The first call after each daily reset grants the bonus without an ad and sets FreeSuperCash
    /// to 1; later calls need a rewarded ad. LastGetAds is written only when empty, so Initializing
    /// compares against the time of the first grant.
    /// </summary>
    public void WatchAdsToGetSuperCash()
    {
        if (FreeSuperCash == 0)
        {
            FreeSuperCash = 1;
            CheckAdsCount();

            if (LastGetAds == string.Empty)
            {
                LastGetAds = DateTime.Now.ToString();
            }

            Controller.instance.SetSuperCash(superCashAds.bonusSuperCash);
            Notify.instance.ShowNotification("Received " + superCashAds.bonusSuperCash + " Super Cash");
            Sound.instance.Play("Purchased");
        }
        else
        {
            if (MyAdvertisement.instance.IsReady())
            {
                MyAdvertisement.instance.ShowReward(() =>
                {
                    // The counter goes up only in the success callback, so a skipped or failed ad
                    // leaves it unchanged.
                    BonusAdsCount = BonusAdsCount + 1;
                    CheckAdsCount();

                    Controller.instance.SetSuperCash(superCashAds.bonusSuperCash);
                    Notify.instance.ShowNotification("Received " + superCashAds.bonusSuperCash + " Super Cash");
                    Sound.instance.Play("Purchased");
                    Tracking.instance.AdsRevenue("GetSuperCash");
                }, () =>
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
    }

    /// <summary>
    /// While the free grant is unclaimed, only the badges are updated. After it is claimed, three
    /// or more bonus ads trigger one of three outcomes: the cooldown clock starts, the counter
    /// resets if more than 14400 seconds (four hours) have passed, or the countdown coroutine
    /// resumes.
    /// </summary>
    private void CheckAdsCount()
    {
        int freeSuperCash = FreeSuperCash;
        if (freeSuperCash != 0)
        {
            int adsCount = BonusAdsCount;

            if (adsCount >= 3)
            {
                if (LastWatchAds == string.Empty)
                {
                    LastWatchAds = DateTime.Now.ToString();

                    if (!cooldown)
                    {
                        StartCoroutine(Cooldown());
                    }
                }
                else
                {
                    double diff = DateTime.Now.Subtract(Convert.ToDateTime(LastWatchAds)).TotalSeconds;

                    // For example, a last watch 15000 seconds ago is past 14400, so the counter
                    // clears and the lines below re-enable the button.
                    if (diff > 14400)
                    {
                        // The local copy is cleared as well, so the panel state set below uses the
                        // new count.
                        adsCount = 0;
                        BonusAdsCount = 0;
                        LastWatchAds = string.Empty;
                    }
                    else if (!cooldown)
                        StartCoroutine(Cooldown());
                }
            }

            superCashAds.free.SetActive(false);
            superCashAds.available.SetActive(adsCount < 3);
            superCashAds.unavailable.SetActive(adsCount >= 3);
            superCashAds.watchAdsButton.interactable = adsCount < 3;
        }

        for (int i = 0; i < superCashAds.notification.Length; i++)
        {
            superCashAds.notification[i].SetActive(freeSuperCash == 0);
        }
    }

    /// <summary>
    /// The remaining time is 14400 minus the seconds since LastWatchAds, clamped to 0 to 14400; for
    /// example, 1000 seconds elapsed leaves 13400. It counts down once per one-second wait without
    /// rechecking the clock, and at the end it clears the counter and timestamp and re-enables the
    /// button.
    /// </summary>
    private IEnumerator Cooldown()
    {
        cooldown = true;
        int duration = (int)DateTime.Now.Subtract(Convert.ToDateTime(LastWatchAds)).TotalSeconds;
        duration = Mathf.Clamp(14400 - duration, 0, 14400);
        while (duration > 0)
        {
            superCashAds.cooldownRemaining.text = Utilities.ConvertTime(duration);
            yield return waitForSeconds;
            duration--;
        }
        cooldown = false;
        BonusAdsCount = 0;
        LastWatchAds = string.Empty;
        superCashAds.available.SetActive(true);
        superCashAds.unavailable.SetActive(false);
        superCashAds.watchAdsButton.interactable = true;
    }
    #endregion
}
