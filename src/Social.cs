/*
 * Runs the social popup. It shows the account from SignIn, or a not-logged-in state with a login
 * button, and passes share and login requests to SignIn along with success and failure callbacks.
 * The first successful share is rewarded once, and a PlayerPrefs flag records it so later shares
 * only notify.
 */
using UnityEngine;
using UnityEngine.UI;

public class Social : MonoBehaviour {

    [SerializeField] private Graphic graphic;
    [SerializeField] private Text userName;
    [SerializeField] private Sprite userNull;
    [SerializeField] private Image userPicture;
    [SerializeField] private GameObject loginButton;
    [SerializeField] private GameObject shareButton;

    /// <summary>
    /// PlayerPrefs key. A value of 0, the default when the key is absent, means the share reward is
    /// unclaimed; 1 means it was given.
    /// </summary>
    private string shared = "Shared";
    private string shareLink = "https://store.example/details?id=com.example.idletycoon";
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
        // Refreshes before showing so the popup matches the current sign-in state.
        Display();
        graphic.ShowPopup(true, Graphic.Dialog.Social);
    }

    // ######################################## //
    private void Display() {
        // Logged in, the popup shows the account and offers to share; otherwise it offers to log
        // in.
        bool loggedIn = SignIn.instance.IsLoggedIn;
        userName.text = loggedIn ? SignIn.instance.UserName : youAreNotLoggedIn;
        userPicture.sprite = loggedIn ? SignIn.instance.UserPicture : userNull;
        loginButton.SetActive(!loggedIn);
        shareButton.SetActive(loggedIn);
    }

    // ######################################## //
    public void CloseSocialPopup() {
        graphic.ShowPopup(false, Graphic.Dialog.Social);
    }

    // ######################################## //
    private void ShareSuccess() {
        // Records the reward as claimed in PlayerPrefs, then grants 20 super cash.
        Shared = 1;
        Controller.instance.SetSuperCash(20);
        Notify.instance.ShowNotification(shareSuccess);
    }

    // ######################################## //
    private void LoginSuccess() {
        // Redraws so the account shows and the share button replaces the login button.
        Display();
        Notify.instance.ShowNotification(youAreLoggedIn);
    }

    // ######################################## //
    public void Share() {
        // The first callback runs when the share succeeds and the second when it fails.
        SignIn.instance.Share(shareLink, () => {
            // Only the first share is rewarded; later ones are posted without a reward.
            if(Shared == 0) {
                ShareSuccess();
            } else {
                Notify.instance.ShowNotification(sharedRewardReceived);
            }
        }, () => {
            // Any share failure is reported with the not-logged-in message and a sound.
            Notify.instance.ShowNotification(youAreNotLoggedIn);
            Sound.instance.Play("Notification");
        });
    }

    // ######################################## //
    public void Login() {
        // On success, LoginSuccess refreshes the popup; on failure, the player is told they aren't
        // logged in.
        SignIn.instance.Login(LoginSuccess, () => {
            Notify.instance.ShowNotification(youAreNotLoggedIn);
            Sound.instance.Play("Notification");
        });
    }
}
