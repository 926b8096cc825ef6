using UnityEngine;

/// <summary>
/// Counts what the player did this session that the offer popups take into account.
/// </summary>
public class PopupData : MonoBehaviour
{
    public static PopupData instance = null;

    /// <summary>Managers hired through a rewarded video.</summary>
    public int hiredManagerByAds;

    private void Awake()
    {
        instance = this;
    }
}
