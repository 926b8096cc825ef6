using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// A button in the game world (on a sprite or a world label) rather than on the UI canvas. A tap
/// raises onClicked only while it is interactable; the dimmed look shows when it is not.
/// </summary>
public class GUIButton : MonoBehaviour
{
    private bool interactable = true;

    /// <summary>Listeners come from the Inspector or from code.</summary>
    public UnityEvent onClicked = new UnityEvent();

    [SerializeField] private GameObject disabledCover = null;

    public bool IsInteractable
    {
        get { return interactable; }
    }

    public void Interactable(bool value)
    {
        interactable = value;
        if (disabledCover != null)
            disabledCover.SetActive(!value);
    }

    /// <summary>
    /// Unity sends this when a press and release both land on the object's collider.
    /// </summary>
    private void OnMouseUpAsButton()
    {
        if (!interactable)
            return;

        onClicked.Invoke();
    }
}
