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
        // The persistent objects of this scene have woken and loaded the save by now. The quest
        // stops running when the mission is complete or given up through the exit dialog, so both
        // ways out of the mission land in the main mine; only quitting the app in the middle of a
        // mission opens it again, from the start.
        if (Database.instance.GetData.quest.missionState == MissionState.OnGoing)
            SceneManager.LoadScene("Mission");
        else
            SceneManager.LoadScene("Game");
    }
}
