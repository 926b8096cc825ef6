/*
 * Fixed moves every listed menu bar 70 anchored units down and keeps its x; each call shifts the
 * bars again.
 */
using UnityEngine;

public class RabbitEarFix : MonoBehaviour
{
    public RectTransform[] menuBars;

    public void Fixed()
    {
        for (int barId = 0; barId < menuBars.Length; barId++)
        {
            menuBars[barId].anchoredPosition = new Vector2(menuBars[barId].anchoredPosition.x, menuBars[barId].anchoredPosition.y - 70);
        }
    }
}
