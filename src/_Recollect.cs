/*
 * Pays the offline cash a second time through a rewarded ad, for a limited time. Initialize keeps
 * the cash, shows it and the button, and starts a countdown of storageTime seconds. Refresh clears
 * the cash, hides the button and closes the popup. Either a watched ad or the end of the countdown
 * calls Refresh, and a watched ad first pays the kept cash through collectGift.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The event mine's second chance at the offline cash: after an undoubled collect, an ad pays the
/// same cash once more while the offer lasts.
/// </summary>
public class _Recollect : MonoBehaviour
{
    private double storageCash;
    private Coroutine cooldown;
    private WaitForSeconds waitForSeconds;

    #region Reference
    [SerializeField]
    private int storageTime;
    [SerializeField]
    private int minOfflineTime;
    [SerializeField]
    private Text durationLabel;
    [SerializeField]
    private _EventGraphic graphic;
    [SerializeField]
    private _CollectGift collectGift;
    [SerializeField]
    private GameObject recollectButton;
    #endregion
    #region Initialize
    public void Initialize(int offlineTime, double cash)
    {
        // Shorter absences get no offer, and nothing else is changed.
        if (offlineTime < minOfflineTime) return;
        storageCash = cash;
        graphic.RecollectDisplay(storageCash);
        recollectButton.SetActive(true);
        waitForSeconds = new WaitForSeconds(1);
        cooldown = StartCoroutine(Cooldown());
    }
    #endregion
    #region Logic
    public void Refresh()
    {
        storageCash = 0;
        recollectButton.SetActive(false);
        graphic.ShowPopup(false, _EventGraphic.Dialog.Recollect);
    }

    /// <summary>
    /// Watch Ads to Recollect
    /// </summary>
    public void WatchAdsToRecollect()
    {
        // An ad that is not ready and a video that fails give the same notice and sound; only the
        // success callback pays.
        if (MyAdvertisement.instance.IsReady())
        {
            MyAdvertisement.instance.ShowReward(() => {
                collectGift.Collect(storageCash, null);
                Sound.instance.Play("Collect");
                // Without this, the countdown would keep updating the label and call Refresh again
                // when it ends.
                if (cooldown != null) StopCoroutine(cooldown);
                Refresh();
                Tracking.instance.AdsRevenue("DoubleOfflineCash");
            },() => {
                Notify.instance.ShowNotification("No video rewarded.");
                Sound.instance.Play("Notification");
            });
        }
        else
        {
            Notify.instance.ShowNotification("No video rewarded.");
            Sound.instance.Play("Notification");
        }
    }

    private IEnumerator Cooldown()
    {
        // The label shows the time before each one-second wait, e.g. storageTime 300 shows 300
        // down to 1 and never 0; then Refresh ends the offer.
        int timer = storageTime;
        while (timer > 0)
        {
            durationLabel.text = Utilities.ConvertTime(timer);
            yield return waitForSeconds;
            timer--;
        }
        Refresh();
    }
    #endregion
    #region Button
    public void ShowRecollectPopup(bool value)
    {
        graphic.ShowPopup(value, _EventGraphic.Dialog.Recollect);
    }
    #endregion
}
