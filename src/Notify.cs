/*
 * A singleton that shows a text message by setting a label and playing the notification animation.
 */
using UnityEngine;
using UnityEngine.UI;

public class Notify : MonoBehaviour
{
    public static Notify instance = null;

    [SerializeField]
    private Animation animations;
    [SerializeField]
    private Text notificationLabel;

    private void Awake()
    {
        instance = this;
    }

    public void ShowNotification(string notification)
    {
        notificationLabel.text = notification;
        // Stopping first makes each new message restart the animation from its beginning.
        if (animations.isPlaying) animations.Stop();
        animations.Play("Notification");
    }
}
