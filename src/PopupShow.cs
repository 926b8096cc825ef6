using System.Collections;
using UnityEngine;

/// <summary>
/// Decides which pack offer to show once the start-up popups are done.
/// </summary>
public class PopupShow : MonoBehaviour
{
    /// <summary>A chest was bought with super cash this session.</summary>
    public bool bougthChest;

    /// <summary>Set once the first offer check of this session has run.</summary>
    private bool sessionStarted;

    #region Setting
    /// <summary>Managers hired through rewarded videos before the expert pack is offered.</summary>
    [SerializeField]
    private int hiredManagerByAdsToOffer;
    #endregion
    #region Reference
    [SerializeField]
    private Graphic graphic;
    [SerializeField]
    private Setting setting;
    [SerializeField]
    private DailyGifts dailyGifts;
    [SerializeField]
    private SpecialPack specialPack;
    [SerializeField]
    private GameObject dailyGiftPopup;
    #endregion

    /// <summary>
    /// Runs when the offline reward step is over, at start and on resume. The offline popup may
    /// have closed a due daily gift (CloseAllPopup), so the gift is offered again first, and the
    /// offer waits for it.
    /// </summary>
    public void CloseOfflinePopup()
    {
        dailyGifts.Initialize();
        StartCoroutine(ShowOffer());
    }

    private IEnumerator ShowOffer()
    {
        // Two dialogs would share one overlay, and closing either would hide it under the other.
        while (dailyGiftPopup.activeInHierarchy)
            yield return null;

        bool firstCheck = !sessionStarted;
        sessionStarted = true;

        // A new player gets to know the game before being offered anything.
        if (PlayerPrefs.GetInt("NewUserSession", 0) < 2)
            yield break;

        Graphic.Dialog offer;

        // What the player just did picks the offer: buying chests with super cash or hiring
        // managers through videos shows an interest in managers; a full offline storage (offline
        // cash was lost) an interest in idle cash. The packs owned already are not offered again.
        if (bougthChest)
        {
            bougthChest = false;
            offer = Graphic.Dialog.ExpertPack2;
        }
        else if (PopupData.instance.hiredManagerByAds >= hiredManagerByAdsToOffer)
        {
            PopupData.instance.hiredManagerByAds = 0;
            offer = Graphic.Dialog.ExpertPack1;
        }
        else if (Controller.instance.GetLastOfflineTime() >= setting.configuration.maxStorageTime && specialPack.SpecialPack2 == 0)
            // The gold pack: x2 offline cash.
            offer = Graphic.Dialog.OfflinePack;
        else if (Controller.instance.GetLastOfflineTime() >= setting.configuration.maxStorageTime && specialPack.SpecialPack1 == 0)
            // The purple pack: x2 offline cash and x2 income while playing.
            offer = Graphic.Dialog.OnOfflinePack;
        else if (firstCheck && specialPack.StartedPack == 0)
            // Only at the start of a session, not on every resume.
            offer = Graphic.Dialog.StarterPack;
        else
            yield break;

        graphic.ShowPopup(true, offer);
        Sound.instance.Play("Popup");
    }

    /// <summary>
    /// Closes whichever pack offer is open, the hot deal included.
    /// </summary>
    public void ClosePopup()
    {
        graphic.ShowPopup(false, Graphic.Dialog.StarterPack);
        graphic.ShowPopup(false, Graphic.Dialog.ExpertPack1);
        graphic.ShowPopup(false, Graphic.Dialog.ExpertPack2);
        graphic.ShowPopup(false, Graphic.Dialog.OfflinePack);
        graphic.ShowPopup(false, Graphic.Dialog.OnOfflinePack);
        graphic.ShowPopup(false, Graphic.Dialog.HotDealPack);
    }
}
