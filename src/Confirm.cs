using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The shared yes/no dialog for spending super cash. Yes runs the action it was shown with and
/// closes; No or the back key only closes.
/// </summary>
public class Confirm : MonoBehaviour
{
    public static Confirm instance = null;

    private Action onConfirm;

    [SerializeField] private GameObject confirmPopup = null;
    [SerializeField] private Text messageLabel = null;

    private void Awake()
    {
        instance = this;
    }

    public bool isShowing
    {
        get { return confirmPopup.activeInHierarchy; }
    }

    /// <summary>The message may hold rich-text colour tags.</summary>
    public void ShowConfirm(Action onConfirm, string message)
    {
        this.onConfirm = onConfirm;
        messageLabel.text = message;
        confirmPopup.SetActive(true);
        Sound.instance.Play("Popup");
    }

    public void ButtonYes()
    {
        // Cleared before running, so an action that opens another confirm keeps its own.
        Action action = onConfirm;
        CloseConfirm();
        action?.Invoke();
    }

    public void CloseConfirm()
    {
        onConfirm = null;
        if (confirmPopup.activeInHierarchy)
            confirmPopup.SetActive(false);
    }
}
