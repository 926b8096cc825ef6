/*
 * Shows a super cash gain: sets the label, activates the target if it is inactive and queues the
 * bonus animation by its stored name.
 */
using UnityEngine;
using UnityEngine.UI;

public class SCBonus : MonoBehaviour 
{
    private string superCashBonus = "Super Cash Bonus";

    #region Reference
    [SerializeField]
    private GameObject target;
    [SerializeField]
    private Text superCashLabel;
    [SerializeField]
    private Animation effectAnim;
    #endregion
    #region Logic
    public void Show(int superCash)
    {
        superCashLabel.text = "+" + superCash.ToString();
        if (!target.activeInHierarchy) target.SetActive(true);
        // PlayQueued lets repeated gains play one after another instead of cutting off the current
        // animation.
        effectAnim.PlayQueued(superCashBonus);
    }
    #endregion
}
