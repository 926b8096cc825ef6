using UnityEngine;

/// <summary>
/// The map of mines: unlock, travel and prestige.
/// </summary>
public class WorldMap : MonoBehaviour
{
    public void CloseWorldMap()
    {
    }

    public void PrestigePopupClose()
    {
    }
}
