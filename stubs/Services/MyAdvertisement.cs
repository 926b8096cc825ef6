// Stand-in for the rewarded video ad service: an ad is always ready and a shown video counts as
// watched to the end, so the success callback runs at once. A test may make the next videos fail.
using System;
using UnityEngine;

public class MyAdvertisement : MonoBehaviour
{
    public static MyAdvertisement instance = null;

    /// <summary>Set by a test: videos are not watched to the end, so the failed callback runs.</summary>
    public bool failVideos;
    /// <summary>Videos shown so far.</summary>
    public int shown;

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

    public bool IsReady()
    {
        return true;
    }

    public void ShowReward(Action success, Action failed)
    {
        shown++;

        if (failVideos)
            failed?.Invoke();
        else
            success?.Invoke();
    }
}
