using UnityEngine;

/// <summary>
/// The event mine's ad boost.
/// </summary>
public class _EventBoost : MonoBehaviour
{
    private int adsBoostRemaining;

    public int AdsBoostRemaining
    {
        get { return adsBoostRemaining; }
        set { adsBoostRemaining = value; }
    }

    public void Initialize()
    {
    }
}
