// Stand-in for the analytics service: records each event it is sent, in order, and sends nothing
// anywhere. A persistent object made in the Splash scene.
using System.Collections.Generic;
using UnityEngine;

public class Tracking : MonoBehaviour
{
    public static Tracking instance = null;

    /// <summary>Every event sent, as "Name: arguments".</summary>
    public readonly List<string> events = new List<string>();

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

    private void Record(string name, params object[] args)
    {
        events.Add(name + ": " + string.Join(", ", args));
    }

    public void AdsRevenue(string placement) => Record("AdsRevenue", placement);
    public void IAP(string product) => Record("IAP", product);
    public void Rate(string rate) => Record("Rate", rate);
    public void SeasionAction(string screen, bool firstOpen) => Record("SeasionAction", screen, firstOpen);
    public void SuperCashUseBuyBoost(int price, string item) => Record("SuperCashUseBuyBoost", price, item);
    public void SuperCashUseBuyBox(int price, string box) => Record("SuperCashUseBuyBox", price, box);
    public void SuperCashUseBuyCash(int price, string label) => Record("SuperCashUseBuyCash", price, label);
    public void SuperCashUseUnlockBarrier(int cost, int basePrice) => Record("SuperCashUseUnlockBarrier", cost, basePrice);
    public void SuperCashUseUnlockRoom(int cost, int shafts) => Record("SuperCashUseUnlockRoom", cost, shafts);
    public void EventDifficult(string difficulty) => Record("EventDifficult", difficulty);
    public void EventCount() => Record("EventCount");
}
