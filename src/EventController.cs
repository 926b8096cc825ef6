using UnityEngine;

/// <summary>
/// The event mine's entry in the main mine: its popup with difficulties, points and rewards.
/// </summary>
public class EventController : MonoBehaviour
{
    public void EventPopupDisplay()
    {
    }

    public void CloseAllPopup()
    {
    }
}
