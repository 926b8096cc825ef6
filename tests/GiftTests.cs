/*
 * Runs the main mine's side features through Play sessions and checks them as a player would see
 * them: which popups and buttons are active, label texts, saved cash and super cash, and what the
 * session prints, such as opened URLs and reminders. Open tests activeInHierarchy, so a child
 * counts as closed whenever its popup is. Shafts gives a billion cash and unlocks shafts, which
 * the drone and the rating popup need. Time passes only through wait commands and restarts.
 * Features tied to real dates are moved by backdating their stored times (PigAdsTime, LastGift)
 * rather than by waiting.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Gift drone, daily gifts, offers, settings, rating, social, back key and reminders.
/// </summary>
public class GiftTests
{
    private static bool Open(string path) => SceneBuilder.FindPath(path).activeInHierarchy;

    /// <summary>Money for the shafts, then that many shafts.</summary>
    private static void Shafts(Play play, int count)
    {
        // A billion covers every shaft these tests ask for.
        Play.Give(1000000000);
        for (int i = 0; i < count; i++)
            play.Run("tap Controller.UnlockMineShaftWithCash");
    }

    [Fact]
    public void DroneFromTheThirdShaftFliesAndPaysItsGifts()
    {
        using Play play = new Play();
        play.Run("tap DailyGifts.CloseDailyGiftPopup");
        Shafts(play, 3);

        // The drone arrives between 29 and 31 seconds: at 29 it is absent, at 31 it can be tapped.
        play.Run("wait 29");
        Assert.False(Open("PigletGift/piglet"));
        play.Run("wait 2", "tap PigletGift.ClickOnPiglet");
        Assert.True(Open("Graphic/popup.piggyBankPopup"));

        // No idle cash yet: the floor minCashBonus 100, times freeGiftValueTime 120.
        double cash = Play.SavedCash();
        // After five seconds the popup is closed and the drone is gone.
        play.Run("tap PigletGift.CollectFreeGift", "wait 5");
        Assert.False(Open("Graphic/popup.piggyBankPopup"));
        Assert.Equal(cash + 12000, Play.SavedCash());
        Assert.False(Open("PigletGift/piglet"));

        // Back after the cooldown; the video gift pays adsGiftValueTime 600.
        play.Run("wait 125", "tap PigletGift.ClickOnPiglet", "tap PigletGift.CollectAdsGift", "wait 5");
        // The video gift adds 100 x 600 = 60000, so 72000 in all.
        Assert.Equal(cash + 72000, Play.SavedCash());

        // Cancel pays nothing and still sends the drone away.
        play.Run("wait 125", "tap PigletGift.ClickOnPiglet", "tap PigletGift.Cancel", "wait 5");
        Assert.False(Open("Graphic/popup.piggyBankPopup"));
        Assert.False(Open("PigletGift/piglet"));
        Assert.Equal(cash + 72000, Play.SavedCash());
    }

    [Fact]
    public void DroneOffersSuperCashForAtMostThreeVideosIn12Hours()
    {
        using Play play = new Play();
        Shafts(play, 3);

        // A flight offers super cash on some rolls; three of its videos use the offer up.
        for (int flight = 0; Controller.instance.GetSuperCash < 15; flight++)
        {
            // The bound of 40 flights stops a run of unlucky rolls from looping forever. The first
            // flight waits 31 seconds, later ones the 130-second gap.
            Assert.True(flight < 40);
            play.Run(flight == 0 ? "wait 31" : "wait 130", "tap PigletGift.ClickOnPiglet");
            // Each offer taken pays 5 super cash, so 15 means three videos.
            play.Run(Open("Graphic/popup.piggyBankPopup/superCashLayour") ? "tap PigletGift.WatchAdsToGetSuperCash" : "tap PigletGift.Cancel");
        }
        Assert.Equal("15", play.Label("Graphic/mainScreen.superCash"));

        // Whatever the roll, the next flights offer cash only.
        for (int i = 0; i < 4; i++)
        {
            play.Run("wait 130", "tap PigletGift.ClickOnPiglet");
            Assert.True(Open("Graphic/popup.piggyBankPopup/cashLayout"));
            Assert.False(Open("Graphic/popup.piggyBankPopup/superCashLayour"));
            play.Run("tap PigletGift.Cancel");
        }

        // 12 hours on, the count starts again.
        PigletGift drone = Play.Find<PigletGift>();
        // Thirteen hours back is past the 12-hour window, so the next flight clears PigAdsCount.
        drone.PigAdsTime = DateTime.Now.AddHours(-13).ToString();
        play.Run("wait 130", "tap PigletGift.ClickOnPiglet");
        Assert.Equal(0, drone.PigAdsCount);
    }

    [Fact]
    public void DailyGiftCalendarPaysTheDaysGift()
    {
        using Play play = new Play();

        // Never claimed: the first launch offers day 1, 0.1 x the instant cash of 1000.
        Assert.True(Open("Graphic/popup.dailyGiftPopup"));
        Assert.Equal("100", play.Label("Graphic/popup.dailyGiftPopup/days[0].reward"));
        // Day 2 pays 10 super cash and day 3 an x2 boost lasting an hour.
        Assert.Equal("10", play.Label("Graphic/popup.dailyGiftPopup/days[1].reward"));
        Assert.Equal("x2 1h 00m", play.Label("Graphic/popup.dailyGiftPopup/days[2].reward"));

        play.Run("tap DailyGifts.Claim");
        Assert.False(Open("Graphic/popup.dailyGiftPopup"));
        // The claim adds 100 to the 100 the mine starts with.
        Assert.Equal("200", play.Label("Graphic/mainScreen.cash"));

        // Day 2 and 3 on the following days: super cash, then an item.
        for (int day = 2; day <= 3; day++)
        {
            // Setting LastGift a day back makes the next start offer the following day.
            Play.Find<DailyGifts>().LastGift = DateTime.Now.AddDays(-1);
            play.Restart();
            // days[day - 2] is the day claimed before, now marked as claimed.
            Assert.True(Open("Graphic/popup.dailyGiftPopup/days[" + (day - 2) + "].claimed"));
            play.Run("tap DailyGifts.Claim");
        }
        Assert.Equal("10", play.Label("Graphic/mainScreen.superCash"));
        // The day-3 item is the x2 boost lasting 3600 seconds.
        Assert.Contains(Inventory.instance.Items, item => item.boostEffective == 2 && item.boostDuration == 3600);

        Play.Find<DailyGifts>().LastGift = DateTime.Now.AddDays(-1);
        play.Restart();
        // Day 4 is dismissed unclaimed, and closing hides the popup all the same.
        play.Run("tap DailyGifts.CloseDailyGiftPopup");
        Assert.False(Open("Graphic/popup.dailyGiftPopup"));
    }

    [Fact]
    public void DailyGiftIsClaimedOnceADay()
    {
        using Play play = new Play();
        play.Run("tap DailyGifts.Claim");
        // A second Claim on the same day is refused, and cash stays at 200.
        Assert.Equal("not interactable\n", play.session.Run("tap DailyGifts.Claim"));
        Assert.Equal("200", play.Label("Graphic/mainScreen.cash"));

        play.Restart();
        // A restart on the same day shows no popup and still refuses Claim. DailyGift stays at 1
        // and no day-2 super cash is paid.
        Assert.False(Open("Graphic/popup.dailyGiftPopup"));
        Assert.Equal("not interactable\n", play.session.Run("tap DailyGifts.Claim"));
        Assert.Equal("0", play.Label("Graphic/mainScreen.superCash"));
        Assert.Equal(1, Play.Find<DailyGifts>().DailyGift);
    }

    [Fact]
    public void OffersFollowTheOfflinePopupFromTheSecondSession()
    {
        using Play play = new Play();
        // A trip to another mine in the first session is no second session.
        play.Run("tap DailyGifts.Claim");
        Play.Give(5000000);
        // Unlocking a second mine from the world map switches scene within the same session, and a
        // second later neither offer shows.
        play.Run("tap WorldMap.OpenWorldMap", "click WorldMap[0].mines[1].unlockButton", "wait 1");
        Assert.False(Open("Graphic/popup.starterPack"));
        Assert.False(Open("SpecialPack/buttonHotDeal"));

        play.Restart();
        play.Run("wait 1");
        // A restart counts as a second session: one second in, the starter pack and the hot-deal
        // button appear.
        Assert.True(Open("Graphic/popup.starterPack"));
        Assert.True(Open("SpecialPack/buttonHotDeal"));
        play.Run("tap PopupShow.ClosePopup");
        Assert.False(Open("Graphic/popup.starterPack"));

        // Managers hired through videos this session: the expert pack on coming back.
        PopupData.instance.hiredManagerByAds = 2;
        // Pause and resume count as coming back. With managers hired through ads, the expert pack
        // shows instead of the starter pack.
        play.Run("pause", "resume", "wait 1");
        Assert.True(Open("Graphic/popup.expertPack1"));
        Assert.False(Open("Graphic/popup.starterPack"));
    }

    [Fact]
    public void SettingsMuteSubscribeAndCheat()
    {
        using Play play = new Play();
        play.Run("tap DailyGifts.CloseDailyGiftPopup", "tap Controller.SettingDisplay");
        Assert.Equal("MUSIC ON", play.Label("Graphic/popup.settingPopup/settingPopup.musicLabel"));

        play.Run("tap Sound.MuteMusic", "tap Sound.MuteSound");
        Assert.Equal("MUSIC OFF", play.Label("Graphic/popup.settingPopup/settingPopup.musicLabel"));
        Assert.Equal("SOUND OFF", play.Label("Graphic/popup.settingPopup/settingPopup.soundLabel"));
        // Each mute method toggles, so the second MuteSound turns sound back on.
        play.Run("tap Sound.MuteSound");
        Assert.Equal("SOUND ON", play.Label("Graphic/popup.settingPopup/settingPopup.soundLabel"));

        play.Run("tap Sound.Subscribe");
        Assert.Equal("50", play.Label("Graphic/mainScreen.superCash"));
        // Subscribing pays 50 super cash, hides the settings popup's eighth child and opens one
        // URL.
        Assert.False(SceneBuilder.FindPath("Graphic/popup.settingPopup").transform.GetChild(7).gameObject.activeSelf);
        Assert.Single(Engine.openedUrls);

        for (int i = 0; i < 4; i++)
            play.Run("tap Sound.Cheat");
        Assert.Equal("100", play.Label("Graphic/mainScreen.cash"));
        // Four Cheat taps leave cash at 100; the fifth adds 100 cash and brings super cash to
        // 5000.
        play.Run("tap Sound.Cheat");
        Assert.Equal("200", play.Label("Graphic/mainScreen.cash"));
        Assert.Equal("5000", play.Label("Graphic/mainScreen.superCash"));
    }

    [Fact]
    public void MuteStateIsRestoredOnStart()
    {
        using Play play = new Play();
        play.Run("tap Controller.SettingDisplay", "tap Sound.MuteMusic", "tap Sound.Subscribe");
        play.Restart();

        play.Run("tap DailyGifts.CloseDailyGiftPopup", "tap Controller.SettingDisplay");
        // Music stays off, sound stays on because it was never muted, and the subscribe child
        // stays hidden.
        Assert.Equal("MUSIC OFF", play.Label("Graphic/popup.settingPopup/settingPopup.musicLabel"));
        Assert.Equal("SOUND ON", play.Label("Graphic/popup.settingPopup/settingPopup.soundLabel"));
        Assert.False(SceneBuilder.FindPath("Graphic/popup.settingPopup").transform.GetChild(7).gameObject.activeSelf);
    }

    [Fact]
    public void RatingAtTheFifthShaftAndTheSmallPopups()
    {
        using Play play = new Play();
        play.Run("tap DailyGifts.CloseDailyGiftPopup");
        Shafts(play, 4);
        // Four shafts are not enough; the fifth brings up the rating popup.
        Assert.False(Open("Graphic/popup.ratingPopup"));
        Shafts(play, 1);
        Assert.True(Open("Graphic/popup.ratingPopup"));

        play.Run("tap Rating.Rate 5", "wait 1");
        Assert.False(Open("Graphic/popup.ratingPopup"));
        Assert.StartsWith("market://", Engine.openedUrls.Single());
        Assert.Equal(1, Play.Find<Rating>().Rated);

        // Asked again from the settings, a lower rate gets the feedback layout.
        play.Run("tap Controller.SettingDisplay", "tap Sound.OpenRate", "tap Rating.Rate 3", "wait 1");
        // A 3 given from the settings shows the feedback layout and opens no second link.
        Assert.True(Open("Graphic/popup.ratingPopup/notGoodLayout"));
        Assert.Single(Engine.openedUrls);

        play.Run("tap Rating.Close", "tap MoreGame.MoreGamePopup true");
        Assert.True(Open("Graphic/popup.moreGamePopup"));
        play.Run("tap Controller.Download 0", "tap MoreGame.MoreGamePopup false");
        Assert.False(Open("Graphic/popup.moreGamePopup"));
        // Download 0 opened the only other URL.
        Assert.Equal(2, Engine.openedUrls.Count);

        play.Run("tap Graphic.SupportUsAds");
        Assert.Equal("Thank you for your support!!!", play.Label("Notify/notificationLabel"));
    }

    [Fact]
    public void SocialLogsInAndRewardsTheFirstShare()
    {
        using Play play = new Play();
        play.Run("tap DailyGifts.CloseDailyGiftPopup", "tap Controller.SettingDisplay", "tap Social.OpenSocialPopup");
        Assert.True(Open("Graphic/popup.socialPopup"));
        Assert.Equal("You aren't logged in.", play.Label("Graphic/popup.socialPopup/userName"));
        // While logged out, the popup shows no share button.
        Assert.False(Open("Graphic/popup.socialPopup/shareButton"));

        play.Run("tap Social.Login");
        Assert.Equal("Player", play.Label("Graphic/popup.socialPopup/userName"));
        Assert.True(Open("Graphic/popup.socialPopup/shareButton"));
        Assert.False(Open("Graphic/popup.socialPopup/loginButton"));

        play.Run("tap Social.Share", "tap Social.Share");
        Assert.Equal("20", play.Label("Graphic/mainScreen.superCash"));
        Assert.Equal("Shared reward received.", play.Label("Notify/notificationLabel"));
    }

    [Fact]
    public void BackKeyClosesThePopupBeforeAskingToQuit()
    {
        using Play play = new Play();
        // The first Escape closes the open daily gift popup and does not ask to quit.
        play.Run("key Escape");
        Assert.False(Open("Graphic/popup.dailyGiftPopup"));
        Assert.False(Open("Graphic/popup.exitPopup"));

        play.Run("key Escape");
        // With no popup open, Escape brings up the exit popup.
        Assert.True(Open("Graphic/popup.exitPopup"));
        play.Run("tap Graphic.QuitCancel");
        Assert.False(Open("Graphic/popup.exitPopup"));
    }

    [Fact]
    public void AppEventsScheduleAndCancelTheReminders()
    {
        using Play play = new Play();
        play.Run("pause");
        // Pausing schedules three reminders, which Show prints as lines starting with "reminder in
        // ".
        Assert.Equal(3, play.session.Show().Split('\n').Count(line => line.StartsWith("reminder in ")));
        play.Run("resume");
        // Resuming cancels all of them.
        Assert.DoesNotContain("reminder in ", play.session.Show());

        // Quitting prints the reminders it schedules.
        string output = play.Run("key Escape", "key Escape", "tap Graphic.QuitGame");
        Assert.True(play.session.Ended);
        Assert.Contains("reminder in 12h: Our Coin storage is full now.", output);
    }
}
