using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pays collected cash as a few coins that fly to the cash counter. Each coin credits its share on
/// arrival (CashItem), so nothing is credited here.
/// </summary>
public class CollectItem : MonoBehaviour
{
    private List<CashItem> pool = new List<CashItem>();

    [SerializeField] private int coins = 5;
    [SerializeField] private float spread = 1f;
    [SerializeField] private GameObject cashItemPrefab = null;
    [SerializeField] private Transform startPoint = null;
    [SerializeField] private Transform cashCounter = null;

    /// <summary>
    /// The coins start at from, or at the start point when there is none, and share the cash
    /// equally.
    /// </summary>
    public void Collect(double cash, Transform from = null)
    {
        if (cash <= 0)
            return;

        Vector3 origin = from != null ? from.position : startPoint.position;
        double share = cash / coins;

        for (int i = 0; i < coins; i++)
        {
            CashItem item = pool.Find(target => !target.gameObject.activeSelf);

            if (item == null)
            {
                item = Instantiate(cashItemPrefab, origin, Quaternion.identity).GetComponent<CashItem>();
                item.transform.SetParent(transform);
                pool.Add(item);
            }

            item.transform.position = origin;
            item.gameObject.SetActive(true);
            // The first leg scatters the coins around the origin before they head for the counter.
            Vector3 scatter = Random.insideUnitSphere * spread;
            scatter.z = 0;
            item.Initialize(share, origin + scatter, cashCounter);
        }
    }
}
