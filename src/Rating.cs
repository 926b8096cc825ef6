/*
 * Handles the rating dialog. A chosen star count animates that many stars and records in
 * PlayerPrefs that the player rated. Half a second later it opens the low-rating panel or, for
 * five stars, closes the dialog and opens the store page. Each outcome is reported to Tracking.
 */
using UnityEngine;
using UnityEngine.UI;

public class Rating : MonoBehaviour
{
    [SerializeField]
    private Graphic graphic;
    [SerializeField]
    private GameObject starLayout;
    [SerializeField]
    private GameObject ratingLayout;
    [SerializeField]
    private GameObject notGoodLayout;

    public int Rated { get { return PlayerPrefs.GetInt("Rated", 0); } set { PlayerPrefs.SetInt("Rated", value); } }

    public void Rate(int rate)
    {
        Rated = 1;
        RateAnimate(rate);
        // Invoke calls methods by name, so renaming NotGood or RatingFiveStar silently breaks
        // these delayed calls.
        if (rate != 5)
            Invoke("NotGood", 0.5f);
        else
            Invoke("RatingFiveStar", 0.5f);
    }

    /// <summary>
    /// Play animation in star rating
    /// </summary>
    /// <param name="rate"></param>
    private void RateAnimate(int rate)
    {
        ratingLayout.SetActive(false);
        for (int i = 0; i < starLayout.transform.childCount; i++)
        {
            // Stars are taken in child order, so a rate of 3 plays the animation on children 0, 1
            // and 2.
            if (i + 1 <= rate)
                starLayout.transform.GetChild(i).GetComponent<Animation>().Play("Rating Star");
        }
    }

    /// <summary>
    /// Rated is lower than five star
    /// </summary>
    public void NotGood()
    {
        Rated = 1;
        starLayout.SetActive(false);
        ratingLayout.SetActive(false);
        notGoodLayout.SetActive(true);
        Tracking.instance.Rate("NotGood");
    }

    /// <summary>
    /// Rated is five star
    /// </summary>
    private void RatingFiveStar()
    {
        Close();
        Application.OpenURL("market://details?id=com.example.idletycoon");
        Tracking.instance.Rate("5Star");
    }

    public void Close()
    {
        graphic.ShowPopup(false, Graphic.Dialog.Rating);
    }
}
