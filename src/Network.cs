/*
 * Checks connectivity by requesting a fixed web address in a coroutine. On success it runs the
 * caller's callback; on any error it shows a notification and plays a sound instead.
 */
using System;
using UnityEngine;
using System.Collections;

public class Network : MonoBehaviour
{
    public void CheckInternetConnection(Action hasConnected)
    {
        StartCoroutine(InternetChecking(hasConnected));
    }

    private IEnumerator InternetChecking(Action hasConnected)
    {
        WWW www = new WWW("https://www.google.com");
        yield return www;
        if (www.error != null)
        {
            Notify.instance.ShowNotification("No internet connection.");
            Sound.instance.Play("Notification");
        }
        else
        {
            hasConnected();
        }
    }
}
