using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The event mine's entry in the main mine: its popup with the difficulties, the event points and
/// the chest they pay for. It also opens by itself after a finished event, through Controller.
/// </summary>
public class EventController : MonoBehaviour
{
    #region Settings
    // Serializable settings.
    /// <summary>Event points one reward chest costs.</summary>
    [SerializeField]
    private int rewardPoints;

    [SerializeField]
    private FlyCam flyCam;
    [SerializeField]
    private Gacha gacha;
    [SerializeField]
    private Graphic graphic;

    /// <summary>The popup; the gacha keeps it open behind a chest opened from here.</summary>
    [SerializeField]
    private GameObject eventPopup;
    [SerializeField]
    private Text pointsLabel;
    [SerializeField]
    private Text rewardPriceLabel;
    [SerializeField]
    private Button rewardButton;
    /// <summary>One button per difficulty, in MissionTYPE order.</summary>
    [SerializeField]
    private Button[] difficultyButtons;
    #endregion

    #region Callbacks
    private void Awake()
    {
        for (int i = 0; i < difficultyButtons.Length; i++)
        {
            MissionTYPE missionTYPE = (MissionTYPE)i;
            difficultyButtons[i].onClick.AddListener(() => { ComeInEvent(missionTYPE); });
        }

        rewardButton.onClick.AddListener(ClaimReward);
    }

    public void EventPopupDisplay()
    {
        Refresh();

        eventPopup.SetActive(true);
        // As for the other popups: the back key closes it and the camera stays put behind it.
        graphic.PopupIsShow = true;
        flyCam.CanDrag = false;
        Sound.instance.Play("Popup");
    }

    private void Refresh()
    {
        _Database.Data data = _Database.instance.GetData;

        pointsLabel.text = data.eventPoints.ToString();
        rewardPriceLabel.text = rewardPoints.ToString();
        rewardButton.interactable = data.eventPoints >= rewardPoints;

        // A running event can only be continued at its own difficulty, since its mine is kept.
        // Otherwise each difficulty up to the highest one unlocked can be started.
        for (int i = 0; i < difficultyButtons.Length; i++)
        {
            difficultyButtons[i].interactable = data.onGoing ? i == (int)data.missionTYPE : i <= data.missionUnlocked;
        }
    }

    /// <summary>
    /// Starts or continues the event at this difficulty. The main mine saves itself on the way
    /// out.
    /// </summary>
    public void ComeInEvent(MissionTYPE missionTYPE)
    {
        _Database.Data data = _Database.instance.GetData;
        // Only a running event is continued. A finished one whose Claim was skipped (the game
        // closed at its Complete popup) still holds its mine, so it is emptied here, keeping the
        // points and the unlocked difficulties; the event mine then starts it afresh.
        if (!data.onGoing)
            data.Initialize();

        data.missionTYPE = missionTYPE;
        data.onGoing = true;
        _Database.instance.SetData(data);

        Controller.instance.ComeInEventMine();
    }

    /// <summary>
    /// Spends the points on a chest, opened by the gacha over this popup.
    /// </summary>
    public void ClaimReward()
    {
        _Database.Data data = _Database.instance.GetData;
        data.eventPoints -= rewardPoints;
        _Database.instance.SetData(data);

        Refresh();
        gacha.OpenBoxEventReward();
    }

    public void CloseAllPopup()
    {
        if (!eventPopup.activeSelf)
            return;

        eventPopup.SetActive(false);
        graphic.PopupIsShow = false;
        flyCam.CanDrag = true;
    }
    #endregion
}
