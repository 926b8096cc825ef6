using UnityEngine;

/// <summary>
/// Pays collected cash into the event mine, with a burst of coins where the cash comes from.
/// </summary>
public class _CollectGift : MonoBehaviour
{
    [SerializeField] private GameObject coinEffect = null;
    [SerializeField] private Transform startPoint = null;

    /// <summary>
    /// The coins burst at from, or at the start point when there is none. The offline collect
    /// pays nothing itself, so this is where that cash reaches the mine.
    /// </summary>
    public void Collect(double cash, Transform from)
    {
        Vector3 origin = from != null ? from.position : startPoint.position;
        Instantiate(coinEffect, origin, Quaternion.identity);

        _Events.instance.SetCash(cash);
    }
}
