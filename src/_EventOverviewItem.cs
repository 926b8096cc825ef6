/*
 * Builds one row of the manager overview for an elevator, warehouse or basement. Initialize fills
 * the title, extraction rate and manager details from a profile that may be null, and updates a
 * running cooldown for offline time. Active and ManagerSkill switch the skill icon to its
 * not-ready sprite, and ManagerSkill starts the skill on the matching station. Disabling the row
 * destroys it, so the list is rebuilt each time it is shown.
 */
using UnityEngine;
using UnityEngine.UI;

public class _EventOverviewItem : MonoBehaviour
{
    #region References
    // Private references.
    private Profile profile;
    #endregion

    #region Settings
    // Serializable settings.
    [SerializeField]
    private Image iconSkill;
    [SerializeField]
    private Image managerIcon;
    [SerializeField]
    private Image managerBorder;
    [SerializeField]
    private Text title;
    [SerializeField]
    private Text experience;
    [SerializeField]
    private Text duration;
    [SerializeField]
    private Text effective;
    [SerializeField]
    private Text totalExtraction;

    [SerializeField]
    private Sprite juniorBorder;
    [SerializeField]
    private Sprite seniorBorder;
    [SerializeField]
    private Sprite executiveBorder;
    [SerializeField]
    private Sprite managerNull;

    [SerializeField]
    private Color juniorColor;
    [SerializeField]
    private Color seniorColor;
    [SerializeField]
    private Color executiveColor;
    #endregion

    #region Constructors
    #endregion

    #region GetSet
    #endregion

    #region Callbacks
    /// <summary>
    /// level is printed as passed. A position outside the three cases leaves the title unchanged.
    /// </summary>
    public void Initialize(Profile profile, Position position, double totalExtraction, int level)
    {
        this.profile = profile;

        switch (position)
        {
            case Position.Elevator:
                this.title.text = "Elevator " + "Level " + level.ToString();
                break;
            case Position.MineShaft:
                this.title.text = "Basement " + "Level " + level.ToString();
                break;
            case Position.Warehouse:
                this.title.text = "Warehouse " + "Level " + level.ToString();
                break;
        }

        this.totalExtraction.text = Utilities.ConvertCash(totalExtraction) + "/s";

        // With no manager, the row shows a placeholder icon and a junior border and hides the
        // skill icon. The duration and effect texts are left untouched.
        if (profile == null)
        {
            managerBorder.sprite = juniorBorder;
            managerIcon.sprite = managerNull;
            iconSkill.gameObject.SetActive(false);
            experience.text = "No manager assign.";
        }
        else
        {

            switch (profile.experience)
            {
                case Experience.Junior:
                    managerBorder.sprite = juniorBorder;
                    experience.color = juniorColor;
                    break;
                case Experience.Senior:
                    managerBorder.sprite = seniorBorder;
                    experience.color = seniorColor;
                    break;
                case Experience.Executive:
                    managerBorder.sprite = executiveBorder;
                    experience.color = executiveColor;
                    break;
            }

            managerIcon.sprite = _EventManager.instance.GetManagerAvatar(profile.experience);
            experience.text = System.Enum.GetName(typeof(Experience), profile.experience);

            // The subtraction reduces to cooldown minus offline time. Example: cooldown 600, 200
            // remaining and 500 away give 200 - (500 - 400) = 100, which equals 600 - 500. Results
            // below zero become 0.
            if (profile.cooldownRemaining > 0)
            {
                profile.cooldownRemaining -= Utilities.GetOfflineTime(profile.skillTime) - (profile.cooldown - profile.cooldownRemaining);

                if (profile.cooldownRemaining < 0)
                {
                    profile.cooldownRemaining = 0;
                }
            }

            // The ready sprite shows only when both the cooldown and the skill duration are zero.
            iconSkill.sprite = (profile.cooldownRemaining == 0 && profile.maintainRemaining == 0) ? _EventManager.instance.GetSkillSprite(profile.skill, true) : _EventManager.instance.GetSkillSprite(profile.skill, false);

            duration.text = "Duration: " + Utilities.ConvertTime(profile.maintain);

            switch (profile.skill)
            {
                case Skill.UpgradeCost:
                    // Upgrade cost reads as a percentage off; every other skill reads as a
                    // multiplier.
                    effective.text = "-" + profile.effective.ToString() + "% Upgrade Cost";
                    break;
                case Skill.MiningSpeed:
                    effective.text = "x" + profile.effective.ToString() + " Cutting Speed";
                    break;
                case Skill.LoadingSpeed:
                    effective.text = "x" + profile.effective.ToString() + " Loading Speed";
                    break;
                case Skill.WalkingSpeed:
                    effective.text = "x" + profile.effective.ToString() + " Walking Speed";
                    break;
                case Skill.MovementSpeed:
                    effective.text = "x" + profile.effective.ToString() + " Movement Speed";
                    break;
                case Skill.LoadExpansion:
                    effective.text = "x" + profile.effective.ToString() + " Load Expansion";
                    break;
            } 
        }
    }

    /// <summary>
    /// Switches to the not-ready sprite unless there is no manager or a cooldown is running.
    /// </summary>
    public void Active()
    {
        if (profile == null)
        {
            return;
        }

        if (profile.cooldownRemaining > 0)
        {
            return;
        }

        iconSkill.sprite = _EventManager.instance.GetSkillSprite(profile.skill, false);
    }

    private void OnDisable()
    {
        Destroy(this.gameObject);
    }

    /// <summary>
    /// Acts only for an assigned manager whose skill is neither cooling down nor running. Basement
    /// managers are found by their zero-based floor in _Events.instance.MineShafts. CheckActiveAll
    /// is called after the skill has started.
    /// </summary>
    public void ManagerSkill()
    {
        if (profile.cooldownRemaining > 0 || !profile.assign || profile.maintainRemaining > 0)
        {
            return;
        }

        iconSkill.sprite = _EventManager.instance.GetSkillSprite(profile.skill, false);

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

        _EventManager.instance.CheckActiveAll();
    }
    #endregion
}
