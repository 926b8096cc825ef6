/*
 * Drives the event mine through Play sessions and checks labels, scene names and the _Database
 * save. Each test enters a difficulty straight through EventController, then runs scripted taps,
 * clicks and waits. Enter, Away, FinishBeginner and Hire wrap the common steps. Away stands for
 * time spent away: between a quit and a new Session on the same folder it rewrites the saved
 * offline time, so whatever the event works out on load sees that gap. Expected figures come from
 * the game's configuration and its label formatting, such as 312.5K or 29m 58s.
 */
using System;
using UnityEngine;
using Xunit;

public class EventTests
{
    /// <summary>
    /// Labels read by several tests: the event's cash counter, and the prefix of the offline
    /// collect popup's fields.
    /// </summary>
    private const string Cash = "_EventGraphic/mainScreen.cash";
    private const string Collect = "_EventGraphic/popup.collectPopup/collectPopup.";

    private static Play Enter(string difficulty)
    {
        Play play = new Play();
        // What a difficulty button of the event popup does, unlocked or not.
        Play.Find<EventController>().ComeInEvent(Enum.Parse<MissionTYPE>(difficulty));
        play.Run("wait 0");
        return play;
    }

    /// <summary>Closes the game, backdates the event's save by that many seconds (and edits it), starts again and enters the event.</summary>
    private static void Away(Play play, int seconds, Action<_Database.Data> edit = null)
    {
        play.Run("quit");
        // The save is read and rewritten only after quit, so the next Session starts from the
        // edited copy.
        _Database.Data data = _Database.instance.GetData;
        // Offline is stored as DateTime text; setting it that many seconds in the past makes the
        // next load count that many seconds away.
        data.offline = DateTime.Now.AddSeconds(-seconds).ToString();
        // The edit runs before SetData, so its changes are saved along with the backdated time.
        edit?.Invoke(data);
        _Database.instance.SetData(data);
        play.session = new Session(play.folder);
        // Re-entry uses the saved missionTYPE, so the same difficulty comes back.
        Play.Find<EventController>().ComeInEvent(data.missionTYPE);
        play.Run("wait 0");
    }

    /// <summary>Beginner played to its Complete popup: five shafts at the top level.</summary>
    private static Play FinishBeginner()
    {
        Play play = Enter("Beginner");
        // Enough cash for every unlock and upgrade below, so no step is refused.
        _Events.instance.SetCash(1e15);
        for (int i = 0; i < 5; i++)
            play.Run("tap _Events.UnlockMineShaft");
        for (int i = 0; i < 5; i++)
            play.Run("click _EventMineShaft[" + i + "].levelButton", "tap _Events.SetUpgradeMineShaftStep 0", "tap _Events.UpgradeMineShaft");
        return play;
    }

    private static void Hire(Play play, string station, string how = "HireManager False")
    {
        // Opens the station's manager popup, runs the hire method named by how, and closes the
        // popup; by default it hires with the argument False.
        play.Run("click " + station + ".managerButton", "tap _EventManager." + how, "tap _EventManager.CloseManagerPopup");
    }

    [Fact]
    public void EventPopupShowsPointsPaysForChestsAndEntersTheUnlockedDifficulty()
    {
        using Play play = new Play();
        // Points as finished events leave them.
        _Database.Data points = _Database.instance.GetData;
        // The points go straight into the save before the popup opens, so the label shows them
        // unchanged.
        points.eventPoints = 20000;
        _Database.instance.SetData(points);
        play.Run("tap EventController.EventPopupDisplay");
        Assert.Equal("20000", play.Label("EventPopup/pointsLabel"));
        // With no event finished the second difficulty is still locked, so its button refuses the
        // click; session.Run returns the refusal text instead of failing.
        Assert.Equal("not interactable\n", play.session.Run("click EventController[0].difficultyButtons[1]"));

        play.Run("click EventController[0].rewardButton");
        // The reward button costs 1000 points (20000 to 19000) and opens the gacha popup.
        Assert.Equal("19000", play.Label("EventPopup/pointsLabel"));
        Assert.True(SceneBuilder.FindPath("Graphic/popup.gachaPopup").activeSelf);

        // The first difficulty enters the Events scene with none of its five shafts done.
        play.Run("click EventController[0].difficultyButtons[0]");
        Assert.Equal("Events", Engine.sceneName);
        Assert.Equal("0/5", play.Label("_EventGraphic/mainScreen.condition"));
    }

