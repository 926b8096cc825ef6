using UnityEngine;

/// <summary>
/// Decides which pack offer to show once the start-up popups are done.
/// </summary>
public class PopupShow : MonoBehaviour
{
    /// <summary>A chest was bought with super cash this session.</summary>
    public bool bougthChest;

    public void CloseOfflinePopup()
    {
    }

    public void ClosePopup()
    {
    }
}
