/*
 * Passes a request to show or hide the more-games dialog to the shared Graphic component.
 */
using UnityEngine;

public class MoreGame : MonoBehaviour 
{
    [SerializeField]
    private Graphic graphic;

    private void Start()
    {
    }

    public void MoreGamePopup(bool value)
    {
        graphic.ShowPopup(value, Graphic.Dialog.MoreGame);
    }
}
