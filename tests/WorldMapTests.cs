/*
 * Drives the world map, the prestige tower and the miner skins through Play scripts of tap, click,
 * wait and key commands. It then checks both on-screen labels and the Controller, SkillBuilder and
 * Collectible state those commands change. ResetMine and Prestige build up the reset count that
 * sets mine prices, multipliers and tower floors. Tests that need many resets give a large amount
 * of cash first so no purchase fails.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class WorldMapTests
{
    /// <summary>
    /// Label paths are looked up under these prefixes, and Label returns null when the node is
    /// absent.
    /// </summary>
    private const string Map = "Graphic/popup.worldMap/";
    private const string Tower = "Graphic/popup.skillBuilderPopup/prestigeLabel";

    /// <summary>
    /// Read live each time, because entering another mine swaps the shaft list and target mine.
    /// </summary>
    private static Database.Data Data => Controller.instance.Data;
    private static List<MineShaft> Shafts => Controller.instance.MineShafts;

    /// <summary>Resets that mine from the world map's prestige popup.</summary>
    private static void ResetMine(Play play, int mine)
    {
        play.Run("tap WorldMap.OpenWorldMap", "click WorldMap[0].mines[" + mine + "].prestigeButton", "click WorldMap[0].prestigePopup.resetButton");
    }

    /// <summary>Prestiges the mine being played, builds the floor the tower opens with and closes it.</summary>
    private static void Prestige(Play play)
    {
        // Always resets whichever mine is being played, not a fixed index.
        ResetMine(play, Data.targetMine);
        play.Run("tap SkillBuilder.Build", "wait 1.5", "tap SkillBuilder.ClosePrestigeTower");
    }

    [Fact]
    public void UnlockedMineIsEnteredAndEachMineKeepsItsOwnShafts()
    {
        using Play play = new Play();
        // Earns some cash first; at 5M the second mine is still out of reach.
        play.Run("tap Controller.UnlockMineShaftWithCash", "tap MineShaft.StartMining", "wait 12", "tap WorldMap.OpenWorldMap");
        Assert.Equal("Playing", play.Label(Map + "mines[0].stateLabel"));
        Assert.Equal("Locked", play.Label(Map + "mines[1].stateLabel"));
        Assert.Equal("5M", play.Label(Map + "mines[1].priceLabel"));

        play.Run("click WorldMap[0].mines[1].unlockButton");
        Assert.Equal("Not enough coin.", play.Label("Notify/notificationLabel"));

        Play.Give(100000000000);
        play.Run("click WorldMap[0].mines[1].unlockButton");
        Assert.Equal(1, Data.targetMine);
        // Given cash plus the starting 100, less 10 for the first shaft and 5M for mine 1.
        Assert.Equal(100000000000 + 100 - 10 - 5000000, Data.cash);
        Assert.Equal(Mineral.Copper, Controller.instance.GetMineral);
        Assert.Equal("RoomCopper", Play.Find<MineralMine>().GetComponentInChildren<SpriteRenderer>().sprite.name);
        Assert.Empty(Shafts);

        // Copper's multiplier is x5: its first shaft carries 100 where Coal's carries 20.
        play.Run("tap Controller.UnlockMineShaftWithCash", "tap Controller.UnlockMineShaftWithCash");
        Assert.Equal(100, Shafts[0].Property.workerCapacity);

        play.Run("tap WorldMap.OpenWorldMap", "click WorldMap[0].mines[0].enterButton");
        Assert.Equal(Mineral.Coal, Controller.instance.GetMineral);
        // The Coal shaft still holds the 20 it mined before travelling.
        Assert.Equal(20, Shafts[0].Property.cash);
        play.Run("tap WorldMap.OpenWorldMap", "click WorldMap[0].mines[1].enterButton");
        // Copper's two shafts bought earlier survive the round trip.
        Assert.Equal(2, Shafts.Count);
    }

    [Fact]
    public void PrestigeRestartsTheMineWithTheNextMultiplierAndAFloorToBuild()
    {
        using Play play = new Play();
        Play.Give(100000000000);
        play.Run("tap Controller.UnlockMineShaftWithCash", "tap WorldMap.OpenWorldMap", "click WorldMap[0].mines[0].prestigeButton");
        // First reset costs 3M and raises the multiplier from x1 to x2.
        Assert.Equal("3M", play.Label(Map + "prestigePopup.popup/prestigePopup.priceLabel"));
        Assert.Equal("+20", play.Label(Map + "prestigePopup.popup/prestigePopup.superCashLabel"));
        Assert.Equal("x1 > x2", play.Label(Map + "prestigePopup.popup/prestigePopup.multiplierLabel"));
        play.Run("tap WorldMap.PrestigePopupClose");
        Assert.Null(play.Label(Map + "prestigePopup.popup/prestigePopup.priceLabel"));

        play.Run("click WorldMap[0].mines[0].prestigeButton", "click WorldMap[0].prestigePopup.resetButton");
        Assert.Equal(1, Data.mine[0].resetCount);
        // With only one shaft bought, the cash lost is 10 plus the 3M price.
        Assert.Equal(100000000000 + 100 - 10 - 3000000, Data.cash);
        Assert.Equal("20", play.Label("Graphic/mainScreen.superCash"));
        Assert.Empty(Shafts);
        // The tower opens with nothing built but the first floor granted.
        Assert.Equal("0/8", play.Label(Tower));
        Assert.Equal(1, SkillBuilder.instance.Property.currentSkill);

        // A manager hired after the reset stays with the mine across travels.
        play.Run("tap SkillBuilder.Build", "wait 1.5", "tap SkillBuilder.ClosePrestigeTower", "click Elevator[0].managerButton", "tap Manager.HireManager False",
            "tap Manager.CloseManagerPopup", "tap WorldMap.OpenWorldMap", "click WorldMap[0].mines[1].unlockButton",
            "tap WorldMap.OpenWorldMap", "click WorldMap[0].mines[0].enterButton");
        // The unlock click also enters mine 1, so returning to mine 0 proves the manager was kept.
        Assert.Single(Data.mine[0].profile);
    }

    [Fact]
    public void PrestigePriceTriplesWithEachReset()
    {
        using Play play = new Play();
        Play.Give(100000000000);
        Prestige(play);
        play.Run("tap WorldMap.OpenWorldMap");
        Assert.Equal("9M", play.Label(Map + "mines[0].priceLabel"));
        Prestige(play);
        // Prices 3M then 9M; no shaft was bought, so no 10 is taken.
        Assert.Equal(100000000000 + 100 - 3000000 - 9000000, Data.cash);
    }

    [Fact]
    public void TowerBuildsTheGrantedFloorAndAppliesItsEffect()
    {
        using Play play = new Play();
        play.Run("tap WorldMap.OpenWorldMap", "tap SkillBuilder.OpenPrestigeTower", "wait 1.1");
        // While the tower is open, the map's labels cannot be found.
        Assert.Null(play.Label(Map + "mines[0].stateLabel"));
        Assert.Equal("0/8", play.Label(Tower));
        play.Run("click SkillBuilder[0].floors[0]");
        Assert.Equal("Prestige more in any mine to unlock.", play.Label("Notify/notificationLabel"));
        play.Run("tap SkillBuilder.ClosePrestigeTower");

        Play.Give(100000000000);
        ResetMine(play, 0);
        play.Run("tap SkillBuilder.Build", "wait 1.5");
        Assert.Equal("1/8", play.Label(Tower));
        // The first floor gives the ads boost 30% more time: a video adds 2h 36m instead of 2h.
        play.Run("tap SkillBuilder.ClosePrestigeTower", "tap Boost.OpenBoostPopup", "tap Boost.AddAdsBoost", "tap Boost.CloseBoostPopup");
        // 7200 seconds times 1.3 is 9360; the range allows a tick to have elapsed.
        Assert.InRange(Play.Find<Boost>().AdsBoostRemaining, 9359, 9360);

        // Closing (the back key: the close button waits for the build) with the next floor still unbuilt builds it.
        ResetMine(play, 0);
        play.Run("key Escape");
        // Four resets in all by the end of this test, so the fourth floor is built before the
        // manager check.
        Assert.Equal(2, SkillBuilder.instance.Property.lastSkill);

        // The fourth floor lengthens a manager's skill by 20%, a shaft manager's too.
        Prestige(play);
        Prestige(play);
        play.Run("tap Controller.UnlockMineShaftWithCash", "click MineShaft[0].managerButton", "tap Manager.HireManager False", "tap MineShaft.ManagerSkill False");
        // A factor of 6/5 is the 20% lengthening.
        Assert.Equal(Shafts[0].Profiles.maintain * 6 / 5, Shafts[0].Profiles.maintainRemaining);
    }

    [Fact]
    public void SecondFloorIsAppliedOnce()
    {
        using Play play = new Play();
        Play.Give(100000000000);
        Prestige(play);
        Prestige(play);
        // The values below, read after restarting, hold a single 2 in the skin list and a 30 boost
        // time, so the floor's grant was not added again on load.
        play.Restart();

        Assert.Equal(new List<float> { 1, 2 }, Collectible.instance.Property.minerUnlockSkin);
        Assert.Equal(2f, Collectible.instance.GetSkinEffective(Collectible.SkinTYPE.Miner));
        Assert.Equal(30f, SkillBuilder.instance.Property.adsBoostTime);
        Assert.Equal(2, SkillBuilder.instance.Property.lastSkill);
    }

    [Fact]
    public void MinerSkinMultipliesWhatMinersPayAndEveryMinerFollowsTheChoice()
    {
        using Play play = new Play();
        Play.Give(100000000000);
        Prestige(play);
        Prestige(play);
        play.Run("tap Controller.UnlockMineShaftWithCash", "tap MineShaft.StartMining", "wait 12");
        // Capacity 80 after two resets, paid twice over by the tower's x2 miner skin.
        Assert.Equal(160, Shafts[0].Property.cash);
        play.Run("click MineShaft[0].levelButton");
        Assert.Equal("160", play.Label("Graphic/popup.mineShaftPopup/mineShaftPopup.workerCapacity"));

        play.Run("tap Controller.CloseMineShaftPopup", "tap Collectible.OpenCollectible");
        Assert.Equal("x2", play.Label("Graphic/popup.collectiblePopup/minerSkins[1]/minerSkins[1][0]"));
        play.Run("click Collectible[0].minerSkins[0]", "tap Collectible.CloseCollectible", "tap MineShaft.StartMining", "wait 12");
        // With skin 0 chosen, the next load adds 80, the capacity without the x2.
        Assert.Equal(160 + 80, Shafts[0].Property.cash);
    }
}
