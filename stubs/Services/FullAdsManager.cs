// Stand-in for the full-screen ad service: records where an ad was asked for, and shows none
// once ads were removed by a purchase (the "Paid" key).
using System.Collections.Generic;
using UnityEngine;

public class FullAdsManager : MonoBehaviour
{
    public static FullAdsManager instance = null;

    /// <summary>Placements an ad was shown for.</summary>
    public readonly List<TypeAds> shown = new List<TypeAds>();

    private void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public void ShowFullAds(TypeAds type)
    {
        if (PlayerPrefs.HasKey("Paid"))
            return;

        shown.Add(type);
    }
}
