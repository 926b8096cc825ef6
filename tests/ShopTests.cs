/*
 * Tests the boosts, the inventory, the shop and its packs, and how purchases and free rewards
 * depend on the time server and on payment. Online points the WWW_HOST environment variable at a
 * local TimeServer for its lifetime, so only steps run inside it see a connection.
 * InAppPurchase.SetPaid and MyAdvertisement.failVideos decide whether store payments and videos
 * succeed. StarterPackBought and OfferExpertPacks set up state several tests share. The tests then
 * check credited super cash, inventory counts, boost multipliers and which shop panels stay
 * active.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Boosts, inventory, shop, special packs and the outside services (issue 6).</summary>
public class ShopTests
{
    /// <summary>
    /// Opens the shop at its free-cash rectangle; most shop scripts start with this step.
    /// </summary>
    private const string Booth = "tap Shop.OpenShop Graphic/popup.shopPopup/freeCashRect";

    /// <summary>The time server on a free port, with WWW sent to it until disposed.</summary>
    private sealed class Online : IDisposable
    {
        /// <summary>
        /// Each instance runs its own server; the class summary says it takes a free port.
        /// </summary>
        private readonly TimeServer server = new TimeServer();

        public Online()
        {
            // Set in the constructor, so every request made while the instance lives goes to the
            // local server.
            System.Environment.SetEnvironmentVariable("WWW_HOST", server.Host);
        }

        public void Dispose()
        {
            // The host variable is cleared before the server stops, so code run afterwards sees no
            // connection.
            System.Environment.SetEnvironmentVariable("WWW_HOST", null);
            server.Dispose();
        }
    }

    /// <summary>
    /// Reads the text of the notification label, where refusals and results are reported.
    /// </summary>
    private static string Notice(Play play) => play.Label("Notify/notificationLabel");

    /// <summary>A run whose paid starter pack gave three stacks of three boosts, x2, x4 and x10 for an hour.</summary>
    private static Play StarterPackBought()
    {
        Play play = new Play();
        // Payment stays switched on for the rest of the run; the purchase happens inside Online so
        // it passes the connection check.
        InAppPurchase.SetPaid(true);
        using (new Online())
            play.Run(Booth, "tap SpecialPack.BuyStartPack", "wait 0.1", "tap Shop.CloseShop");
        return play;
    }

    /// <summary>The expert pack offers, as a hire by video or a chest bought with super cash leads to them.</summary>
    private static void OfferExpertPacks()
    {
        // Shows both expert pack popups directly, in place of the hire or chest that leads to them
        // in play.
        Play.Find<Graphic>().ShowPopup(true, Graphic.Dialog.ExpertPack1);
        Play.Find<Graphic>().ShowPopup(true, Graphic.Dialog.ExpertPack2);
    }

    [Fact]
    public void AdBoostAddsItsTimeUpToTheCapAndCountsDown()
    {
        using Play play = new Play();
        play.Run("tap Boost.OpenBoostPopup", "tap Boost.AddAdsBoost");

        // The countdown's first second starts at once.
        Assert.Equal(7199, Boost.instance.AdsBoostRemaining);
        // An ad boost on its own gives x2, shown with its two hours left.
        Assert.Equal(2f, Boost.instance.BoostEffective);
        Assert.Equal("x2", play.Label("Boost/boostTotalLabel"));
        Assert.Equal("2h 00m", play.Label("Boost/boostRemaining"));

        play.Run("wait 3");
        // Three seconds later the countdown has dropped by three.
        Assert.Equal(7196, Boost.instance.AdsBoostRemaining);

        play.Run("tap Boost.AddAdsBoost", "tap Boost.AddAdsBoost", "tap Boost.AddAdsBoost", "tap Boost.AddAdsBoost");
        // Four more ads would bring 7196 + 4 × 7200 = 35,996 s, so the time stops at the 28,800 s
        // cap.
        Assert.Equal(28800, Boost.instance.AdsBoostRemaining);
        // At the cap the popup offers no bonus time and the fill bar is 380 wide.
        Assert.Equal("for an additional 0s", play.Label("Graphic/popup.boostPopup/boostTimeBonus"));
        Assert.Equal(380f, SceneBuilder.FindPath("Graphic/popup.boostPopup/fillBarOuter").GetComponent<RectTransform>().sizeDelta.x);

        // Away for all but three seconds of it.
        play.RestartWithEditedSave(data =>
        {
            Database.Mine mine = data.mine[0];
            // 28,797 of the 28,800 s are spent away, leaving about 3, so waiting 4 ends the boost.
            mine.offline = DateTime.Now.AddSeconds(-28797).ToString();
            data.mine[0] = mine;
        });
        play.Run("wait 4");
        Assert.Equal("BOOST", play.Label("Boost/boostRemaining"));
        Assert.Equal(1f, Boost.instance.BoostEffective);
    }

    [Fact]
    public void AdBoostMultipliesWhatTheWarehousePaysIn()
    {
        using Play play = new Play();
        play.Run("tap Boost.OpenBoostPopup", "tap Boost.AddAdsBoost", "tap Boost.CloseBoostPopup", "tap Controller.UnlockMineShaftWithCash", "tap MineShaft.StartMining", "wait 12",
            "click Elevator.appointButton", "wait 3", "click Warehouse.appointButton", "wait 8");

        // 100 - 10 for the shaft + twice the shaft's 20.
        Assert.Equal("130", play.Label("Graphic/mainScreen.cash"));
    }

    [Fact]
    public void AdBoostTimeGrowsByThePrestigeTowerShare()
    {
        using Play play = new Play();
        // With the ad boost time skill at 30, 7200 s × 1.3 = 9360 s, which is 2h 36m.
        play.RestartWithEditedSave(data => data.skill.adsBoostTime = 30);
        play.Run("tap Boost.OpenBoostPopup", "tap Boost.AddAdsBoost");

        // 2 h and 30 % more.
        Assert.Equal("2h 36m", play.Label("Boost/boostRemaining"));
    }

    [Fact]
    public void AFailedAdGivesNoBoost()
    {
        using Play play = new Play();
        // Every video fails, so the reward is withheld and the notice says so.
        MyAdvertisement.instance.failVideos = true;
        play.Run("tap Boost.OpenBoostPopup", "tap Boost.AddAdsBoost");

        Assert.Equal(0, Boost.instance.AdsBoostRemaining);
        Assert.Equal("No video rewarded.", Notice(play));
    }

    [Fact]
    public void InventoryListsItemsAndUsingOneStartsItsBoostUntilItRunsOut()
    {
        using Play play = StarterPackBought();
        play.Run("tap Controller.InventoryDisplay");
        string shown = play.session.Show();
        Assert.Contains("x10 income", shown);
        // The scene dump shows each inventory slot with its count; slot 3 holds 3.
        Assert.Contains("InventoryItem(Clone)/InventoryItem[3]: 3", shown);

        play.Run("tap Inventory.UseItem 0", "tap Inventory.UseItem 1");
        // Using items 0 and 1 takes one from each of the first two stacks: 3, 3, 3 becomes 2, 2,
        // 3.
        Assert.Equal(new[] { 2, 2, 3 }, Inventory.instance.Items.ConvertAll(item => item.itemCount));
        // Item boosts add: x2 and x4 make x6.
        Assert.Equal(6f, Boost.instance.BoostEffective);
        Assert.Equal("x6", play.Label("Graphic/popup.inventoryPopup/boostEnabledPanel/inventoryBoostEffective"));

        // Away for all but ten seconds of the hour both boosts last: stamps keep whole seconds.
        play.RestartWithEditedSave(data =>
        {
            Database.Mine mine = data.mine[0];
            mine.offline = DateTime.Now.AddSeconds(-3590).ToString();
            data.mine[0] = mine;
        });
        // Just after the restart both item boosts still have about ten seconds left, so waiting 12
        // ends them.
        Assert.Equal(6f, Boost.instance.BoostEffective);
        play.Run("wait 12");
        Assert.Empty(Boost.instance.ItemBoosts);
        Assert.Equal(1f, Boost.instance.BoostEffective);

        // A video in the second after an item runs out: the item still goes, the ad boost stays.
        play.Run("tap Controller.InventoryDisplay", "tap Inventory.UseItem 0");
        // Item 0 is left two seconds, so it expires during the waits between the two ad taps.
        play.RestartWithEditedSave(data => data.mine[0].itemBoost[0].boostRemaining = 2);
        play.Run("tap Boost.OpenBoostPopup", "wait 0.5", "tap Boost.AddAdsBoost", "wait 1", "tap Boost.AddAdsBoost", "wait 2");
        Assert.Empty(Boost.instance.ItemBoosts);
        Assert.Equal(2f, Boost.instance.BoostEffective);
    }

    [Fact]
    public void ItemAdForeverAndIdleBoostsMultiply()
    {
        using Play play = StarterPackBought();
        play.Run("tap Controller.InventoryDisplay", "tap Inventory.UseItem 0", "tap Inventory.UseItem 1", "tap Boost.OpenBoostPopup", "tap Boost.AddAdsBoost");
        // (2 + 4) items times the x2 ad.
        Assert.Equal(12f, Boost.instance.BoostEffective);

        using (new Online())
            play.Run(Booth, "tap SpecialPack.BuyPurplePack", "wait 0.1");
        // The purple pack's forever x2 multiplies the rest; its idle x2 is for offline cash only.
        Assert.Equal(24f, Boost.instance.BoostEffective);
        Assert.Equal("x24", play.Label("Boost/boostTotalLabel"));
        Assert.Equal("x2", play.Label("Boost/idleCashBoostLabel"));
    }

    [Fact]
    public void ShopSellsBoostsAndCashForSuperCashThroughConfirm()
    {
        using Play play = new Play();
        // With no super cash the first product is refused with a notice and no confirm dialog.
        play.Run(Booth, "tap Shop.SelectProduct 0");
        Assert.Equal("Not enough cash.", Notice(play));
        Assert.False(Confirm.instance.isShowing);

        // 300 super cash less the first product's price leaves the 250 checked below.
        Play.Give(0, 300);
        play.Run("tap Shop.SelectProduct 0");
        Assert.True(Confirm.instance.isShowing);
        play.Run("tap Confirm.ButtonYes");
        Item item = Assert.Single(Inventory.instance.Items);
        // The bought item is a single x2 boost lasting 3600 s.
        Assert.Equal((2, 3600, 1), (item.boostEffective, item.boostDuration, item.itemCount));
        Assert.Equal(250, Controller.instance.GetSuperCash);

        // Instant cash is the shop's factor times 12 h of idle income, at least 1000.
        play.Run("tap Shop.SelectProduct 2", "tap Confirm.ButtonYes", "tap Shop.SelectCoinPack 0", "tap Confirm.ButtonYes");
        Assert.Equal("1.35K", play.Label("Graphic/mainScreen.cash"));
        // Product 2 and coin pack 0 together cost 130 super cash: 250 becomes 120.
        Assert.Equal(120, Controller.instance.GetSuperCash);
    }

    [Fact]
    public void FreeSuperCashIsFreeOnceThenThreeAdsThenLocked()
    {
        using Play play = new Play();
        // The first claim gives 5 super cash without showing an ad.
        play.Run(Booth, "tap Shop.WatchAdsToGetSuperCash");
        Assert.Equal(5, Controller.instance.GetSuperCash);
        Assert.Equal(0, MyAdvertisement.instance.shown);

        // Three ad claims add 5 each, taking 5 to 20, and then the button locks.
        play.Run("tap Shop.WatchAdsToGetSuperCash", "tap Shop.WatchAdsToGetSuperCash", "tap Shop.WatchAdsToGetSuperCash");
        Assert.Equal(20, Controller.instance.GetSuperCash);
        Assert.Equal(3, MyAdvertisement.instance.shown);
        Assert.Equal("not interactable\n", play.session.Run("click Shop.superCashAds.watchAdsButton"));
        Assert.Equal("4h 00m", play.Label("Graphic/popup.shopPopup/superCashAds.cooldownRemaining"));
        // The cooldown label counts down: two seconds in, it reads 3h 59m.
        play.Run("wait 2");
        Assert.Equal("3h 59m", play.Label("Graphic/popup.shopPopup/superCashAds.cooldownRemaining"));
    }

    [Fact]
    public void TheAdLockoutEndsFourHoursAfterTheThirdAd()
    {
        using Play play = new Play();
        // One free claim and three ad claims hit the lockout.
        play.Run(Booth, "tap Shop.WatchAdsToGetSuperCash", "tap Shop.WatchAdsToGetSuperCash", "tap Shop.WatchAdsToGetSuperCash", "tap Shop.WatchAdsToGetSuperCash");
        play.Run("quit");
        // The last-ad stamp in PlayerPrefs is set just past four hours ago before a new session
        // opens on the same folder.
        PlayerPrefs.SetString("LastWatchAds", DateTime.Now.AddHours(-4).AddMinutes(-1).ToString());
        play.session = new Session(play.folder);

        play.Run(Booth, "tap Shop.WatchAdsToGetSuperCash");
        // The lockout is over, so this claim counts as the first bonus ad and takes super cash
        // from 20 to 25.
        Assert.Equal(1, Play.Find<Shop>().BonusAdsCount);
        Assert.Equal(25, Controller.instance.GetSuperCash);
    }

    [Fact]
    public void TheFreeClaimReopensWhenTheTimeServerSaysANewDay()
    {
        using Play play = new Play();
        play.Run(Booth, "tap Shop.WatchAdsToGetSuperCash");
        play.Run("quit");
        // The free claim's stamp is put one day back.
        PlayerPrefs.SetString("LastGetAds", DateTime.Now.AddDays(-1).ToString());

        // Offline the day can't be known, so the claim stays used.
        play.session = new Session(play.folder);
        Assert.Equal(1, Play.Find<Shop>().FreeSuperCash);

        using (new Online())
        {
            // Restarting inside Online lets the shop ask the time server; the wait gives the
            // answer time to arrive.
            play.Restart();
            play.Run("wait 0.1");
            Assert.Equal(0, Play.Find<Shop>().FreeSuperCash);
        }
    }

    [Fact]
    public void AnUnpaidStoreGrantsNothing()
    {
        using Online online = new Online();
        using Play play = new Play();
        OfferExpertPacks();
        // Every paid product is tried while payment is off.
        play.Run(Booth, "tap Shop.BuySuperCash 0", "tap Shop.RemoveAds", "tap SpecialPack.BuyStartPack", "tap SpecialPack.BuyPurplePack",
            "tap SpecialPack.BuyGoldPack", "tap SpecialPack.BuyExpertPack", "tap SpecialPack.BuyExpertPack1", "tap SpecialPack.BuyPresidentPack",
            "tap SpecialPack.BuyPutinPack", "tap SpecialPack.BuyTrumpPack", "tap SpecialPack.BuyUnPack", "tap SpecialPack.BuyEventPack", "wait 0.5");

        // Each purchase fails, so no super cash, items, cards or boosts are credited and the start
        // pack stays on offer.
        Assert.Equal("Purchase failed.", Notice(play));
        Assert.Equal(0, Controller.instance.GetSuperCash);
        Assert.Empty(Inventory.instance.Items);
        Assert.Empty(Manager.instance.Cards);
        Assert.Equal(1f, Boost.instance.BoostEffective);
        Assert.True(SceneBuilder.FindPath("Graphic/popup.shopPopup/startPack").activeSelf);
    }

    [Fact]
    public void PaidPurchasesCreditSuperCashAndRemoveAdsForGood()
    {
        using Online online = new Online();
        using Play play = new Play();
        play.Run(Booth);
        // Prices are shown before any payment is enabled.
        Assert.Equal("$4.99", play.Label("Graphic/popup.shopPopup/purchasedBooth[1]/purchasedBooth[1][2]/purchasedBooth[1][2][0]"));
        InAppPurchase.SetPaid(true);
        play.Run("tap Shop.BuySuperCash 1", "tap Shop.RemoveAds", "wait 0.5");

        // BuySuperCash 1 alone credits 550 super cash.
        Assert.Equal(550, Controller.instance.GetSuperCash);
        Assert.Equal("Purchase Complete.", Notice(play));
        play.Restart();
        play.Run(Booth, "tap Controller.InventoryDisplay", "tap Controller.CloseInventoryPopup");
        // After a restart and reopening the shop, the remove-ads panel stays hidden.
        Assert.False(SceneBuilder.FindPath("Graphic/popup.shopPopup/removeAds").activeSelf);
    }

    [Fact]
    public void EachPackGivesItsContentOnceAndHides()
    {
        using Online online = new Online();
        using Play play = new Play();
        play.Run(Booth);
        Assert.Equal("$2.99", play.Label("Graphic/popup.shopPopup/startedPackPrice"));
        InAppPurchase.SetPaid(true);
        play.Run("tap SpecialPack.BuyStartPack", "wait 0.1");
        // Once bought, a pack's button is no longer interactable.
        Assert.Equal("not interactable\n", play.session.Run("tap SpecialPack.BuyStartPack"));

        // The start pack gives 1500 super cash and three stacks of three items.
        Assert.Equal(1500, Controller.instance.GetSuperCash);
        Assert.Equal(new[] { 3, 3, 3 }, Inventory.instance.Items.ConvertAll(item => item.itemCount));
        Assert.False(SceneBuilder.FindPath("Graphic/popup.shopPopup/startPack").activeSelf);

        play.Run("tap SpecialPack.BuyPurplePack", "tap SpecialPack.BuyGoldPack", "wait 0.1");
        Assert.Equal(2, Boost.instance.ForeverBoost);
        Assert.Equal(2, Boost.instance.IdleCashBoost);
        Assert.False(SceneBuilder.FindPath("Graphic/popup.shopPopup/purplePack").activeSelf);
        Assert.False(SceneBuilder.FindPath("Graphic/popup.shopPopup/goldPack").activeSelf);

        play.Run("tap SpecialPack.BuyPutinPack", "wait 0.1");
        // Buying this pack hides a second panel as well.
        Assert.False(SceneBuilder.FindPath("Graphic/popup.shopPopup/putinPack").activeSelf);
        Assert.False(SceneBuilder.FindPath("Graphic/popup.shopPopup/presidentPack").activeSelf);
        play.Run("tap SpecialPack.BuyTrumpPack", "tap SpecialPack.BuyUnPack", "tap SpecialPack.BuyEventPack", "wait 0.1");
        Assert.False(SceneBuilder.FindPath("Graphic/popup.shopPopup/managersPack").activeSelf);
        // The last pack of this group adds 20,000 event points, read through _Database.
        Assert.Equal(20000, _Database.instance.GetData.eventPoints);
    }

    [Fact]
    public void ExpertPacksGiveTenCardsOfEachChestSkillOnItsStation()
    {
        using Online online = new Online();
        using Play play = new Play();
        InAppPurchase.SetPaid(true);
        OfferExpertPacks();
        // The wait lets the card reveal finish before the popup closes; the first expert pack
        // gives five cards.
        play.Run("tap SpecialPack.BuyExpertPack", "wait 3", "tap Gacha.CloseGachaPopup");
        Assert.Equal(5, Manager.instance.Cards.Count);

        // The second pack holds the chest's skills from the sixth on: the instant cash ones.
        play.Run("tap SpecialPack.BuyExpertPack1", "wait 3");
        Assert.Equal("+10", play.Label("Graphic/popup.gachaPopup/card1/properties[1].cardCount"));
        // The cards after the first five are the two instant cash skills, each on its own station.
        Assert.Equal(new[] { (Skill.InstantCashToWarehousePerSeconds, Position.Warehouse), (Skill.InstantCashToElevatorPerSeconds, Position.Elevator) },
            Manager.instance.Cards.Skip(5).Select(card => (card.skill, card.position)));
        // Ten cards are levels 1 and 2 (1 + 5) and 4 towards level 3.
        Assert.All(Manager.instance.Cards, card => Assert.Equal((2, 4), (card.level, card.leftCard)));
    }

    [Fact]
    public void OfflineTheConnectionCheckRefusesWithItsNotice()
    {
        using Play play = new Play();
        InAppPurchase.SetPaid(true);
        // Without Online no host is set, so the purchase stops at the connection check and never
        // reaches the store's request list.
        play.Run(Booth, "tap Shop.BuySuperCash 0", "wait 0.1");

        Assert.Equal("No internet connection.", Notice(play));
        Assert.Empty(InAppPurchase.instance.requested);
        Assert.Equal(0, Controller.instance.GetSuperCash);
    }
}
