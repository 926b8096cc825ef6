/*
 * Checks that a saved game comes back intact after a restart, and that time away is paid out
 * correctly. The payouts cover offline cash, the recollect offer, the pause and resume cycle, the
 * clamp on long absences, and boost multipliers. Managed builds a run with one fully managed shaft
 * and an edited save, and the back-dated offline stamp sets how long the player was away. Each
 * test reads labels and component properties through Play and compares them with figures
 * recomputed from Controller. Where a restart sits between two readings, countdowns get one second
 * of slack.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class SaveTests
{
    /// <summary>
    /// Scene paths of the labels these tests read; once a popup is closed its label reads as null,
    /// which the checks after collecting rely on.
    /// </summary>
    private const string CashLabel = "Graphic/mainScreen.cash";
    private const string OfflineCash = "Graphic/popup.collectPopup/collectPopup.offlineCash";
    private const string OfflineTime = "Graphic/popup.collectPopup/collectPopup.offlineTime";
    private const string RecollectCash = "Graphic/popup.recollectPopup/recollectPopup.storageCash";

    /// <summary>
    /// Formats a local time secondsAgo in the past with DateTime's default ToString, the form
    /// written into the save's offline field; Stamp(600) is ten minutes ago.
    /// </summary>
    private static string Stamp(int secondsAgo)
    {
        return DateTime.Now.AddSeconds(-secondsAgo).ToString();
    }

    /// <summary>
    /// A first shaft with managers on it, the elevator and the warehouse (idle cash 100/s), no cash,
    /// last saved secondsAgo.
    /// </summary>
    private static Play Managed(int secondsAgo, Action<Database.Data> more = null)
    {
        Play play = new Play();
        // Unlocking a shaft before editing gives the save a mineShaft entry at index 0 for the
        // edit below to change.
        play.Run("tap Controller.UnlockMineShaftWithCash");
        // The model is looked up before the restart and used inside the edit only to fetch manager
        // profiles.
        Model model = Play.Find<Model>();

        play.RestartWithEditedSave(data =>
        {
            Database.Mine mine = data.mine[0];
            MineShaft.Properties shaft = mine.mineShaft[0];
            // With the three managers assigned below, these totals are the setup under which the
            // tests assert GetIdleCash returns 100.
            shaft.totalExtraction = 200;
            mine.mineShaft[0] = shaft;
            mine.elevator.totalTransportation = 200;
            mine.warehouse.totalTransportation = 200;

            // The profile list is replaced outright, so the save holds exactly the index-0 manager
            // of each station, each marked as assigned.
            mine.profile = new List<Profile>();
            foreach (Position position in new[] { Position.MineShaft, Position.Elevator, Position.Warehouse })
            {
                Profile profile = model.GetManagerProfile(position, 0);
                profile.assign = true;
                mine.profile.Add(profile);
            }

            // This stamp alone decides the absence the restart pays for.
            mine.offline = Stamp(secondsAgo);
            data.mine[0] = mine;
            // Cash starts at zero so the cash label afterwards shows nothing but offline payouts.
            data.cash = 0;
            // The caller's edit runs last, so it can override anything set above, as the pause
            // test does with its cash of 1e7.
            more?.Invoke(data);
        });

        return play;
    }

    private static bool RecollectOffered(Play play)
    {
        // The recollect button is found by searching the session's whole scene dump for its path.
        return play.session.Show().Contains("Recollect/recollectButton");
    }

    [Fact]
    public void ContinueBringsBackTheMineAsItWasLeft()
    {
        using Play play = new Play();
        // Ten million cash pays for the five shaft unlocks and the upgrade below.
        play.RestartWithEditedSave(data => data.cash = 1e7);

        for (int i = 0; i < 5; i++)
            play.Run("tap Controller.UnlockMineShaftWithCash");
        // The script touches every saved system: a level-2 upgrade, a hired manager and its skill,
        // the elevator manager, an ad boost and the fence, with waits so carried cash builds up.
        play.Run("click MineShaft[0].levelButton", "tap Controller.UpgradeMineShaft", "tap Controller.CloseMineShaftPopup",
            "click MineShaft[0].managerButton", "tap Manager.HireManager false", "tap Manager.CloseManagerPopup",
            "wait 12", "click Elevator.appointButton", "wait 11",
            "tap MineShaft[0].ManagerSkill false", "tap Boost.OpenBoostPopup", "tap Boost.AddAdsBoost", "tap Boost.CloseBoostPopup", "tap Fence.UnlockFence", "wait 3");

        string cash = play.Label(CashLabel);
        int superCash = Controller.instance.GetSuperCash;
        MineShaft.Properties[] shafts = new MineShaft.Properties[5];
        for (int i = 0; i < 5; i++)
            shafts[i] = Play.Find<MineShaft>(i).Property;
        Elevator.Properties elevator = Play.Find<Elevator>().Property;
        Warehouse.Properties warehouse = Play.Find<Warehouse>().Property;
        Profile manager = Play.Find<MineShaft>(0).Profiles;
        int adsBoost = Play.Find<Boost>().AdsBoostRemaining;
        int fence = Play.Find<Fence>().Property.remaining;
        Assert.Equal(2, shafts[0].level);
        Assert.True(shafts[0].cash > 0 && elevator.cash > 0);
        Assert.True(manager.maintainRemaining > 0 && adsBoost > 0 && fence > 0);

        // Everything read after this comes back from storage, since the restart reloads the save.
        play.Restart();

        Assert.Equal(cash, play.Label(CashLabel));
        Assert.Equal(superCash, Controller.instance.GetSuperCash);
        for (int i = 0; i < 5; i++)
            Assert.Equal(shafts[i], Play.Find<MineShaft>(i).Property);
        Assert.Equal(elevator, Play.Find<Elevator>().Property);
        Assert.Equal(warehouse, Play.Find<Warehouse>().Property);
        Profile back = Play.Find<MineShaft>(0).Profiles;
        Assert.Equal((manager.experience, manager.skill), (back.experience, back.skill));
        // Stamps keep whole seconds, so a restart may count one second away.
        Assert.InRange(back.maintainRemaining, manager.maintainRemaining - 1, manager.maintainRemaining);
        Assert.InRange(Play.Find<Boost>().AdsBoostRemaining, adsBoost - 1, adsBoost);
        // The fence must still be running, not merely have time on it.
        Assert.True(Play.Find<Fence>().Property.process);
        Assert.InRange(Play.Find<Fence>().Property.remaining, fence - 1, fence);
    }

    [Fact]
    public void OfflineCashDoubledAfterAnAdPaysTwiceAndOffersNoRecollect()
    {
        using Play play = Managed(600);

        double idle = Controller.instance.GetIdleCash();
        // The popup should show the idle rate times the measured absence, e.g. 100 × 600 = 60,000.
        double offline = idle * Controller.instance.GetLastOfflineTime();
        Assert.Equal(100, idle);
        // The upper bound allows for seconds passing between stamping and the restart reading the
        // stamp.
        Assert.InRange(Controller.instance.GetLastOfflineTime(), 600, 602);
        Assert.Equal(Utilities.ConvertCash(offline), play.Label(OfflineCash));
        Assert.Equal(Utilities.ConvertTime(Controller.instance.GetLastOfflineTime()), play.Label(OfflineTime));

        play.Run("tap Controller.DoubleIdleCashReward", "tap Controller.CollectIdleCash");
        // The coins are still flying: nothing is credited before they land.
        Assert.Equal("0", play.Label(CashLabel));
        Assert.Null(play.Label(OfflineCash));

        // Once the coins land, twice the offline amount is credited.
        play.Run("wait 1");
        Assert.Equal(Utilities.ConvertCash(2 * offline), play.Label(CashLabel));
        // Taking the doubled reward uses up the recollect chance.
        Assert.False(RecollectOffered(play));
    }

    [Fact]
    public void RecollectPaysTheStoredCashOnceThenCloses()
    {
        using Play play = Managed(600);
        double offline = Controller.instance.GetIdleCash() * Controller.instance.GetLastOfflineTime();

        // Collected without the ad this time, so the plain amount is credited.
        play.Run("tap Controller.CollectIdleCash", "wait 1");
        Assert.Equal(Utilities.ConvertCash(offline), play.Label(CashLabel));
        // A plain collection leaves the stored amount on offer for recollection.
        Assert.True(RecollectOffered(play));

        play.Run("tap Recollect.ShowRecollectPopup true");
        Assert.Equal(Utilities.ConvertCash(offline), play.Label(RecollectCash));

        // Watching the ad pays the stored amount again, which makes twice the offline cash in
        // total, and closes the offer.
        play.Run("tap Recollect.WatchAdsToRecollect", "wait 1");
        Assert.Equal(Utilities.ConvertCash(2 * offline), play.Label(CashLabel));
        Assert.False(RecollectOffered(play));
        Assert.Null(play.Label(RecollectCash));

        // A second tap is refused as not interactable and the cash does not change.
        Assert.Equal("not interactable\n", play.session.Run("tap Recollect.WatchAdsToRecollect"));
        Assert.Equal(Utilities.ConvertCash(2 * offline), play.Label(CashLabel));
    }

    [Fact]
    public void RecollectOfferClosesWhenItsTimeRunsOut()
    {
        using Play play = Managed(600);

        // The offer is still open 3595 s after collecting and gone by 3605 s.
        play.Run("tap Controller.CollectIdleCash", "wait 3595");
        Assert.True(RecollectOffered(play));

        play.Run("wait 10");
        Assert.False(RecollectOffered(play));
    }

    [Fact]
    public void PauseSavesAndResumeCatchesUpTheFenceAndOfflineCash()
    {
        // Daily missions on, so resume restarts them too.
        using Play play = Managed(0, data => { data.cash = 1e7; data.mission = true; });
        // A zero-second absence brings up no offline popup.
        Assert.Null(play.Label(OfflineCash));

        for (int i = 0; i < 4; i++)
            play.Run("tap Controller.UnlockMineShaftWithCash");
        // Two seconds into the fence's countdown, pausing writes the save to PlayerPrefs.
        play.Run("tap Fence.UnlockFence", "wait 2", "pause");

        // Reads back the JSON stored under the Database key: four new shafts plus the first make
        // five, and the fence and cash match the live game.
        Database.Data saved = JsonUtility.FromJson<Database.Data>(PlayerPrefs.GetString("Database", ""));
        Assert.Equal(5, saved.mine[0].mineShaft.Count);
        Assert.True(saved.mine[0].fence.process);
        Assert.Equal(play.Label(CashLabel), Utilities.ConvertCash(saved.cash));

        // Ten minutes in the background.
        Database.Mine mine = Database.instance.GetData.mine[0];
        // Back-dating the stamp in the live data is enough for resume to measure ten minutes away.
        mine.offline = Stamp(600);
        Database.instance.GetData.mine[0] = mine;
        play.Run("resume", "wait 1");

        // The fence's countdown is caught up over the absence and has ended.
        Assert.Equal(0, Play.Find<Fence>().Property.remaining);
        Assert.InRange(Controller.instance.GetLastOfflineTime(), 600, 602);
        Assert.Equal(Utilities.ConvertCash(Controller.instance.GetIdleCash() * Controller.instance.GetLastOfflineTime()), play.Label(OfflineCash));
    }

    [Fact]
    public void OfflineTimeIsClampedToTheStorageTimeAndShortAbsencesPayNothing()
    {
        using Play play = Managed(3 * 3600);
        // Three hours away is clamped to 7200 s, so at 100/s the payout is 720,000, shown as 720K.
        Assert.Equal(7200, Controller.instance.GetLastOfflineTime());
        Assert.Equal("2h 00m", play.Label(OfflineTime));
        Assert.Equal("720K", play.Label(OfflineCash));

        // Fifty seconds away brings up no payout popup.
        play.RestartWithEditedSave(data =>
        {
            Database.Mine mine = data.mine[0];
            mine.offline = Stamp(50);
            data.mine[0] = mine;
        });
        Assert.Null(play.Label(OfflineCash));
    }

    [Fact]
    public void OfflineCashMultipliesItemForeverAdAndIdleCashBoosts()
    {
        using Play play = Managed(3 * 3600, data =>
        {
            Database.Mine mine = data.mine[0];
            // Both items and the ad boost last far longer than the clamped 7200 s, so they apply
            // over the whole absence.
            mine.itemBoost = new List<ItemBoost>
            {
                new ItemBoost { boostEffective = 2, boostRemaining = 100000, boostMaintant = 3600 },
                new ItemBoost { boostEffective = 3, boostRemaining = 100000, boostMaintant = 3600 }
            };
            mine.adsBoostRemaining = 100000;
            data.mine[0] = mine;
            data.foreverBoost = 2;
            data.idleCashBoost = 2;
        });

        // 100/s for 7200 s, times (2 + 3) items, forever x2, ad boost x2 and idle cash x2.
        Assert.Equal("28.8M", play.Label(OfflineCash));
    }
}
