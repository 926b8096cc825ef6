using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The first scene's router. Every trip between mines comes back through Splash: it opens the
/// mission mine while the saved daily quest is being played, and the main mine otherwise.
/// </summary>
public class Splash : MonoBehaviour
{
    private void Start()
    {
        // The persistent objects of this scene have woken and loaded the save by now.
        if (Database.instance.GetData.quest.missionState == MissionState.OnGoing)
            SceneManager.LoadScene("Mission");
        else
            SceneManager.LoadScene("Game");
    }
}
