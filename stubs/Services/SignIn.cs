// Stand-in for the social network sign-in service (log in with a social account, share a link on
// it): the player always accepts, so a login succeeds at once as a fixed user and a share is
// posted at once and recorded; a share fails only when nobody is logged in. The login is kept on
// the device (PlayerPrefs), as the service keeps its access token.
using System;
using System.Collections.Generic;
using UnityEngine;

public class SignIn : MonoBehaviour
{
    public static SignIn instance = null;

    private const string userKey = "SignInUser";

    /// <summary>The account the stand-in logs in as.</summary>
    [SerializeField] private string account = "Player";
    [SerializeField] private Sprite picture = null;

    /// <summary>Links shared so far.</summary>
    public readonly List<string> shared = new List<string>();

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

    public bool IsLoggedIn
    {
        get { return PlayerPrefs.HasKey(userKey); }
    }

    public string UserName
    {
        get { return PlayerPrefs.GetString(userKey, string.Empty); }
    }

    public Sprite UserPicture
    {
        get { return picture; }
    }

    public void Login(Action success, Action failed)
    {
        PlayerPrefs.SetString(userKey, account);
        success?.Invoke();
    }

    public void Share(string link, Action success, Action failed)
    {
        if (!IsLoggedIn)
        {
            failed?.Invoke();
            return;
        }

        shared.Add(link);
        success?.Invoke();
    }
}