    [Fact]
    public void FinishedEventPaysPointsInTheSpreadThenClaimResetsTheRunAndTheMainMineOpensThePopup()
    {
        using Play play = FinishBeginner();

        int points = int.Parse(play.Label("_EventGraphic/popup.completePopup/completePopup.bonusPointLabel"));
        // The bonus is drawn from a spread, so only its range of 800 to 1200 is checked.
        Assert.InRange(points, 800, 1200);

        // The main mine was left minutes ago and earns no idle cash: the popup opens all the same.
        Database.Mine mine = Database.instance.GetData.mine[0];
        mine.offline = System.DateTime.Now.AddMinutes(-10).ToString();
        // The local copy is written back after the change, because the element was read into a
        // local first.
        Database.instance.GetData.mine[0] = mine;

        play.Run("tap _Events.Claim");
        Assert.Equal("Game", Engine.sceneName);
        _Database.Data data = _Database.instance.GetData;
        // Claim empties the run (cash 0, no shafts) and adds the bonus to eventPoints, which
        // started at 0, so the two are equal.
        Assert.Equal(0, data.cash);
        Assert.Empty(data.mineShaft);
        Assert.Equal(points, data.eventPoints);

        // One second lets the main mine bring up the event popup with the new total.
        play.Run("wait 1");
        Assert.Equal(points.ToString(), play.Label("EventPopup/pointsLabel"));
        // Finishing Beginner unlocks the second difficulty, whose condition counts to 10.
        play.Run("click EventController[0].difficultyButtons[1]");
        Assert.Equal("0/10", play.Label("_EventGraphic/mainScreen.condition"));
    }

    [Fact]
    public void AFinishedEventLeftUnclaimedGivesWayToAFreshMineAtTheNextDifficulty()
    {
        using Play play = FinishBeginner();
        int points = _Database.instance.GetData.eventPoints;

        // The game is closed at the Complete popup, without Claim.
        play.Restart();
        // Entering the next difficulty replaces the unclaimed run with a fresh mine: 100 cash and
        // no shafts, while eventPoints stays what it was before the restart.
        play.Run("tap EventController.EventPopupDisplay", "click EventController[0].difficultyButtons[1]");
        Assert.Equal("0/10", play.Label("_EventGraphic/mainScreen.condition"));
        Assert.Equal("100", play.Label(Cash));
        Assert.Empty(_Database.instance.GetData.mineShaft);
        Assert.Equal(points, _Database.instance.GetData.eventPoints);
    }

    [Fact]
    public void AdvancedShaftsAtTheTopLevelCostNoMoreThanADayOfTheTopIncome()
    {
        using Play play = Enter("Advanced");
        // One shaft is unlocked and the ad boost added, so BoostEffective below includes the
        // boost.
        play.Run("tap _Events.UnlockMineShaft", "tap _EventBoost.OpenBoostPopup", "tap _EventBoost.AddAdsBoost");
        _EventSystem system = _EventSystem.instance;
        _EventConfiguration configuration = Play.Find<_EventConfiguration>();
        _EventConfiguration.MineShaft mineShaft = configuration.mineShaft;
        // The number of shafts Advanced needs, the count its condition label shows as 0/15.
        int shafts = Array.Find(configuration.mission, mission => mission.missionTYPE == MissionTYPE.Advanced).missionUnlockCondition;

        // Every shaft unlocked and brought to the top level, with the fences on the way.
        double cost = 0, extraction = 0;
        for (int floor = 0; floor < shafts; floor++)
        {
            // Each floor pays its unlock price, plus the upgrade from level 1 through maxLevel - 1
            // further levels to the top.
            cost += system.GetMineShaftUnlockPrice(floor) + system.GetUpgradePrice(1, mineShaft.maxLevel - 1, Position.MineShaft, floor);
            // A fence stands at every floorStep-th floor after the first. With a floorStep of 5
            // and 15 shafts, floors 5 and 10 add their cash price.
            if (floor > 0 && floor % mineShaft.floorStep == 0)
                cost += system.GetFenceProperties(floor).cashPrice;
            _EventMineShaft.Properties shaft = system.GetMineShaftProperties(Play.Find<_EventMineShaft>().Distance, floor, mineShaft.maxLevel, 1);
            // Extraction at the top level counts every miner of the shaft.
            extraction += shaft.miners * shaft.totalExtraction;
        }

        // The top income: every station at its top level with a manager, under the ad boost.
        _EventElevator.Properties elevator = system.GetElevatorProperties(mineShaft.mineShaftOffset * shafts, configuration.elevator.maxLevel);
        _EventWarehouse.Properties warehouse = system.GetWarehouseProperties(Play.Find<_EventWarehouse>().Distance, configuration.warehouse.maxLevel);
        // Cash passes through all three stations in turn, so income is the smallest of their three
        // capacities, times the boost.
        double income = Math.Min(extraction, Math.Min(elevator.totalTransportation, warehouse.transporter * warehouse.totalTransportation)) * Play.Find<_EventBoost>().BoostEffective;
        // cost / income is the number of seconds of top income that pays for everything; it must
        // not exceed 24 * 3600 = 86400.
        Assert.InRange(cost / income, 0, 24 * 3600);
    }

