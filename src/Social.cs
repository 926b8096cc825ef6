using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Social popup. Holds a share flag and a share reward.
/// </summary>
public class Social : MonoBehaviour {

    [SerializeField] private Graphic graphic;
    [SerializeField] private Text userName;
    [SerializeField] private Sprite userNull;
    [SerializeField] private Image userPicture;
    [SerializeField] private GameObject loginButton;
    [SerializeField] private GameObject shareButton;

    private string shared = "Shared";
    private string shareSuccess = "Share success.";
    private string youAreLoggedIn = "You are logged in.";
    private string youAreNotLoggedIn = "You aren't logged in.";
    private string sharedRewardReceived = "Shared reward received.";

    // ######################################## //
    public int Shared {
        get { return PlayerPrefs.GetInt(shared, 0); }
        set { PlayerPrefs.SetInt(shared, value); }
    }

    // ######################################## //
    private void Start() {
    }

    // ######################################## //
    public void OpenSocialPopup() {
    }

    // ######################################## //
    public void CloseSocialPopup() {
        graphic.ShowPopup(false, Graphic.Dialog.Social);
    }

    // ######################################## //
    private void ShareSuccess() {
        // Set the flag before granting 20 premium cash, so the shared state is saved with the
        // reward.
        Shared = 1;
        Controller.instance.SetSuperCash(20);
        Notify.instance.ShowNotification(shareSuccess);
    }

    // ######################################## //
    private void LoginSuccess() {
    }

    // ######################################## //
    public void Share() {
    }

    // ######################################## //
    public void Login() {
    }
}
