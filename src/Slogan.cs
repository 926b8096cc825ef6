/*
 * Each time it is enabled, puts a randomly picked message from the serialized list into the bubble
 * label; the list must not be empty.
 */
using UnityEngine;
using UnityEngine.UI;

public class Slogan : MonoBehaviour {
    [SerializeField] private Text bubbleLabel;
    [SerializeField] private string[] notification;

    private void OnEnable() {
        bubbleLabel.text = notification[Random.Range(0, notification.Length)];
    }
}