    [Fact]
    public void FencesStandAtEachFloorStepAndOpenAfterPaymentCountdownAndAds()
    {
        using Play play = Enter("Advanced");
        Assert.False(SceneBuilder.FindPath("_Events/barrierGroup[0]").activeSelf);
        Assert.False(SceneBuilder.FindPath("_Events/barrierGroup[1]").activeSelf);
        Assert.Equal("0/15", play.Label("_EventGraphic/mainScreen.condition"));

        _Events.instance.SetCash(1e12);
        for (int i = 0; i < 5; i++)
            play.Run("tap _Events.UnlockMineShaft");
        // Five shafts bring the first fence. While it is locked the barrier's price text is
        // hidden, so Label gives null.
        Assert.Equal("312.5K", play.Label("_Events/fenceGroup[0]/content/unlockLayout/cashPriceLabel"));
        Assert.Null(play.Label("_Events/barrier/unlockPriceText"));

        play.Run("tap _EventFence[0].UnlockFence", "wait 2");
        // The paid unlock starts a 30-minute countdown; two seconds later it reads 29m 58s.
        Assert.Equal("29m 58s", play.Label("_Events/fenceGroup[0]/content/processLayout/processTimeLabel"));
        // Three ad watches run the countdown out, after which the same UnlockFence tap opens the
        // fence and shows the barrier's 62.5K price.
        play.Run("tap _EventFence[0].WatchAdsToReduceProcessTime", "tap _EventFence[0].WatchAdsToReduceProcessTime", "tap _EventFence[0].WatchAdsToReduceProcessTime");
        play.Run("tap _EventFence[0].UnlockFence");
        Assert.False(SceneBuilder.FindPath("_Events/fenceGroup[0]").activeSelf);
        Assert.Equal("62.5K", play.Label("_Events/barrier/unlockPriceText"));

        for (int i = 0; i < 5; i++)
            play.Run("tap _Events.UnlockMineShaft");
        // The second fence, five shafts further down, costs 1.95B against 312.5K for the first.
        Assert.Equal("1.95B", play.Label("_Events/fenceGroup[1]/content/unlockLayout/cashPriceLabel"));
    }

