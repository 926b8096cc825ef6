/// <summary>
/// Manager skills. Values are saved by number in settings and saves, so new skills go at the end.
/// </summary>
public enum Skill
{
    UpgradeCost,
    MiningSpeed,
    LoadingSpeed,
    WalkingSpeed,
    MovementSpeed,
    LoadExpansion,
    WalkingSpeedAndMiningSpeed,
    WalkingSpeedAndLoadingSpeed,
    MovementSpeedAndLoadingSpeed,
    InstantCashToWarehousePerSeconds,
    InstantCashToElevatorPerSeconds,
    InstantBigBonusCash,
    SpawnBonusCashEveryFiveSeconds,
    MultiplyIncomesCurrentAboveBelowShafts,
    MultiplyTotalTransportation,
    GiftPigAppearRate
}
