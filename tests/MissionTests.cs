/*
 * Checks the daily mission end to end. It is offered in the main mine, and accepting loads the
 * Mission scene with its own underscore-named types and its quest entry in the save. The mission
 * is then played to completion, and claiming it, or leaving it, returns to the main mine. Most
 * tests start from Resume, which restarts on a saved on-going quest, and drive taps through
 * play.Run, or through play.session.Run where a tap may find nothing to act on and its text result
 * is read or ignored. State is checked through Engine.sceneName, the saved quest in
 * Database.instance and the labels Play reports.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class MissionTests
{
    /// <summary>Starts again on a running quest, as a quit in the middle of a mission leaves it.</summary>
    private static void Resume(Play play, MissionTYPE type)
    {
        // The quest rewards 1000 cash and 5 super cash, which the complete popup later shows as
        // 1K, doubled to 2K, and 10. It starts now and has no last time.
        play.RestartWithEditedSave(data =>
        {
            data.mission = true;
            data.quest = new DailyMission.Properties { missionTYPE = type, cashBonus = 1000, superCashBonus = 5,
                currentMissionTime = DateTime.Now.ToString(), lastMissionTime = string.Empty, missionState = MissionState.OnGoing };
        });
    }

    private static bool Shown(string path)
    {
        // A path that is missing, or not active in the hierarchy, counts as hidden, so anything
        // under a hidden parent is hidden too.
        GameObject go = SceneBuilder.FindPath(path);
        return go != null && go.activeInHierarchy;
    }

    /// <summary>Opens a station's popup by its level button, picks the step and presses upgrade when the button allows it.</summary>
    private static void Upgrade(Play play, string station, string kind, int step)
    {
        // The step decides how far one press goes: step 0 takes a shaft to its top level and step
        // 1 does not, as the completion test shows.
        play.Run("click " + station + ".levelButton", "tap _Controller.SetUpgrade" + kind + "Step " + step);
        // The upgrade that completes the mission closes the popup by itself.
        play.session.Run("tap _Controller.Upgrade" + kind);
        play.session.Run("tap _Controller.Close" + kind + "Popup");
    }

    private static void Hire(Play play, string station)
    {
        // HireManagerNoJunior is a hire by ad that costs no cash; the first one at a station lands
        // on its empty post.
        play.Run("click " + station + ".managerButton", "tap _Manager.HireManagerNoJunior", "tap _Manager.CloseManagerPopup");
    }

    [Fact]
    public void DailyMissionOffersAMissionAndAcceptingOpensTheMissionMine()
    {
        using Play play = new Play();
        // Cash and super cash are set directly to pay for the unlocks, the hires and the barrier.
        Controller.instance.SetCash(100000000);
        Controller.instance.SetSuperCash(100);
        // Five shafts are unlocked and all three stations get managers, yet no mission button
        // appears before the first barrier.
        play.Run(Enumerable.Repeat("tap Controller.UnlockMineShaftWithCash", 5).ToArray());
        foreach (string station in new[] { "Elevator", "Warehouse", "MineShaft[0]" })
            play.Run("click " + station + ".managerButton", "tap Manager.HireManager false", "tap Manager.CloseManagerPopup");
        Assert.False(Shown("DailyMission/missionButton"));

        // Opening the first barrier switches missions on; the bonus pays 1800 s of idle income.
        play.Run("tap Fence.UnlockFence", "tap Fence.UnlockFenceWithSuperCash", "tap Confirm.ButtonYes", "tap Fence.UnlockFence");
        Assert.True(Shown("DailyMission/missionButton"));
        // The first offer is Beginner, with 5 super cash.
        play.Run("tap DailyMission.DailyMissionDisplay");
        Assert.Equal("Beginner", play.Label("Graphic/popup.dailyMissionPopup/missionLabel"));
        Assert.Equal("1.8K", play.Label("Graphic/popup.dailyMissionPopup/cashBonusLabel"));
        Assert.Equal("5", play.Label("Graphic/popup.dailyMissionPopup/superCashBonusLabel"));

        // Accepting loads the Mission scene and marks the quest on-going with a start time. The
        // mission mine begins with 10 cash and 0 of 5 shafts done.
        play.Run("tap DailyMission.AcceptMission");
        Assert.Equal("Mission", Engine.sceneName);
        Assert.Equal(MissionState.OnGoing, Database.instance.GetData.quest.missionState);
        Assert.NotEqual(string.Empty, Database.instance.GetData.quest.currentMissionTime);
        Assert.Equal("10", play.Label("_Graphic/mainScreen.cash"));
        Assert.Equal("0/5", play.Label("_Graphic/mainScreen.condition"));
    }

    [Fact]
    public void MissionMinePlaysToCompletionAndClaimPaysTheRewardsInTheMainMine()
    {
        using Play play = new Play();
        Resume(play, MissionTYPE.Beginner);
        // The start time is kept so that claiming can be shown to move it into lastMissionTime.
        string started = Database.instance.GetData.quest.currentMissionTime;

        // One round by taps: the miner digs 15, the lift carries it up, a crate pays it in.
        play.Run("tap _Controller.UnlockMineShaft", "tap _MineShaft.StartMining", "wait 7");
        Assert.Equal("15", play.Label("MineShaft(Clone)/cashLabel"));
        play.Run("tap _Elevator.StartTransport", "wait 5");
        Assert.Equal("15", play.Label("_Elevator/cashLabel"));
        Assert.Equal("0", play.Label("MineShaft(Clone)/cashLabel"));
        play.Run("tap _Warehouse.StartTransport", "wait 6");
        Assert.Equal("15", play.Label("_Graphic/mainScreen.cash"));

        // Managers keep every station working; then unlock and upgrade as cash allows.
        Hire(play, "_Elevator");
        Hire(play, "_Warehouse");
        Hire(play, "_MineShaft");
        // Runs in 5-second steps for at most 600 seconds and stops as soon as the complete popup
        // shows; until then the quest must stay on-going.
        for (int t = 0; t < 600 && !Shown("_Graphic/popup.completePopup"); t += 5)
        {
            Assert.Equal(MissionState.OnGoing, Database.instance.GetData.quest.missionState);
            int count = _Controller.instance.MineShafts.Count;
            // An empty result from the unlock tap is taken as success, and the new shaft, whose
            // index is the old count, gets its own manager. At five shafts no more unlocks are
            // tried.
            if (count < 5 && play.session.Run("tap _Controller.UnlockMineShaft") == string.Empty)
                Hire(play, "_MineShaft[" + count + "]");
            // The elevator and the warehouse use step 1, and the shafts use step 0, which brings
            // each one to its top level.
            Upgrade(play, "_Elevator", "Elevator", 1);
            Upgrade(play, "_Warehouse", "Warehouse", 1);
            for (int i = 0; i < _Controller.instance.MineShafts.Count; i++)
                Upgrade(play, "_MineShaft[" + i + "]", "MineShaft", 0);
            play.Run("wait 5");
        }

        // All five shafts reach level 10 before the popup appears.
        Assert.Equal("5/5", play.Label("_Graphic/mainScreen.condition"));
        Assert.All(_Controller.instance.MineShafts, m => Assert.Equal(10, m.Property.level));
        // The 1000 cash reward shows as 1K. DoubleReward doubles it to 2K and doubles the super
        // cash from 5 to 10.
        Assert.Equal("1K", play.Label("_Graphic/popup.completePopup/completePopup.cashLabel"));
        play.Run("tap _Controller.DoubleReward");
        Assert.Equal("2K", play.Label("_Graphic/popup.completePopup/completePopup.cashLabel"));
        Assert.Equal("10", play.Label("_Graphic/popup.completePopup/completePopup.superCashLabel"));

        // Claiming returns to the main mine. The state becomes Complete, the start time moves to
        // lastMissionTime and currentMissionTime is cleared, and the rewards are paid into the
        // main mine's cash and super cash.
        play.Run("tap _Controller.Claim");
        Assert.Equal("Game", Engine.sceneName);
        DailyMission.Properties quest = Database.instance.GetData.quest;
        Assert.Equal(MissionState.Complete, quest.missionState);
        Assert.Equal(started, quest.lastMissionTime);
        Assert.Equal(string.Empty, quest.currentMissionTime);
        Assert.Equal("2.1K", play.Label("Graphic/mainScreen.cash"));
        Assert.Equal("10", play.Label("Graphic/mainScreen.superCash"));
    }

    /// <summary>
    /// Reads the non-public profile field of each list row by reflection, which is how these tests
    /// tie a row to its manager.
    /// </summary>
    private static readonly System.Reflection.FieldInfo rowProfile = typeof(_ProfileItem).GetField("profile",
        System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

    /// <summary>Taps a button of the manager list row shown for this manager.</summary>
    private static void Tap(Play play, Profile profile, string method)
    {
        // Asset rows are skipped and the index is counted over the rest, hidden rows included;
        // only an active row holding this exact profile matches.
        int row = Engine.Behaviours.OfType<_ProfileItem>().Where(r => !Engine.IsAsset(r.gameObject)).ToList()
            .FindIndex(r => r.gameObject.activeInHierarchy && rowProfile.GetValue(r) == profile);
        play.Run("tap _ProfileItem[" + row + "]." + method);
    }

    [Fact]
    public void MissionManagersSwapSellShowTheOverviewAndBoostAndTheAdBoostDoublesIncome()
    {
        using Play play = new Play();
        Resume(play, MissionTYPE.Beginner);
        play.Run("tap _Controller.UnlockMineShaft");
        // Cash is set to 1000 after the unlock, so every amount below traces from it.
        _Controller.instance.SetCash(1000);

        // A free hire by an ad takes the empty lift; the next, for cash, waits on the list.
        Hire(play, "_Elevator");
        Profile first = _Elevator.instance.Profiles;
        // The cash hire costs 150, leaving 850, and the lift keeps its first manager.
        play.Run("click _Elevator.managerButton", "tap _Manager.HireManager False");
        Assert.Equal("850", play.Label("_Graphic/mainScreen.cash"));
        Assert.Same(first, _Elevator.instance.Profiles);

        // Assigning from the list swaps the managers; the one on the list sells for half its price.
        Profile second = Engine.Behaviours.OfType<_ProfileItem>().Select(r => (Profile)rowProfile.GetValue(r)).First(p => p != null && p != first);
        Tap(play, second, "Assign");
        Assert.Same(second, _Elevator.instance.Profiles);
        Assert.False(first.assign);
        Tap(play, first, "Assign");
        // The first manager goes back on the lift, then the second is sold for half of 150: 850 +
        // 75 = 925.
        Tap(play, second, "Sell");
        play.Run("tap _Manager.Sell 2", "tap _Manager.CloseManagerPopup");
        Assert.Same(first, _Elevator.instance.Profiles);
        Assert.Equal("925", play.Label("_Graphic/mainScreen.cash"));

        // The overview lists lift, warehouse and shaft; activating all runs the lift manager's
        // skill for its time, then the cooldown.
        play.Run("tap _Manager.OverviewDisplay");
        // The overview shows one item each for the lift, the warehouse and the shaft.
        Assert.Equal(3, Engine.Behaviours.OfType<_OverviewItem>().Count(o => o.gameObject.activeInHierarchy));
        play.Run("tap _Manager.ActiveAllManager", "wait 1");
        _Elevator.ElevatorBoost boost = _Elevator.instance.Boosts;
        Assert.True(first.maintainRemaining > 0);
        // Any one of the four boosts may move, since the lift manager's skill is whichever one it
        // rolled.
        Assert.True(boost.movementSpeed > 1 || boost.loadExpansion > 1 || boost.loadingSpeed > 1 || boost.upgradeCost > 0);
        // After the full maintain time the boosts return to neutral (1, 1, 1, 0) and the cooldown
        // runs.
        play.Run("wait " + first.maintain, "tap _Manager.CloseOverview");
        boost = _Elevator.instance.Boosts;
        Assert.Equal((1, 1, 1, 0), (boost.movementSpeed, boost.loadExpansion, boost.loadingSpeed, boost.upgradeCost));
        Assert.True(first.cooldownRemaining > 0);

        // With the ad boost the crates pay twice what they carry.
        play.Run("tap _Boost.OpenBoostPopup", "tap _Boost.AddAdsBoost", "tap _Boost.CloseBoostPopup");
        play.Run("tap _MineShaft.StartMining", "wait 12", "tap _Warehouse.StartTransport", "wait 6");
        Assert.Equal("955", play.Label("_Graphic/mainScreen.cash"));
    }

    [Fact]
    public void TheQuestTypePicksHowManyShaftsMustReachMaxLevel()
    {
        using Play play = new Play();
        // One Play is reused, and each Resume restarts on a new quest type. Beginner needs 5
        // shafts and shows both barrier groups, Intermediate needs 10 and shows only the second,
        // and Advanced needs 15 and shows neither.
        foreach ((MissionTYPE type, string condition, bool first, bool second) in new[] {
            (MissionTYPE.Beginner, "0/5", true, true), (MissionTYPE.Intermediate, "0/10", false, true), (MissionTYPE.Advanced, "0/15", false, false) })
        {
            Resume(play, type);
            Assert.Equal(condition, play.Label("_Graphic/mainScreen.condition"));
            Assert.Equal(first, Shown("_Controller/barrierGroup[0]"));
            Assert.Equal(second, Shown("_Controller/barrierGroup[1]"));
        }
    }

    [Fact]
    public void MissionCompletesOnlyWhenTheLastRequiredShaftReachesMaxLevel()
    {
        using Play play = new Play();
        Resume(play, MissionTYPE.Beginner);
        // Cash is set high enough for five unlocks, and with five shafts open the barrier is
        // hidden.
        _Controller.instance.SetCash(1000000000);
        for (int i = 0; i < 5; i++)
            play.Run("tap _Controller.UnlockMineShaft");
        Assert.False(Shown("_Controller/barrier"));

        // A shaft below the top level does not count; each one at the top level counts once.
        Upgrade(play, "_MineShaft[0]", "MineShaft", 1);
        // A step 1 upgrade leaves shaft 0 below the top, so the count stays at 0/5.
        Assert.Equal("0/5", play.Label("_Graphic/mainScreen.condition"));
        for (int i = 0; i < 5; i++)
        {
            Assert.False(Shown("_Graphic/popup.completePopup"));
            Assert.Equal(MissionState.OnGoing, Database.instance.GetData.quest.missionState);
            // Each step 0 upgrade counts one shaft. The popup stays closed and the quest stays
            // on-going until the fifth.
            Upgrade(play, "_MineShaft[" + i + "]", "MineShaft", 0);
            Assert.Equal((i + 1) + "/5", play.Label("_Graphic/mainScreen.condition"));
        }

        Assert.True(Shown("_Graphic/popup.completePopup"));
        Assert.Equal(MissionState.Complete, Database.instance.GetData.quest.missionState);
    }

    [Fact]
    public void TheNextMissionIsOfferedOnlyADayAfterTheLastOneStarted()
    {
        using Play play = new Play();
        // The quest is complete and the last one started 23 h 30 s ago, so a full day has not yet
        // passed.
        play.RestartWithEditedSave(data =>
        {
            data.mission = true;
            data.quest.missionState = MissionState.Complete;
            data.quest.lastMissionTime = DateTime.Now.AddHours(-23).AddSeconds(-30).ToString();
        });

        play.Run("tap DailyMission.DailyMissionDisplay");
        // Just under an hour is left, so the timer reads 59 minutes, and accepting is refused with
        // the not interactable text.
        Assert.StartsWith("Next mission in 59m", play.Label("Graphic/popup.dailyMissionPopup/timerLabel"));
        Assert.Equal("not interactable\n", play.session.Run("tap DailyMission.AcceptMission"));
        Assert.Equal("Game", Engine.sceneName);

        // A full day after the last start, Intermediate is offered with no timer, and accepting it
        // asks for 10 shafts.
        play.RestartWithEditedSave(data => data.quest.lastMissionTime = DateTime.Now.AddHours(-24).ToString());
        play.Run("tap DailyMission.DailyMissionDisplay");
        Assert.Equal("Intermediate", play.Label("Graphic/popup.dailyMissionPopup/missionLabel"));
        Assert.Null(play.Label("Graphic/popup.dailyMissionPopup/timerLabel"));
        play.Run("tap DailyMission.AcceptMission");
        Assert.Equal("0/10", play.Label("_Graphic/mainScreen.condition"));
    }

    [Fact]
    public void SplashOpensTheMissionWhileItRunsAndTheMainMineOnceItIsLeft()
    {
        using Play play = new Play();
        Resume(play, MissionTYPE.Beginner);
        // With a quest on-going, the game opens straight into the Mission scene.
        Assert.Equal("Mission", Engine.sceneName);

        // Leaving unfinished through the exit dialog gives the mission up; it stays on offer.
        play.Run("tap _Controller.ExitPopupDisplay True", "tap _Controller.Claim");
        Assert.Equal("Game", Engine.sceneName);
        Assert.Equal(MissionState.Available, Database.instance.GetData.quest.missionState);
        // Once the mission is given up, a restart opens the main mine.
        play.Restart();
        Assert.Equal("Game", Engine.sceneName);
    }
}
