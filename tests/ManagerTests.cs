/*
 * Drives the game through Play's scripted taps, clicks and waits to check the manager system:
 * hiring, assigning and swapping, selling, skill changes, timed skills and the notify badge,
 * merging, chest cards, and the rolls that pick each hire's skill and rank. Every test opens its
 * own Play in a using block. Results are read from live singletons such as Manager.instance and
 * Controller.instance, or from the labels Play reports. The helpers turn what is on screen into
 * tap targets: Row maps a visible list row to its ProfileItem index, and All gathers every live
 * component of a type in index order.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class ManagerTests
{
    /// <summary>
    /// Unlocks the first shaft, then grants a large cash sum so that hire prices never hold back
    /// the steps that follow.
    /// </summary>
    private static void StartMine(Play play)
    {
        play.Run("tap Controller.UnlockMineShaftWithCash");
        Play.Give(100000000);
    }

    /// <summary>The tap target of the k-th shown row (newest first) of a manager popup list.</summary>
    private static string Row(string list, int k = 0)
    {
        // Only active children count, so hidden rows are skipped when k is counted; ElementAt
        // throws when fewer than k + 1 rows are shown.
        Transform row = SceneBuilder.FindPath("Graphic/popup.managerPopup/" + list).transform.Cast<Transform>()
            .Where(t => t.gameObject.activeSelf).ElementAt(k);
        // The loop has no bound. It returns at the first ProfileItem whose transform is the row;
        // otherwise it ends only when Play.Find throws for an index past the last component, which
        // All relies on.
        for (int i = 0; ; i++)
            if (Play.Find<ProfileItem>(i).transform == row)
                return "ProfileItem[" + i + "]";
    }

    /// <summary>
    /// Starts by closing the manager popup, so it expects one to be open. Each of the two stations
    /// then gets one hire with HireManager false, and the popup is closed again at the end.
    /// </summary>
    private static readonly string[] HireOnElevatorAndWarehouse = { "tap Manager.CloseManagerPopup", "click Elevator.managerButton", "tap Manager.HireManager false",
        "tap Manager.CloseManagerPopup", "click Warehouse.managerButton", "tap Manager.HireManager false", "tap Manager.CloseManagerPopup" };

    /// <summary>
    /// The notify icon is looked for in the text of the show command, so it counts only while that
    /// icon appears in the scene listing.
    /// </summary>
    private static bool BadgeShown(Play play) => play.Run("show").Contains("Graphic/iconNotify");

    /// <summary>Every live component of that type, in tap-index order.</summary>
    private static List<T> All<T>() where T : MonoBehaviour
    {
        // Play.Find gives no count, so indices are tried upward until it throws
        // InvalidOperationException. Everything found before that is returned, and the list is
        // empty if index 0 already throws.
        List<T> found = new List<T>();
        try { for (int i = 0; ; i++) found.Add(Play.Find<T>(i)); }
        catch (System.InvalidOperationException) { return found; }
    }

    /// <summary>
    /// Index 0 is the first shaft, 1 the elevator and 2 the warehouse; the skill test below relies
    /// on this order.
    /// </summary>
    private static Profile[] StationProfiles() => new[] { Play.Find<MineShaft>().Profiles, Elevator.instance.Profiles, Warehouse.instance.Profiles };

    [Fact]
    public void HireAssignsTheFirstListsTheRestSwapsAndShowsIdleCash()
    {
        using Play play = new Play();
        StartMine(play);
        // The first hire goes straight onto the empty shaft, and ten seconds of its work leave
        // cash in the shaft's stock.
        play.Run("click MineShaft[0].managerButton", "tap Manager.HireManager false", "wait 10");
        MineShaft shaft = Play.Find<MineShaft>();
        Profile first = shaft.Profiles;
        Assert.True(first.assign);
        Assert.True(shaft.Property.cash > 0);

        // With the shaft taken, the second hire only joins the unassigned list.
        play.Run("tap Manager.HireManager false");
        Profile second = Manager.instance.Profiles[1];
        Assert.False(second.assign);
        // Assigning from the list swaps the two: the second manager takes the shaft and the first
        // drops back to the list.
        play.Run("tap " + Row("unassignContent") + ".Assign");
        Assert.Same(second, shaft.Profiles);
        Assert.False(first.assign);
        play.Run("tap " + Row("assignContent") + ".Unassign");
        Assert.Null(shaft.Profiles);

        // Of the two hires through the confirm dialog, the first is the one counted in
        // hiredManagerByAds. The by-cash one is paid from the 25 super cash given, which brings
        // the balance back to the value read before.
        play.Run("tap Manager.ButtonConfirmHireManager true", "tap Manager.HireManagerNoJunior");
        int superCash = Controller.instance.GetSuperCash;
        Play.Give(0, 25);
        play.Run("tap Manager.ButtonConfirmHireManager true", "tap Manager.HireManagerNoJuniorByCash");
        Assert.Equal(1, PopupData.instance.hiredManagerByAds);
        Assert.Equal(superCash, Controller.instance.GetSuperCash);
        // Four managers in all, and the two from the confirm dialog are never Junior.
        Assert.Equal(4, Manager.instance.Profiles.Count);
        Assert.All(Manager.instance.Profiles.Skip(2), p => Assert.NotEqual(Experience.Junior, p.experience));
        Assert.DoesNotContain("confirmHireManager", play.Run("show"));

        // Idle income reads 0/s until the elevator and the warehouse have managers too.
        Assert.Equal("0/s", play.Label("Graphic/mainScreen.idleCash"));
        play.Run(HireOnElevatorAndWarehouse);
        Assert.NotNull(Warehouse.instance.Profiles);
        Assert.NotEqual("0/s", play.Label("Graphic/mainScreen.idleCash"));
    }

    [Fact]
    public void PriceGrowsWithEachHireOfThatKind()
    {
        using Play play = new Play();
        play.Run("tap Controller.UnlockMineShaftWithCash");
        // Shaft hire prices run 100, 300 and 900, as the sell test also shows. Two hires take 400,
        // and the label then shows the third price.
        Play.Give(1210);
        play.Run("click MineShaft[0].managerButton");
        Assert.Equal("100", play.Label("Graphic/popup.managerPopup/hirePriceLabel"));
        play.Run("tap Manager.HireManager false", "tap Manager.HireManager false");
        Assert.Equal("900", play.Label("Graphic/mainScreen.cash"));
        Assert.Equal("900", play.Label("Graphic/popup.managerPopup/hirePriceLabel"));
        // The elevator keeps its own count, so its first price is 100 again.
        play.Run("tap Manager.CloseManagerPopup", "click Elevator.managerButton");
        Assert.Equal("100", play.Label("Graphic/popup.managerPopup/hirePriceLabel"));
    }

    [Fact]
    public void SellPaysHalfOrAllAndChangeSkillCostsSuperCash()
    {
        using Play play = new Play();
        play.Run("tap Controller.UnlockMineShaftWithCash");
        Play.Give(1210);
        play.Run("click MineShaft[0].managerButton");
        // The three hires cost 100 + 300 + 900 = 1300, which is all the cash there is. The first
        // sits on the shaft, and the other two are listed newest first.
        play.Run("tap Manager.HireManager false", "tap Manager.HireManager false", "tap Manager.HireManager false");
        Assert.Equal("0", play.Label("Graphic/mainScreen.cash"));

        // Row 1 is the second hire, bought for 300. The Sell tap with 2 pays 150, half of that
        // price.
        play.Run("tap " + Row("unassignContent", 1) + ".Sell");
        Assert.Equal("300", play.Label("Graphic/popup.managerPopup/confirmPopup/confirm.price"));
        play.Run("tap Manager.Sell 2");
        Assert.Equal("150", play.Label("Graphic/mainScreen.cash"));
        // Row 0 is now the 900 hire. The ad sale pays its full price: 150 + 900 = 1050, shown as
        // 1.05K.
        play.Run("tap " + Row("unassignContent") + ".Sell", "tap Manager.WatchAdsToSellFullPrice");
        Assert.Equal("1.05K", play.Label("Graphic/mainScreen.cash"));
        Assert.Single(Manager.instance.Profiles);

        // Ultimate managers have no reset price, so the change is tried on a lower rank.
        do play.Run("tap Manager.ButtonConfirmHireManager true", "tap Manager.HireManagerNoJunior");
        while (Manager.instance.Profiles.Last().experience == Experience.Expert);
        // old is the newest hire, the head of the unassigned list that Row picks below.
        Profile old = Manager.instance.Profiles.Last();
        // Five super cash is below every reset price in the table used below, so the change is
        // refused and the manager stays.
        Play.Give(0, 5);
        play.Run("tap " + Row("unassignContent") + ".ChangeSkill", "tap Manager.ButtonOKReset");
        Assert.Equal("Not enough cash.", play.Label("Notify/notificationLabel"));
        Assert.Contains(old, Manager.instance.Profiles);

        // With 35 in hand the change goes through. The manager is replaced by a new one of the
        // same rank, and the price is taken by rank; for a rank whose value is 1, that leaves 35 −
        // 20 = 15.
        Play.Give(0, 30);
        play.Run("tap " + Row("unassignContent") + ".ChangeSkill", "tap Manager.ButtonOKReset");
        Assert.DoesNotContain(old, Manager.instance.Profiles);
        Profile changed = Manager.instance.Profiles.Last();
        Assert.Equal(old.experience, changed.experience);
        Assert.Equal(35 - new[] { 10, 20, 30 }[(int)old.experience], Controller.instance.GetSuperCash);
    }

    [Fact]
    public void SkillsRunFromEachButtonShowTheirTimerCoolDownAndMoveTheBadge()
    {
        using Play play = new Play();
        StartMine(play);
        // One hire at each station gives all three an assigned manager with a ready skill, and
        // that is what shows the badge.
        play.Run("click MineShaft[0].managerButton", "tap Manager.HireManager false");
        play.Run(HireOnElevatorAndWarehouse);
        Profile[] managers = StationProfiles();
        Assert.True(BadgeShown(play));

        // Each station's skill is started from a different place: the shaft's own button, the
        // elevator's row in its popup, and the warehouse's entry in the overview.
        play.Run("tap MineShaft[0].ManagerSkill false");
        Assert.Equal(Utilities.ConvertTime(managers[0].maintain), play.Label("MineShaft(Clone)/timerLabel"));
        play.Run("click Elevator.managerButton");
        play.Run("tap " + Row("assignContent") + ".ManagerSkill", "tap Manager.CloseManagerPopup");
        Assert.Equal(managers[1].maintain, managers[1].maintainRemaining);
        // The warehouse skill is still ready, so the badge stays.
        Assert.True(BadgeShown(play));
        // OverviewItem[1] is the warehouse here, since its profile is the one checked. Once all
        // three skills run, the badge goes away.
        play.Run("tap Manager.OverviewDisplay", "tap OverviewItem[1].ManagerSkill", "tap Manager.CloseOverview");
        Assert.Equal(managers[2].maintain, managers[2].maintainRemaining);
        Assert.False(BadgeShown(play));

        // After 60 seconds the shaft's skill has ended, and its label counts down the cooldown
        // instead.
        play.Run("wait 60");
        Assert.Equal(Utilities.ConvertTime(managers[0].cooldownRemaining), play.Label("MineShaft(Clone)/timerLabel"));
        // After 300 more seconds the cooldown is over: the label is gone and the ready skills
        // bring the badge back.
        play.Run("wait 300");
        Assert.Null(play.Label("MineShaft(Clone)/timerLabel"));
        Assert.True(BadgeShown(play));

        // The ad activation runs every manager's skill at once, for twice its normal duration.
        play.Run("tap Manager.OverviewDisplay", "tap Manager.VideoActiveAllManager");
        Assert.All(managers, p => Assert.Equal(p.maintain * 2, p.maintainRemaining));
        Assert.False(BadgeShown(play));
    }

    [Fact]
    public void AMultiplyManagerTakesBackOnlyTheBonusItsOwnSkillGave()
    {
        using Play play = new Play();
        StartMine(play);
        // Two more unlocks make three shafts, so the middle one has a neighbour above and below.
        play.Run("tap Controller.UnlockMineShaftWithCash", "tap Controller.UnlockMineShaftWithCash");
        // Super managers with the neighbours' x2 on the first and the third shaft.
        play.RestartWithEditedSave(data =>
        {
            data.cards.Add(new ManagerCard { skill = Skill.MultiplyIncomesCurrentAboveBelowShafts, position = Position.MineShaft, level = 1 });
            foreach (int floor in new[] { 0, 2 })
                data.mine[0].profile.Add(new Profile { position = Position.MineShaft, experience = Experience.Expert, skill = Skill.MultiplyIncomesCurrentAboveBelowShafts,
                    effective = 2, cooldown = 540, maintain = 30, assign = true, floor = floor, price = 100 });
        });
        MineShaft middle = Controller.instance.MineShafts[1];
        // Only the first shaft's skill runs, and it gives the middle shaft a bonus of 2.
        play.Run("tap MineShaft[0].ManagerSkill false");
        Assert.Equal(2, middle.Boosts.bonusTotalExtraction);

        // The idle one on the third shaft leaves; the first one's bonus stays.
        play.Run("click MineShaft[2].managerButton");
        // Row 0 of the assigned list is the third shaft's own manager. Its skill never ran, so
        // removing it must not take the bonus away.
        play.Run("tap " + Row("assignContent") + ".Unassign");
        Assert.Equal(2, middle.Boosts.bonusTotalExtraction);
    }

    [Fact]
    public void MergeUsesUpThreeOfARankForOneOfTheNextRank()
    {
        using Play play = new Play();
        StartMine(play);
        play.Run("click MineShaft[0].managerButton");
        // Twelve hires: the first takes the shaft, and the other eleven stay unassigned and can be
        // merged.
        for (int i = 0; i < 12; i++)
            play.Run("tap Manager.HireManager false");
        play.Run("tap Manager.CloseManagerPopup");

        // A card left in a slot while the tab is left is listed once on the way back.
        play.Run("tap Manager.OverviewDisplay", "tap Manager.MergeDisplay", "tap MergeItem[0].Tap", "tap Manager.OverviewDisplay", "tap Manager.MergeDisplay");
        // The merge tab lists each unassigned manager below Expert exactly once, even after a card
        // was left in a slot while the tab was closed and reopened.
        Assert.Equal(Manager.instance.Profiles.Count(p => !p.assign && p.experience != Experience.Expert), All<MergeItem>().Count);

        // The same merge is run twice, once paid with super cash and once by video.
        foreach (string pay in new[] { "tap Manager.ButtonMergeByCash", "tap Manager.ButtonVideoMergeConfirm" })
        {
            play.Run("tap Manager.OverviewDisplay", "tap Manager.MergeDisplay");
            List<MergeItem> items = All<MergeItem>();
            // The first rank in list order with at least three members is chosen, and its first
            // three rows are tapped into the slots.
            Experience rank = items.GroupBy(m => m.profile.experience).First(g => g.Count() >= 3).Key;
            List<int> picked = Enumerable.Range(0, items.Count).Where(i => items[i].profile.experience == rank).Take(3).ToList();
            play.Run(picked.Select(i => "tap MergeItem[" + i + "].Tap").ToArray());
            // The rate is three times the per-card rate for that rank; for the rank whose value is
            // 0 it is 3 × 30 = 90%.
            Assert.Equal(3 * new[] { 30, 20, 10 }[(int)rank] + "%", play.Label("Graphic/popup.overviewPopup/panelMerge/textTotalRate"));

            List<Profile> before = Manager.instance.Profiles.ToList();
            int superCash = Controller.instance.GetSuperCash;
            // Ten super cash is given each round. The cash payment spends it and the video leaves
            // it.
            Play.Give(0, 10);
            play.Run("tap Manager.ButtonMergeConfirm", pay, "wait 4");
            Assert.Equal(superCash + (pay.EndsWith("ByCash") ? 0 : 10), Controller.instance.GetSuperCash);
            Assert.All(picked, i => Assert.DoesNotContain(items[i].profile, Manager.instance.Profiles));
            List<Profile> added = Manager.instance.Profiles.Except(before).ToList();
            // A merge can fail. The three cards are gone either way, but only a success adds a
            // manager, exactly one rank higher.
            if (play.Label("Notify/notificationLabel") == "Failed!")
                Assert.Empty(added);
            else
            {
                Assert.Equal(rank + 1, Assert.Single(added).experience);
                // The merged card stays in the evolve slot until it is put away; the cash branch
                // taps the highest MergeItem index.
                string result = "Graphic/popup.overviewPopup/panelMerge/evolvePos/MergeItem(Clone)/experienceLabel";
                Assert.NotNull(play.Label(result));
                // A tap on the list puts the result away, and so does leaving the tab.
                if (pay.EndsWith("ByCash"))
                    play.Run("tap MergeItem[" + (All<MergeItem>().Count - 1) + "].Tap");
                else
                    play.Run("tap Manager.OverviewDisplay", "tap Manager.MergeDisplay");
                Assert.Null(play.Label(result));
            }
        }
    }

    [Fact]
    public void ChestsGiveCardsThatHireSuperManagersWithTheirLevelsNumbers()
    {
        using Play play = new Play();
        StartMine(play);
        // From 300 super cash, box 0 costs 50 (250 left), and the one box 1 bought costs 200,
        // leaving 50.
        Play.Give(0, 300);
        play.Run("tap Shop.OpenShop Graphic/popup.shopPopup/freeCashRect", "tap Gacha.BuyBox 0");
        Assert.Contains("Confirm/confirmPopup", play.Run("show"));
        play.Run("tap Confirm.ButtonYes", "wait 3");
        Assert.Equal(250, Controller.instance.GetSuperCash);
        // The cards revealed sum to 5, read from the number after the plus sign on each cardCount
        // line of the show output.
        Assert.Equal(5, play.Run("show").Split('\n').Where(l => l.Contains(".cardCount: +")).Sum(l => int.Parse(l.Split('+')[1])));
        // The second box 1 purchase is refused before its confirm dialog opens.
        play.Run("tap Gacha.CloseGachaPopup", "tap Gacha.BuyBox 1", "tap Confirm.ButtonYes", "wait 3", "tap Gacha.CloseGachaPopup", "tap Gacha.BuyBox 1");
        Assert.Equal(50, Controller.instance.GetSuperCash);
        Assert.Equal("Not enough cash.", play.Label("Notify/notificationLabel"));
        Assert.DoesNotContain("Confirm/confirmPopup", play.Run("show"));
        Assert.All(Manager.instance.Cards, card => Assert.True(card.level > 0));
        // Each card goes to the station that runs its skill, the one its super managers work.
        Dictionary<Skill, Position> stations = new Dictionary<Skill, Position>
        {
            [Skill.InstantBigBonusCash] = Position.MineShaft, [Skill.SpawnBonusCashEveryFiveSeconds] = Position.MineShaft,
            [Skill.MultiplyIncomesCurrentAboveBelowShafts] = Position.MineShaft, [Skill.WalkingSpeedAndLoadingSpeed] = Position.Warehouse,
            [Skill.InstantCashToWarehousePerSeconds] = Position.Warehouse, [Skill.MovementSpeedAndLoadingSpeed] = Position.Elevator,
            [Skill.InstantCashToElevatorPerSeconds] = Position.Elevator,
        };
        // ToDictionary throws on a repeated skill, so this passes only if each of the seven skills
        // holds exactly one card with the listed station.
        Assert.Equal(stations, Manager.instance.Cards.ToDictionary(card => card.skill, card => card.position));

        play.Run("click MineShaft[0].managerButton");
        Profile super = null;
        // Hires through the confirm dialog until a super manager of the InstantBigBonusCash card
        // comes up, stopping after 200 tries with super still null.
        for (int i = 0; i < 200 && super == null; i++)
        {
            play.Run("tap Manager.ButtonConfirmHireManager true", "tap Manager.HireManagerNoJunior");
            super = Manager.instance.Profiles.Find(p => p.skill == Skill.InstantBigBonusCash);
        }
        Assert.Equal(Experience.Expert, super.experience);
        // A super manager's numbers come from its card through the Manager getters.
        Assert.Equal(Manager.instance.GetSuperManagerEffective(super.skill), super.effective);
        Assert.Equal(Manager.instance.GetSuperManagerCooldown(super.skill), super.cooldown);
        Assert.Equal(Manager.instance.GetSuperManagerDuration(super.skill), super.maintain);

        // The newest hire heads the list; on the shaft its skill drops a bonus into the shaft's stock.
        play.Run("tap " + Row("unassignContent") + ".Assign");
        MineShaft shaft = Play.Find<MineShaft>();
        double stock = shaft.Property.cash;
        play.Run("tap MineShaft[0].ManagerSkill false");
        // The bonus is the shaft's total extraction times effective, added to its stock, and the
        // cooldown starts at its full value.
        Assert.Equal(stock + shaft.Property.totalExtraction * super.effective, shaft.Property.cash);
        Assert.Equal(super.cooldown, super.cooldownRemaining);
    }

    [Fact]
    public void RollsGiveEachStationOnlyItsSkillsAndSuperManagersOnlyFromItsCards()
    {
        using Play play = new Play();
        StartMine(play);
        Dictionary<Position, Skill[]> skills = new Dictionary<Position, Skill[]>
        {
            [Position.MineShaft] = new[] { Skill.UpgradeCost, Skill.MiningSpeed, Skill.WalkingSpeed, Skill.WalkingSpeedAndMiningSpeed, Skill.InstantBigBonusCash },
            [Position.Elevator] = new[] { Skill.UpgradeCost, Skill.LoadingSpeed, Skill.MovementSpeed, Skill.LoadExpansion, Skill.MovementSpeedAndLoadingSpeed, Skill.InstantCashToElevatorPerSeconds },
            [Position.Warehouse] = new[] { Skill.UpgradeCost, Skill.LoadingSpeed, Skill.WalkingSpeed, Skill.LoadExpansion, Skill.WalkingSpeedAndLoadingSpeed, Skill.InstantCashToWarehousePerSeconds },
        };
        // Six cards make a level 2 card: 1 for level 1, 5 for level 2.
        Manager.instance.AddManagerCard(new ManagerCard { skill = Skill.InstantBigBonusCash, position = Position.MineShaft, addCard = 6, leftCard = 6 });

        foreach (KeyValuePair<Position, Skill[]> station in skills)
        {
            // Each station is rolled 300 times. Only the shaft may yield the card's super manager,
            // between 10 and 60 times, and Junior must appear at least once everywhere.
            List<Profile> rolls = Enumerable.Range(0, 300).Select(i => Play.Find<Model>().GetManagerProfile(station.Key, 0)).ToList();
            Assert.All(rolls, p => Assert.Contains(p.skill, station.Value));
            Assert.Contains(rolls, p => p.experience == Experience.Junior);
            List<Profile> supers = rolls.FindAll(p => p.skill == Skill.InstantBigBonusCash);
            Assert.InRange(supers.Count, station.Key == Position.MineShaft ? 10 : 0, station.Key == Position.MineShaft ? 60 : 0);
            // The tuple is experience, effective, cooldown and maintain, the numbers of a level 2
            // card.
            Assert.All(supers, p => Assert.Equal((Experience.Expert, 3, 480, 60), (p.experience, p.effective, p.cooldown, p.maintain)));
            // The Controller roll with true gives no Junior in 30 tries at any station.
            Assert.All(Enumerable.Range(0, 30), i => Assert.NotEqual(Experience.Junior, Controller.instance.GetManagerProfile(station.Key, true).experience));
        }
    }

    [Fact]
    public void CardsClimbSeveralLevelsAtOnceAndSurplusAtMaxPaysAnHourOfIdleCash()
    {
        using Play play = new Play();
        StartMine(play);
        // One manager per station makes idle income positive, which the payout checked at the end
        // depends on.
        play.Run("click MineShaft[0].managerButton", "tap Manager.HireManager false");
        play.Run(HireOnElevatorAndWarehouse);
        double idle = Controller.instance.GetIdleCash();
        Assert.True(idle > 0);

        // Levels 1 to 3 cost 1 + 5 + 10 cards.
        Manager.instance.AddManagerCard(new ManagerCard { skill = Skill.GiftPigAppearRate, position = Position.Warehouse, addCard = 16, leftCard = 16 });
        ManagerCard card = Assert.Single(Manager.instance.Cards);
        // Sixteen cards reach level 3 with none left over.
        Assert.Equal((3, 0), (card.level, card.leftCard));

        // Levels 4 and 5 cost 20 + 50; the 30 left over at the top pay one hour of idle income.
        double cash = Play.SavedCash();
        Manager.instance.AddManagerCard(new ManagerCard { skill = Skill.GiftPigAppearRate, position = Position.Warehouse, addCard = 100, leftCard = 100 });
        // Level 5 is the top, and the surplus is used up by the payout, so no cards are left.
        Assert.Equal((5, 0), (card.level, card.leftCard));
        Assert.Equal(cash + idle * 3600, Play.SavedCash());
    }
}