    [Fact]
    public void ShaftCashGoesUpTheElevatorAndThroughTheWarehouseAndUpgradesGoBySteps()
    {
        using Play play = Enter("Beginner");
        // StartMining is one manual run of the shaft. Nine seconds in, cash is 90 (the 100 start
        // less the 10-cash shaft) and the shaft holds 15.
        play.Run("tap _Events.UnlockMineShaft", "tap _EventMineShaft.StartMining", "wait 9");
        Assert.Equal("90", play.Label(Cash));
        Assert.Equal("15", play.Label("_EventMineShaft(Clone)/cashLabel"));

        // The elevator takes the shaft's 15 in five seconds, and the warehouse turns it into cash
        // in eight: 90 + 15 = 105.
        play.Run("tap _EventElevator.StartTransport", "wait 5");
        Assert.Equal("15", play.Label("_EventElevator/cashLabel"));
        play.Run("tap _EventWarehouse.StartTransport", "wait 8");
        Assert.Equal("105", play.Label(Cash));

        play.Run("click _EventMineShaft.levelButton", "tap _Events.SetUpgradeMineShaftStep 10");
        // Ten levels at once would cost 233. A single level costs 11, so 105 - 11 leaves 94.
        Assert.Equal("233", play.Label("_EventGraphic/popup.mineShaftPopup/mineShaftPopup.upgradePrice"));
        play.Run("tap _Events.SetUpgradeMineShaftStep 1", "tap _Events.UpgradeMineShaft");
        Assert.Equal("94", play.Label(Cash));
        Assert.Equal("Level 2", play.Label("_EventGraphic/popup.mineShaftPopup/mineShaftPopup.level"));
    }

    [Fact]
    public void ManagersAreChargedOnceThenSoldAssignedAndFireTheirSkills()
    {
        using Play play = Enter("Beginner");
        play.Run("tap _Events.UnlockMineShaft");
        _Events.instance.SetCash(10000);
        play.Run("click _EventMineShaft.managerButton");
        // The first hire costs 100, the next 300.
        Assert.Equal("100", play.Label("_EventGraphic/popup.managerPopup/hirePriceLabel"));
        play.Run("tap _EventManager.HireManager False");
        Assert.Equal("9.99K", play.Label(Cash));
        Assert.Equal("300", play.Label("_EventGraphic/popup.managerPopup/hirePriceLabel"));

        // A second hire and the sale of profile 1 leave one manager and 9.84K cash.
        play.Run("tap _EventManager.HireManager False", "tap _EventProfileItem[1].Sell", "tap _EventManager.Sell 2");
        Assert.Equal("9.84K", play.Label(Cash));
        Assert.Single(Play.Find<_EventManager>().Profiles);

        _EventMineShaft shaft = Play.Find<_EventMineShaft>();
        play.Run("tap _EventProfileItem[0].Unassign");
        // Unassigning leaves the shaft with no profile (null) until another is assigned.
        Assert.Null(shaft.Profiles);
        play.Run("tap _EventProfileItem[1].Assign", "tap _EventManager.CloseManagerPopup");
        Assert.NotNull(shaft.Profiles);

        // ActiveAllManager starts the skill of every assigned manager, which brings up the shaft's
        // timer.
        play.Run("tap _EventManager.OverviewDisplay", "tap _EventManager.ActiveAllManager");
        Assert.True(shaft.Profiles.maintainRemaining > 0);
        Assert.NotNull(play.Label("_EventMineShaft(Clone)/timerLabel"));

        // The skill ran out 20 seconds before the return: the rest of its cooldown is left.
        int maintain = shaft.Profiles.maintain;
        // With skillTime maintain + 20 seconds back and offline 20 seconds back, the skill ended
        // right at the quit, so all 20 seconds away count against the cooldown.
        Away(play, 20, data => data.profile.Find(p => p.assign).skillTime = DateTime.Now.AddSeconds(-maintain - 20).ToString());
        Profile profile = Play.Find<_EventMineShaft>().Profiles;
        Assert.Equal(0, profile.maintainRemaining);
        // Two seconds of slack cover the time the run takes and the rounding of seconds.
        Assert.InRange(profile.cooldownRemaining, profile.cooldown - 22, profile.cooldown - 20);
        // The timer label stays up during the cooldown.
        Assert.NotNull(play.Label("_EventMineShaft(Clone)/timerLabel"));
    }

    [Fact]
    public void AdBoostIsKeptAcrossARestartLessTheTimeAway()
    {
        using Play play = Enter("Beginner");
        play.Run("tap _Events.UnlockMineShaft", "tap _EventBoost.OpenBoostPopup", "tap _EventBoost.AddAdsBoost");
        Away(play, 1000);

        // After 1000 seconds away, a range of 6190 to 6200 fits a boost of 7200 seconds, with ten
        // seconds of slack for the run itself.
        Assert.InRange(Play.Find<_EventBoost>().AdsBoostRemaining, 6190, 6200);
        // Anything from 6190 to 6200 seconds (1h 43m 10s to 1h 43m 20s) shows as 1h 43m; the
        // seconds are dropped.
        Assert.Equal("1h 43m", play.Label("_EventBoost/boostRemaining"));
    }

