/// <summary>
/// Where a full-screen ad is asked for; the ad service uses it to pace them.
/// </summary>
public enum TypeAds
{
    ClickButton,
    LevelUp,
    OpenBasement
}
