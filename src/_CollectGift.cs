using UnityEngine;

/// <summary>
/// Pays collected cash into the event mine.
/// </summary>
public class _CollectGift : MonoBehaviour
{
    public void Collect(double cash, Transform from)
    {
        _Events.instance.SetCash(cash);
    }
}