    [Fact]
    public void OfflineCashIsCollectedDoubledOrRecollectedAfterAnAd()
    {
        using Play play = Enter("Beginner");
        play.Run("tap _Events.UnlockMineShaft");
        foreach (string station in new[] { "_EventMineShaft", "_EventElevator", "_EventWarehouse" })
            Hire(play, station, "HireManagerNoJunior");
        // With all three stations managed, the mine earns 1 cash per second.
        Assert.Equal("1/s", play.Label("_EventGraphic/mainScreen.idleCash"));

        Away(play, 600);
        double offline = double.Parse(play.Label(Collect + "offlineCash"));
        // 600 seconds at 1/s; the upper bound leaves two seconds for the run itself.
        Assert.InRange(offline, 600, 602);
        play.Run("tap _Events.DoubleIdleCashReward", "tap _Events.CollectIdleCash");
        // Doubling before collecting pays twice the offline cash on top of 90.
        double cash = 90 + 2 * offline;
        Assert.Equal(Utilities.ConvertCash(cash), play.Label(Cash));
        // A doubled collect is followed by no recollect offer.
        Assert.Null(play.Label("_Recollect/durationLabel"));

        Away(play, 600);
        offline = double.Parse(play.Label(Collect + "offlineCash"));
        play.Run("tap _Events.CollectIdleCash");
        Assert.Equal(Utilities.ConvertCash(cash + offline), play.Label(Cash));
        // A plain collect leaves the recollect offer open, and its ad pays the same offline amount
        // again.
        play.Run("tap _Recollect.ShowRecollectPopup True", "tap _Recollect.WatchAdsToRecollect");
        Assert.Equal(Utilities.ConvertCash(cash + 2 * offline), play.Label(Cash));
    }

    [Fact]
    public void EventIsSavedOnPauseAndExitGoesBackToTheMainMine()
    {
        using Play play = Enter("Beginner");
        // Pause saves the event, so a new Session on the same folder finds the unlocked shaft.
        play.Run("tap _Events.UnlockMineShaft", "pause");
        play.session = new Session(play.folder);

        play.Run("tap EventController.EventPopupDisplay", "click EventController[0].difficultyButtons[0]");
        Assert.Equal("1", play.Label("_EventMineShaft(Clone)/floorLabel"));
        Assert.Equal("90", play.Label(Cash));

        // ExitPopupDisplay True asks to leave and ExitEventMine leaves; the run is kept as ongoing
        // with its one shaft.
        play.Run("tap _Events.ExitPopupDisplay True", "tap _Events.ExitEventMine");
        Assert.Equal("Game", Engine.sceneName);
        Assert.True(_Database.instance.GetData.onGoing);
        Assert.Single(_Database.instance.GetData.mineShaft);
    }

    [Fact]
    public void ShaftPriceGoesBackUpWhenAnUpgradeDiscountEnds()
    {
        using Play play = Enter("Beginner");
        play.Run("tap _Events.UnlockMineShaft", "click _EventMineShaft.managerButton");
        // A manager made in code that halves upgrade cost for 2 seconds, assigned straight to the
        // shaft.
        Profile profile = new Profile { position = Position.MineShaft, skill = Skill.UpgradeCost, effective = 50, maintain = 2, cooldown = 10, assign = true };
        Play.Find<_EventManager>().Assign(profile, Position.MineShaft);
        play.Run("tap _EventManager.CloseManagerPopup", "tap _EventMineShaft.ManagerSkill", "click _EventMineShaft.levelButton");
        // 50 percent of the usual 11 is 5.5, which shows as 6.
        Assert.Equal("6", play.Label("_EventGraphic/popup.mineShaftPopup/mineShaftPopup.upgradePrice"));

        // Three seconds outlast the 2-second skill, so the price is back to 11.
        play.Run("wait 3");
        Assert.Equal("11", play.Label("_EventGraphic/popup.mineShaftPopup/mineShaftPopup.upgradePrice"));
    }
}
