/*
 * Shows one card in the manager list. Initialize shows sell and assign buttons for an unassigned
 * profile or an unassign button for an assigned one, fills the skill, experience and duration
 * labels, and updates a running cooldown for offline time. Assign and Unassign flip the profile's
 * flag, pass the profile and its position to _EventManager, and hide the card. Sell hands the
 * profile and the card to a confirmation through _EventManager, and ManagerSkill starts the skill
 * on the profile's station.
 */
using UnityEngine;
using UnityEngine.UI;

public class _EventProfileItem : MonoBehaviour
{
    #region References
    // Private references.
    private Profile profile;

    private WaitForSeconds waitForSeconds;
    #endregion

    #region Settings
    // Serializable settings.
    [SerializeField]
    private Image skillIcon;
    [SerializeField]
    private Image managerIcon;
    [SerializeField]
    private Image managerAvatar;
    [SerializeField]
    private Text skillTimeLabel;
    [SerializeField]
    private Text skillNameLabel;
    [SerializeField]
    private Text experienceLabel;

    [SerializeField]
    private GameObject sellButton;
    [SerializeField]
    private GameObject progressBar;
    [SerializeField]
    private GameObject assignButton;
    [SerializeField]
    private GameObject unassignButton;

    [SerializeField]
    private RectTransform cooldownBar;

    [SerializeField]
    private Color juniorColorLabel;
    [SerializeField]
    private Color seniorColorLabel;
    [SerializeField]
    private Color executiveColorLabel;

    [SerializeField]
    private Sprite juniorBorderImage;
    [SerializeField]
    private Sprite seniorBorderImage;
    [SerializeField]
    private Sprite executiveBorderImage;
    #endregion

    #region Constructors
    #endregion

    #region GetSet
    #endregion

    #region Callbacks
    public void Initialize(Profile profile)
    {
        this.profile = profile;

        // Only an unassigned manager shows a sell button.
        sellButton.SetActive(!profile.assign);
        assignButton.SetActive(!profile.assign);
        unassignButton.SetActive(profile.assign);

        // Upgrade cost reads as a percentage off; the other skills read as multipliers.
        switch (profile.skill)
        {
            case Skill.UpgradeCost:
                this.skillNameLabel.text = "-" + profile.effective.ToString() + "% Upgrade Cost";
                break;
            case Skill.MiningSpeed:
                this.skillNameLabel.text = "x" + profile.effective.ToString() + " Cutting Speed";
                break;
            case Skill.LoadingSpeed:
                this.skillNameLabel.text = "x" + profile.effective.ToString() + " Loading Speed";
                break;
            case Skill.WalkingSpeed:
                this.skillNameLabel.text = "x" + profile.effective.ToString() + " Walking Speed";
                break;
            case Skill.MovementSpeed:
                this.skillNameLabel.text = "x" + profile.effective.ToString() + " Movement Speed";
                break;
            case Skill.LoadExpansion:
                this.skillNameLabel.text = "x" + profile.effective.ToString() + " Load Expansion";
                break;
        }

        switch (profile.experience)
        {
            case Experience.Junior:
                this.managerIcon.sprite = juniorBorderImage;
                this.experienceLabel.color = juniorColorLabel;
                break;
            case Experience.Senior:
                this.managerIcon.sprite = seniorBorderImage;
                this.experienceLabel.color = seniorColorLabel;
                break;
            case Experience.Executive:
                this.managerIcon.sprite = executiveBorderImage;
                this.experienceLabel.color = executiveColorLabel;
                break;
        }

        this.managerAvatar.sprite = _EventManager.instance.GetManagerAvatar(profile.experience);
        this.experienceLabel.text = System.Enum.GetName(typeof(Experience), profile.experience);

        this.skillTimeLabel.text = "Duration: " + Utilities.ConvertTime(profile.maintain);

        // Same update as the overview row: the result equals cooldown minus offline time. Example:
        // cooldown 300 with 450 seconds away gives -150, clamped to 0.
        if (profile.cooldownRemaining > 0)
        {
            profile.cooldownRemaining -= Utilities.GetOfflineTime(profile.skillTime) - (profile.cooldown - profile.cooldownRemaining);

            if (profile.cooldownRemaining < 0)
            {
                profile.cooldownRemaining = 0;
            }
        }

        this.skillIcon.sprite = (profile.cooldownRemaining == 0 && profile.maintainRemaining == 0) ? _EventManager.instance.GetSkillSprite(profile.skill, true) : _EventManager.instance.GetSkillSprite(profile.skill, false);
        // Resizes the icon to whichever sprite was chosen above.
        this.skillIcon.SetNativeSize();
    }

    /// <summary>
    /// The flag is set before _EventManager.Assign receives the profile. The card hides afterward.
    /// </summary>
    public void Assign()
    {
        profile.assign = true;
        _EventManager.instance.Assign(profile, profile.position);

        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// Same order as Assign, with the flag cleared.
    /// </summary>
    public void Unassign()
    {
        profile.assign = false;
        _EventManager.instance.Unassign(profile, profile.position);

        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// The card's own GameObject goes along with the profile, so the confirmation decides its fate.
    /// </summary>
    public void Sell()
    {
        _EventManager.instance.SellConfirm(profile, this.gameObject);
    }

    /// <summary>
    /// Same guard and dispatch as the overview row's ManagerSkill, without the CheckActiveAll call.
    /// The icon turns to the not-ready sprite before the station starts the skill.
    /// </summary>
    public void ManagerSkill()
    {
        if (profile.cooldownRemaining > 0 || !profile.assign || profile.maintainRemaining > 0)
        {
            return;
        }

        skillIcon.sprite = _EventManager.instance.GetSkillSprite(profile.skill, false);

        switch (profile.position)
        {
            case Position.Elevator:
                _EventElevator.instance.ManagerSkill();
                break;
            case Position.Warehouse:
                _EventWarehouse.instance.ManagerSkill();
                break;
            case Position.MineShaft:
                _Events.instance.MineShafts[profile.floor].ManagerSkill();
                break;
        }
    }
    #endregion
}
