/*
 * Plays the main mine through Play sessions: shafts, the elevator and the warehouse moving stock
 * into cash, leveled upgrades, fences, managers and their skills, and pointer input. Count counts
 * live behaviours of one type but leaves out those on asset objects, so only behaviours in the
 * mine are counted. Active reads activeSelf, so an object counts as shown even when its parent is
 * hidden. Refused actions are checked through session.Run, whose reply (such as "not
 * interactable") shows that the game's button state held.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class MainMineTests
{
    private static int Count<T>() where T : MonoBehaviour
    {
        // Asset objects are left out, so only behaviours present in the mine are counted.
        return Engine.Behaviours.OfType<T>().Count(b => !Engine.IsAsset(b.gameObject));
    }

    private static bool Active(string path)
    {
        return SceneBuilder.FindPath(path).activeSelf;
    }

    [Fact]
    public void TapsCarryShaftStockUpAndIntoCashThenStationsRest()
    {
        using Play play = new Play();
        // The first shaft costs 10 of the 100 start; one tap of the shaft and twelve seconds leave
        // 20 stock on it.
        play.Run("click Controller.unlockButton", "click MineShaft.appointButton", "wait 12");
        Assert.Equal("20", play.Label("MineShaft(Clone)/cashLabel"));
        // The second shaft costs 100, more than is left.
        Assert.Equal("not interactable\n", play.session.Run("click Controller.unlockButton"));

        // A single elevator trip takes the whole 20 in three seconds.
        play.Run("click Elevator.appointButton", "wait 3");
        Assert.Equal("0", play.Label("MineShaft(Clone)/cashLabel"));
        Assert.Equal("20", play.Label("Elevator/cashLabel"));

        play.Run("click Warehouse.appointButton", "wait 8");
        Assert.Equal("0", play.Label("Elevator/cashLabel"));
        // Eight seconds of warehouse work turn the 20 into cash: 90 + 20 = 110.
        Assert.Equal("110", play.Label("Graphic/mainScreen.cash"));

        // Without managers each station waits for its next tap.
        play.Run("click MineShaft.appointButton", "click Elevator.appointButton", "click Warehouse.appointButton");
    }

    [Fact]
    public void NewShaftsForCashAndForSuperCashThroughConfirm()
    {
        using Play play = new Play();
        play.Run("tap Controller.UnlockMineShaftWithCash");
        // The first shaft costs 10, the next 100.
        Assert.Equal("90", play.Label("Graphic/mainScreen.cash"));
        Assert.Equal("100", play.Label("Controller/barrier/unlockPriceLabel"));
        // The barrier moves down to the next floor at y -6, compared to three decimals.
        Assert.Equal(-6, SceneBuilder.FindPath("Controller/barrier").transform.position.y, 3);

        // The super-cash price follows idle cash, so it is offered only once managers earn it.
        Assert.Equal("not interactable\n", play.session.Run("tap Controller.UnlockMineShaftWithSuperCash"));
        Play.Give(1000);
        foreach (string station in new[] { "MineShaft", "Elevator", "Warehouse" })
            play.Run("click " + station + ".managerButton", "tap Manager.HireManager false", "tap Manager.CloseManagerPopup");

        play.Run("tap Controller.UnlockMineShaftWithSuperCash");
        // With no super cash, the attempt ends in a notice rather than a refused button.
        Assert.Equal("Not enough cash.", play.Label("Notify/notificationLabel"));
        // Give(0, 10) adds 10 super cash, exactly the price, which the confirmation spends down to
        // 0.
        Play.Give(0, 10);
        play.Run("tap Controller.UnlockMineShaftWithSuperCash");
        Assert.True(Confirm.instance.isShowing);
        play.Run("tap Confirm.ButtonYes");
        Assert.Equal(2, Controller.instance.MineShafts.Count);
        Assert.Equal("0", play.Label("Graphic/mainScreen.superCash"));

        // The cable now reaches two floors.
        Assert.Equal(17, Elevator.instance.Property.totalTransportation);
    }

    [Fact]
    public void LevelButtonsUpgradeStationsWithMilestoneBonusAndArrows()
    {
        using Play play = new Play();
        play.Run("tap Controller.UnlockMineShaftWithCash");
        Play.Give(10000);
        play.Run("wait 0");
        // After Give, wait 0 lets the arrows update. Index 1 is lit while ten levels are
        // affordable and index 0 while one is, as the last asserts show.
        Assert.True(Active("Elevator/levelUpArrows[1]"));

        play.Run("click Elevator.levelButton", "tap Controller.SetUpgradeElevatorStep 10");
        Assert.Equal("467", play.Label("Graphic/popup.elevatorPopup/elevatorPopup.upgradePrice"));
        // Ten elevator levels cost 467 and pass a milestone worth 5 super cash, taking level 1 to
        // 11.
        Assert.Equal("+5", play.Label("Graphic/popup.elevatorPopup/elevatorPopup.superCashBonusLabel"));
        play.Run("tap Controller.UpgradeElevator", "tap Controller.CloseElevatorPopup");
        Assert.Equal(11, Elevator.instance.Property.level);
        Assert.Equal("5", play.Label("Graphic/mainScreen.superCash"));

        // Any other step buys the most levels cash affords: 29 here, past two transporter levels.
        play.Run("click Warehouse.levelButton", "tap Controller.SetUpgradeWarehouseStep 0");
        Assert.Equal("x29 Level", play.Label("Graphic/popup.warehousePopup/warehousePopup.upgradeLevel"));
        play.Run("tap Controller.UpgradeWarehouse", "tap Controller.CloseWarehousePopup");
        // The 29 levels bring the warehouse to three transporters and add 15 super cash (5 to 20).
        Assert.Equal(3, Count<Transporter>());
        Assert.Equal("20", play.Label("Graphic/mainScreen.superCash"));

        play.Run("click MineShaft.levelButton", "tap Controller.SetUpgradeMineShaftStep 10", "tap Controller.UpgradeMineShaft");
        // Ten shaft levels add a second miner and another 5 super cash.
        Assert.Equal(2, Count<Miner>());
        Assert.Equal("25", play.Label("Graphic/mainScreen.superCash"));

        // What is left buys a level of the elevator, but not ten.
        Assert.True(Active("Elevator/levelUpArrows[0]"));
        Assert.False(Active("Elevator/levelUpArrows[1]"));
    }

    [Fact]
    public void FencePaysCountsDownAndOpensTheWayToTheNextShaft()
    {
        using Play play = new Play();
        Play.Give(100000000);
        play.Run(Enumerable.Repeat("tap Controller.UnlockMineShaftWithCash", 5).ToArray());
        Fence fence = Play.Find<Fence>();
        // Five shafts bring the first fence, locked.
        Assert.True(fence.Property.locked);
        // The shaft button is on the barrier, which the fence hides.
        Assert.Equal("not interactable\n", play.session.Run("click Controller.unlockButton"));

        play.Run("tap Fence.UnlockFence", "wait 2");
        // The paid unlock leaves 94.88M, and its countdown starts at 60 seconds (58s after waiting
        // 2).
        Assert.Equal("94.88M", play.Label("Graphic/mainScreen.cash"));
        Assert.Equal("58s", play.Label("Controller/fenceGroup[0]/content/processLayout/processTimeLabel"));

        play.Run("tap Fence.WatchAdsToReduceProcessTime");
        Play.Give(0, 100);
        play.Run("tap Fence.UnlockFenceWithSuperCash", "tap Confirm.ButtonYes");
        // After one ad, finishing with super cash leaves 76 and brings the countdown to 0.
        Assert.Equal("76", play.Label("Graphic/mainScreen.superCash"));
        Assert.Equal(0, fence.Property.remaining);

        // The fence opens only on a tap once the countdown is done; then a sixth shaft can be
        // bought.
        play.Run("tap Fence.UnlockFence");
        Assert.False(fence.gameObject.activeSelf);
        play.Run("click Controller.unlockButton");
        Assert.Equal(6, Controller.instance.MineShafts.Count);
    }

    [Fact]
    public void ManagedStationsWorkWithoutTapsAndASkillEndsIntoCooldown()
    {
        using Play play = new Play();
        play.Run("tap Controller.UnlockMineShaftWithCash");
        Play.Give(1000);
        // One manual run of the shaft before managers are hired for the elevator and the
        // warehouse.
        play.Run("tap MineShaft.StartMining", "wait 12");
        play.Run("click Elevator.managerButton", "tap Manager.HireManager false", "tap Manager.CloseManagerPopup");
        play.Run("click Warehouse.managerButton", "tap Manager.HireManager false", "tap Manager.CloseManagerPopup", "wait 12");
        Assert.Equal("910", play.Label("Graphic/mainScreen.cash"));

        play.Run("tap Elevator.ManagerSkill false", "wait 1");
        int left = Elevator.instance.Profiles.maintainRemaining;
        // One second of the running skill has been used.
        Assert.Equal(Elevator.instance.Profiles.maintain - 1, left);

        // Ten seconds away count against the running skill.
        play.RestartWithEditedSave(data =>
        {
            Database.Mine mine = data.mine[0];
            mine.offline = DateTime.Now.AddSeconds(-10).ToString();
            data.mine[0] = mine;
        });
        Profile profile = Elevator.instance.Profiles;
        // The ten seconds away come off the skill: left - 10.
        Assert.Equal(left - 10, profile.maintainRemaining);
        Assert.NotNull(play.Label("Elevator/timerLabel"));

        // Waiting left seconds, ten more than what remains, runs the skill out into its cooldown.
        play.Run("wait " + left);
        Assert.Equal(0, profile.maintainRemaining);
        Assert.True(profile.cooldownRemaining > 0);
        // With the skill over, every elevator boost is back at 1.
        Assert.Equal(new Elevator.ElevatorBoost { loadingSpeed = 1, movementSpeed = 1, loadExpansion = 1 }, Elevator.instance.Boosts);
    }

    [Fact]
    public void ASkillThatRanOutWhileAwayLeavesTheRestOfItsCooldown()
    {
        using Play play = new Play();
        play.Run("tap Controller.UnlockMineShaftWithCash");
        Play.Give(1000);
        play.Run("click Elevator.managerButton", "tap Manager.HireManager false", "tap Manager.CloseManagerPopup", "tap Elevator.ManagerSkill false");
        int maintain = Elevator.instance.Profiles.maintain;

        // The skill ended 30 seconds before the start.
        play.RestartWithEditedSave(data =>
        {
            Database.Mine mine = data.mine[0];
            // Offline is set maintain + 30 seconds back, so the whole skill and 30 more seconds
            // passed while away; the cooldown has already run 30 of its seconds.
            mine.offline = DateTime.Now.AddSeconds(-maintain - 30).ToString();
            data.mine[0] = mine;
        });
        Profile profile = Elevator.instance.Profiles;
        Assert.Equal(0, profile.maintainRemaining);
        // Two seconds of slack for run time and rounding.
        Assert.InRange(profile.cooldownRemaining, profile.cooldown - 32, profile.cooldown - 30);
        Assert.NotNull(play.Label("Elevator/timerLabel"));
    }

    #region Buttons and the pointer
    [Fact]
    public void ATapPressesTheButtonSoTheGamesRefusalsHold()
    {
        using Play play = new Play();
        // Tap finds the button whose handler calls the named method and presses it, so a disabled
        // button refuses the call.
        play.Run("tap Controller.UnlockMineShaftWithCash", "click MineShaft.managerButton");

        // 90 cash for a 100 hire: the hire button is off, so nothing is paid.
        Assert.Equal("not interactable\n", play.session.Run("tap Manager.HireManager false"));
        Assert.Equal("90", play.Label("Graphic/mainScreen.cash"));
        Assert.Null(Play.Find<MineShaft>().Profiles);

        // What only a paid purchase gives has no button.
        Assert.StartsWith("error: no button calls", play.session.Run("tap SpecialPack.ApplyPack3"));
        Assert.Equal("0", play.Label("Graphic/mainScreen.superCash"));
    }

    [Fact]
    public void DraggingScrollsTheMineViewBetweenItsLimitsWhileNoPopupIsOpen()
    {
        using Play play = new Play();
        // Reads the one camera line that Show prints.
        string Camera() => play.session.Show().Split('\n').Single(line => line.StartsWith("camera: "));

        // The daily gift popup is open on a first launch.
        play.Run("drag 800");
        // The camera does not move while that popup is up.
        Assert.Equal("camera: 0", Camera());

        play.Run("tap DailyGifts.CloseDailyGiftPopup", "drag 800", "wait 2");
        // Each drag is read after a two-second wait; a drag of 800 moves the view to -8.3.
        Assert.Equal("camera: -8.3", Camera());
        play.Run("drag 100000", "wait 2");
        // The view stops at -100 going down and at 0 going up.
        Assert.Equal("camera: -100", Camera());
        play.Run("drag -100000", "wait 2");
        Assert.Equal("camera: 0", Camera());
    }
    #endregion
}
