using UnityEngine;

/// <summary>
/// The event mine's offer to collect the offline cash once more after an ad.
/// </summary>
public class _Recollect : MonoBehaviour
{
    public void Initialize(int offlineTime, double cash)
    {
    }
}
