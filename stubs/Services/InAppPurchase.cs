// Stand-in for the app store. It answers unpaid: no purchase goes through, so nothing is granted,
// and the game's notice says so. Only a test's own call to SetPaid lets purchases succeed, and only
// until the next launch.
using System;
using System.Collections.Generic;
using UnityEngine;

public class InAppPurchase : MonoBehaviour
{
    public static InAppPurchase instance = null;

    private static bool paid;

    /// <summary>Store prices by product index, as the store would localize them.</summary>
    [SerializeField] private string[] prices = null;

    /// <summary>Product indices asked for, in order.</summary>
    public readonly List<int> requested = new List<int>();

    private void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;
        // A new launch starts unpaid, whatever a test set before.
        paid = false;
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>For tests only: whether the store completes purchases.</summary>
    public static void SetPaid(bool value)
    {
        paid = value;
    }

    public void BuyProduct(int index, Action onSuccess)
    {
        requested.Add(index);
        Complete(onSuccess);
    }

    public void RemoveAds(Action onSuccess)
    {
        Complete(() =>
        {
            PlayerPrefs.SetInt("Paid", 1);
            onSuccess();
        });
    }

    public string GetLocalizePrice(int index)
    {
        return prices != null && index >= 0 && index < prices.Length ? prices[index] : string.Empty;
    }

    public void RestorePurchases()
    {
        Notify.instance.ShowNotification("No purchases to restore.");
    }

    private void Complete(Action onSuccess)
    {
        if (paid)
        {
            onSuccess();
            return;
        }

        Notify.instance.ShowNotification("Purchase failed.");
        Sound.instance.Play("Notification");
    }
}
