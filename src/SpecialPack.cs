/*
 * Sells the shop's one-off packs and hides each offer once it is owned. Every Buy method first
 * checks the connection through network, then asks InAppPurchase for a product index. Only in the
 * purchase success callback does it notify, grant the pack through its Apply method, play a sound
 * and log the purchase with Tracking. Ownership is kept as PlayerPrefs flags that read 0 until
 * set. Most Apply methods set their flag and then call CheckSpecialOffer, which turns off the
 * panels of owned packs and of bundles that overlap them. OnEnable reruns that check and fills the
 * localized prices whenever the shop is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpecialPack : MonoBehaviour {

    public static SpecialPack instance = null;

    [SerializeField] private Graphic graphic;
    [SerializeField] private Gacha gacha;
    [SerializeField] private Network network;
    [SerializeField] private Text expertPack1Price;
    [SerializeField] private Text expertPack2Price;
    [SerializeField] private Text goldenPackPrice;
    [SerializeField] private Text purplePackPrice;
    [SerializeField] private Text startedPackPrice;
    [SerializeField] private Text[] eventPackPrice;
    [SerializeField] private GameObject permanent;
    [SerializeField] private GameObject goldPack;
    [SerializeField] private GameObject startPack;
    [SerializeField] private GameObject purplePack;
    [SerializeField] private GameObject restoreButton;

    [SerializeField] private GameObject presidentPack;
    [SerializeField] private GameObject managersPack;
    [SerializeField] private GameObject putinPack;
    [SerializeField] private GameObject trumpPack;
    [SerializeField] private GameObject unPack;
    [SerializeField] private Text presidentPackPrice;
    [SerializeField] private Text putinPackPrice;
    [SerializeField] private Text trumpPackPrice;
    [SerializeField] private Text unPackPrice;

    [SerializeField] private GameObject lablePack;
    [SerializeField] private GameObject hotDealPack;
    [SerializeField] private GameObject buttonHotDeal;
    [SerializeField] private Text goldenPackPriceHot;
    [SerializeField] private Text purplePackPriceHot;
    [SerializeField] private Text startedPackPriceHot;

    /// <summary>
    /// Holds the last copy read from Database in ApplyPack1, ApplyPack2 and ApplyPack3.
    /// </summary>
    private Database.Data data;

    /// <summary>
    /// PlayerPrefs keys for the starter pack and the two special packs.
    /// </summary>
    private string starterPack = "StarterPack";
    private string specialPack1 = "SpecialPack1";
    private string specialPack2 = "SpecialPack2";

    // ######################################## //
    public int StartedPack {
        get { return PlayerPrefs.GetInt(starterPack, 0); }
        // The setter ignores the assigned value and always stores 1, so a flag can be set but
        // never cleared through it. Every pack flag below works the same way.
        set { PlayerPrefs.SetInt(starterPack, 1); }
    }

    // ######################################## //
    public int SpecialPack1 {
        get { return PlayerPrefs.GetInt(specialPack1, 0); }
        set { PlayerPrefs.SetInt(specialPack1, 1); }
    }

    // ######################################## //
    public int SpecialPack2 {
        get { return PlayerPrefs.GetInt(specialPack2, 0); }
        set { PlayerPrefs.SetInt(specialPack2, 1); }
    }

    // ######################################## //
    public int PresidentPack {
        get { return PlayerPrefs.GetInt("PresidentPack", 0); }
        set { PlayerPrefs.SetInt("PresidentPack", 1); }
    }

    // ######################################## //
    public int PutinPack {
        get { return PlayerPrefs.GetInt("PutinPack", 0); }
        set { PlayerPrefs.SetInt("PutinPack", 1); }
    }

    // ######################################## //
    public int TrumpPack {
        get { return PlayerPrefs.GetInt("TrumpPack", 0); }
        set { PlayerPrefs.SetInt("TrumpPack", 1); }
    }

    // ######################################## //
    public int UnPack {
        get { return PlayerPrefs.GetInt("UnPack", 0); }
        set { PlayerPrefs.SetInt("UnPack", 1); }
    }

    // ######################################## //
    private void Awake() {
        instance = this;
        restoreButton.SetActive(false);

        // The hot deal button turns on once the saved session count reaches 2; CheckSpecialOffer
        // turns it off again once any starter or special pack is owned.
        if(PlayerPrefs.GetInt("NewUserSession", 0) >= 2) {
            buttonHotDeal.SetActive(true);
        } 
    }

    // ######################################## //
    private void OnEnable() {
        // This runs after Awake, so owned packs hide the hot deal button that Awake may have just
        // shown.
        CheckSpecialOffer();
        // The regular and hot-deal labels show the same price; the numbers are InAppPurchase
        // product indexes.
        purplePackPrice.text = purplePackPriceHot.text = InAppPurchase.instance.GetLocalizePrice(6);
        goldenPackPrice.text = goldenPackPriceHot.text = InAppPurchase.instance.GetLocalizePrice(7);
        startedPackPrice.text = startedPackPriceHot.text = InAppPurchase.instance.GetLocalizePrice(5);

        presidentPackPrice.text = InAppPurchase.instance.GetLocalizePrice(8);
        // All three single-manager pack labels show the price of product 9.
        putinPackPrice.text = trumpPackPrice.text = unPackPrice.text = InAppPurchase.instance.GetLocalizePrice(9);
    }

    // ######################################## //
    public void BuyEventPack() {
        // The purchase is only attempted once the connection check calls back, and the pack is
        // granted only in the purchase success callback.
        network.CheckInternetConnection(() => {
            InAppPurchase.instance.BuyProduct(11, () => {
                Notify.instance.ShowNotification("Purchase Complete.");
                ApplyPack4();
                Sound.instance.Play("Purchased");
                Tracking.instance.IAP("EventPack");
            });
        });
    }

    // ######################################## //
    public void BuyExpertPack() {
        network.CheckInternetConnection(() => {
            InAppPurchase.instance.BuyProduct(8, () => {
                Notify.instance.ShowNotification("Purchase Complete.");
                gacha.BuyBox(2);
                Sound.instance.Play("Purchased");
                Tracking.instance.IAP("ExpertPack");
            });
        });
    }

    // ######################################## //
    public void BuyExpertPack1() {
        network.CheckInternetConnection(() => {
            InAppPurchase.instance.BuyProduct(9, () => {
                Notify.instance.ShowNotification("Purchase Complete.");
                gacha.BuyBox(3);
                Sound.instance.Play("Purchased");
                Tracking.instance.IAP("ExpertPack1");
            });
        });
    }

    // ######################################## //
    public void BuyStartPack() {
        network.CheckInternetConnection(() => {
            InAppPurchase.instance.BuyProduct(5, () => {
                Notify.instance.ShowNotification("Purchase Complete.");
                ApplyPack3();
                Sound.instance.Play("Purchased");
                Tracking.instance.IAP("StarterPack");
            });
        });
    }

    // ######################################## //
    public void BuyGoldPack() {
        network.CheckInternetConnection(() => {
            InAppPurchase.instance.BuyProduct(7, () => {
                Notify.instance.ShowNotification("Purchase Complete.");
                ApplyPack2();
                Sound.instance.Play("Purchased");
                Tracking.instance.IAP("x2IdleCash");
            });
        });
    }

    // ######################################## //
    public void BuyPurplePack() {
        network.CheckInternetConnection(() => {
            InAppPurchase.instance.BuyProduct(6, () => {
                Notify.instance.ShowNotification("Purchase Complete.");
                ApplyPack1();
                Sound.instance.Play("Purchased");
                Tracking.instance.IAP("x2IdleCashBoostIncome");
            });
        });
    }

    // ######################################## //
    public void ApplyPack4() {
        _Database.Data data = _Database.instance.GetData;
        // The _Database record is read, given 20000 extra event points and written back as a
        // whole.
        data.eventPoints += 20000;
        _Database.instance.SetData(data);

        // Also grants a warehouse manager card: 20 added cards at level 0 with the
        // GiftPigAppearRate skill.
        ManagerCard managerCard = new ManagerCard();
        managerCard.position = Position.Warehouse;
        managerCard.addCard = managerCard.leftCard = 20;
        managerCard.skill = Skill.GiftPigAppearRate;
        managerCard.level = 0;
        Manager.instance.AddManagerCard(managerCard);
    }

    // ######################################## //
    public void ApplyPack3() {
        // Grants at most once: after StartedPack is set, a repeat call returns before anything is
        // given.
        if(StartedPack != 0) {
            return;
        }

        data = Database.instance.GetData;
        Controller.instance.SetSuperCash(1500);
        // Three boost stacks of one hour each (60 * 60 = 3600 s) with effects 2, 4 and 10, three
        // items of each.
        Inventory.instance.Add(new Item { itemTYPE = ItemTYPE.BoostIncome, boostDuration = 60 * 60, boostEffective = 2, itemCount = 3 });
        Inventory.instance.Add(new Item { itemTYPE = ItemTYPE.BoostIncome, boostDuration = 60 * 60, boostEffective = 4, itemCount = 3 });
        Inventory.instance.Add(new Item { itemTYPE = ItemTYPE.BoostIncome, boostDuration = 60 * 60, boostEffective = 10, itemCount = 3 });
        StartedPack = 1;
        CheckSpecialOffer();
    }

    // ######################################## //
    public void ApplyPack1() {
        data = Database.instance.GetData;
        // Both boosts are set to 2 rather than multiplied, in the saved record and in the live
        // Boost object, so the current session and later loads agree. Owning both special packs
        // still leaves each boost at 2.
        data.idleCashBoost = 2;
        data.foreverBoost = 2;
        Database.instance.SetData(data);

        SpecialPack1 = 1;

        Boost.instance.IdleCashBoost = 2;
        Boost.instance.ForeverBoost = 2;

        CheckSpecialOffer();
    }

    // ######################################## //
    public void ApplyPack2() {
        // Same as ApplyPack1, but only for the idle cash boost.
        data = Database.instance.GetData;
        data.idleCashBoost = 2;
        Database.instance.SetData(data);

        SpecialPack2 = 1;
        Boost.instance.IdleCashBoost = 2;
        CheckSpecialOffer();
    }

    // ######################################## //
    public void BuyPresidentPack() {
        network.CheckInternetConnection(() => {
            InAppPurchase.instance.BuyProduct(8, () => {
                Notify.instance.ShowNotification("Purchase Complete.");
                ApplyPresidentPack();
                Sound.instance.Play("Purchased");
                Tracking.instance.IAP("PresidentPack");
            });
        });
    }

    // ######################################## //
    public void BuyPutinPack() {
        network.CheckInternetConnection(() => {
            InAppPurchase.instance.BuyProduct(9, () => {
                Notify.instance.ShowNotification("Purchase Complete.");
                ApplyPutinPack();
                Sound.instance.Play("Purchased");
                Tracking.instance.IAP("PutinPack");
            });
        });
    }

    // ######################################## //
    public void BuyTrumpPack() {
        network.CheckInternetConnection(() => {
            InAppPurchase.instance.BuyProduct(10, () => {
                Notify.instance.ShowNotification("Purchase Complete.");
                ApplyTrumpPack();
                Sound.instance.Play("Purchased");
                Tracking.instance.IAP("TrumpPack");
            });
        });
    }

    // ######################################## //
    public void BuyUnPack() {
        network.CheckInternetConnection(() => {
            InAppPurchase.instance.BuyProduct(11, () => {
                Notify.instance.ShowNotification("Purchase Complete.");
                ApplyUnPack();
                Sound.instance.Play("Purchased");
                Tracking.instance.IAP("JongUnPack");
            });
        });
    }

    // ######################################## //
    public void ApplyPresidentPack() {
        // The bundle hires a president manager for all three positions; each single pack below
        // hires one.
        Manager.instance.HirePresidentManager(Position.Elevator);
        Manager.instance.HirePresidentManager(Position.MineShaft);
        Manager.instance.HirePresidentManager(Position.Warehouse);

        PresidentPack = 1;
        CheckSpecialOffer();
    }

    // ######################################## //
    public void ApplyPutinPack() {
        Manager.instance.HirePresidentManager(Position.Elevator);
        PutinPack = 1;
        CheckSpecialOffer();
    }

    // ######################################## //
    public void ApplyTrumpPack() {
        Manager.instance.HirePresidentManager(Position.Warehouse);
        TrumpPack = 1;
        CheckSpecialOffer();
    }

    // ######################################## //
    public void ApplyUnPack() {
        Manager.instance.HirePresidentManager(Position.MineShaft);
        UnPack = 1;
        CheckSpecialOffer();
    }

    // ######################################## //
    public void CheckSpecialOffer() {
        // Each rule here only hides panels; visibility is never restored, so panels stay as set in
        // the scene until a flag is found.
        if(StartedPack != 0) {
            startPack.SetActive(false);
        }

        if(SpecialPack2 != 0) {
            goldPack.SetActive(false);
        }

        if(SpecialPack1 != 0) {
            purplePack.SetActive(false);
        }

        // With both special packs owned, the label and the starter pack panel also hide, even if
        // the starter pack was never bought.
        if(SpecialPack2 != 0 && SpecialPack1 != 0) {
            lablePack.SetActive(false);
            startPack.SetActive(false);
        }

        // Owning any one of these three packs removes the hot deal button and closes its popup.
        if(StartedPack != 0 || SpecialPack1 != 0 || SpecialPack2 != 0) {
            buttonHotDeal.SetActive(false);
            ButtonHotDeal(false);
        }

        // Owning any single manager pack removes the president bundle.
        if(PutinPack != 0 || TrumpPack != 0 || UnPack != 0) {
            presidentPack.SetActive(false);
        }

        // The managers panel hides only when all three single packs are owned; the flags only ever
        // hold 0 or 1.
        if(PutinPack == 1 && TrumpPack == 1 && UnPack == 1) {
            managersPack.SetActive(false);
        }

        // Owning the bundle hides both the bundle and the managers panel.
        if(PresidentPack != 0) {
            presidentPack.SetActive(false);
            managersPack.SetActive(false);
        }

        if(PutinPack != 0) {
            putinPack.SetActive(false);
        }

        if(TrumpPack != 0) {
            trumpPack.SetActive(false);
        }

        if(UnPack != 0) {
            unPack.SetActive(false);
        }
    }

    // ######################################## //
    public void ButtonHotDeal(bool check) {
        // Shows or hides the hot deal popup; CheckSpecialOffer calls it with false.
        graphic.ShowPopup(check, Graphic.Dialog.HotDealPack);
    }

    // ######################################## //
    public void RestorePurchases() {
        // Passes the restore request straight to InAppPurchase.
        InAppPurchase.instance.RestorePurchases();
    }
}
