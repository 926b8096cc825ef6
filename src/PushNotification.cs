/*
 * Schedules local reminder notifications when the app is paused or quit, and clears them when it
 * resumes. One instance is kept across scene loads. Pausing and quitting each cancel pending
 * notifications first, then queue three reminders at 6, 12 and 24 hours. The 12-hour reminder
 * names the offline cash amount when Controller.instance exists.
 */
using Assets.SimpleAndroidNotifications;
using System;
using UnityEngine;

public class PushNotification : MonoBehaviour
{
    private static PushNotification _instance;

    public PushNotification() { }

    /// <summary>
    /// The first instance to wake becomes the kept one and survives scene loads; any later copy
    /// destroys its own GameObject, so only one component reacts to pause and quit.
    /// </summary>
    void Awake()
    {
        if  (_instance == null)
        {
            _instance = this;
            DontDestroyOnLoad(this.gameObject);
        }
        else
        {
            if (_instance != this)
            {
                Destroy(this.gameObject);
            }
        }
    }

    private void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            // Cancelling first stops repeated pauses from stacking duplicate reminders on top of
            // earlier ones.
            CancelNoti();
            SendNoti("Hey Boss...", "We don't feel so good...", 86400, NotificationIcon.Event); // 3600 * 24 = 1 day
            SendNoti("It's been a long day, isn't it?", "How about relax while watching over us?", 21600, NotificationIcon.Message); // 3600 * 6 = 6 hrs
            // Without a Controller the cash amount cannot be read, so a generic message is queued
            // instead.
            if (Controller.instance == null)
            {
                SendNoti("Our Coin storage is full now.", "Would you kindly start the game and collect it?", 43200, NotificationIcon.Bell); // 3600 * 12 = 12 hrs
            }
            else
            {
                SendNoti("Our Coin storage is full now.", "Comeback and collect " + Controller.instance.GetFullOfflineCash(), 43200, NotificationIcon.Bell); // 3600 * 12 = 12 hrs
            }
        } else
        {
            // Resuming clears every pending reminder, so none fire while the player is back in the
            // game.
            CancelNoti();
        }
    }

    private void OnApplicationQuit()
    {
        CancelNoti();
        SendNoti("Hey Boss...", "We don't feel so good...", 86400, NotificationIcon.Bell); // 3600 * 24 = 1 day
        SendNoti("It's been a long day, isn't it?", "How about relax while watching over us?", 21600, NotificationIcon.Message); // 3600 * 6 = 6 hrs
        if (Controller.instance == null)
        {
            SendNoti("Our Coin storage is full now.", "Would you kindly start the game and collect it?", 43200, NotificationIcon.Event); // 3600 * 12 = 12 hrs
        }
        else
        { 
            SendNoti("Our Coin storage is full now.", "Comeback and collect " + Controller.instance.GetFullOfflineCash(), 43200, NotificationIcon.Event); // 3600 * 12 = 12 hrs
        }
    }

    public void SendNoti(string title, string message, int seconds, NotificationIcon icon)
    {
        NotificationManager.SendWithAppIcon(TimeSpan.FromSeconds(seconds), title, message, new Color(0, 0.6f, 1), icon);
    }

    void CancelNoti()
    {
        NotificationManager.CancelAll();
    }

    void CancelDisplay()
    {

    }
}
