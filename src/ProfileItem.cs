/*
 * Fills one manager card from a Profile and forwards the card's buttons to Manager or to the
 * building that uses the manager. Initialize must run before any handler, because every handler
 * reads the stored profile. It sets button visibility from the assigned flag, rarity art and label
 * from experience, and a skill description from skill and effective. It then ages the cooldown by
 * the offline time and picks the ready or waiting skill icon. Assign and Unassign flip the flag,
 * pass the profile to Manager and hide the card.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProfileItem : MonoBehaviour
{
    /// <summary>
    /// Set by Initialize; Initialize and the handlers read and change its fields directly.
    /// </summary>
    private Profile profile;
    private WaitForSeconds waitForSeconds;

    #region Reference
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
    private GameObject resetButton;
    [SerializeField]
    private GameObject unassignButton;
    [SerializeField]
    private GameObject avatarEffect;
    [SerializeField]
    private RectTransform cooldownBar;

    [SerializeField]
    private Color juniorColorLabel;
    [SerializeField]
    private Color seniorColorLabel;
    [SerializeField]
    private Color executiveColorLabel;
    [SerializeField]
    private Color superColorLabel;

    [SerializeField]
    private Sprite juniorBorderImage;
    [SerializeField]
    private Sprite seniorBorderImage;
    [SerializeField]
    private Sprite executiveBorderImage;
    [SerializeField]
    private Sprite superBorderImage;
    #endregion
    #region Initialize
    public void Initialize(Profile profile)
    {
        this.profile = profile;

        // An assigned manager offers only unassign. Sell, assign and reset appear only when the
        // manager is unassigned, and reset also needs a rarity above Junior.
        sellButton.SetActive(!profile.assign);
        assignButton.SetActive(!profile.assign);
        resetButton.SetActive(profile.experience != Experience.Junior && !profile.assign);
        unassignButton.SetActive(profile.assign);
        avatarEffect.SetActive(false);
        // Maps experience to a border, a rarity word and a colour. Executive and Expert also
        // enable the avatar effect; any other value keeps the card's existing art.
        switch (profile.experience)
        {
            case Experience.Junior:
                managerIcon.sprite = juniorBorderImage;
                experienceLabel.text = "Common";
                experienceLabel.color = juniorColorLabel;
                break;
            case Experience.Senior:
                managerIcon.sprite = seniorBorderImage;
                experienceLabel.text = "Rare";
                experienceLabel.color = seniorColorLabel;
                break;
            case Experience.Executive:
                managerIcon.sprite = executiveBorderImage;
                experienceLabel.text = "Legend";
                experienceLabel.color = executiveColorLabel;
                avatarEffect.SetActive(true);
                break;
            case Experience.Expert:
                managerIcon.sprite = superBorderImage;
                experienceLabel.text = "Ultimate";
                experienceLabel.color = superColorLabel;
                avatarEffect.SetActive(true);
                break;
            default:
                break;
        }

        // Most skills read as a multiplier of effective, UpgradeCost as a percent cut and
        // GiftPigAppearRate as a percent rise. For example, MiningSpeed with effective 2 reads "x2
        // Cutting Speed".
        switch (profile.skill)
        {
            case Skill.UpgradeCost:
                skillNameLabel.text = "-" + profile.effective.ToString() + "% Upgrade Cost";
                break;
            case Skill.MiningSpeed:
                skillNameLabel.text = "x" + profile.effective.ToString() + " Cutting Speed";
                break;
            case Skill.LoadingSpeed:
                skillNameLabel.text = "x" + profile.effective.ToString() + " Loading Speed";
                break;
            case Skill.WalkingSpeed:
                skillNameLabel.text = "x" + profile.effective.ToString() + " Walking Speed";
                break;
            case Skill.MovementSpeed:
                skillNameLabel.text = "x" + profile.effective.ToString() + " Movement Speed";
                break;
            case Skill.LoadExpansion:
                skillNameLabel.text = "x" + profile.effective.ToString() + " Load Expansion";
                break;
            case Skill.WalkingSpeedAndMiningSpeed:
                skillNameLabel.text = "x" + profile.effective.ToString() + " Walking Speed & Cutting Speed";
                break;
            case Skill.WalkingSpeedAndLoadingSpeed:
                skillNameLabel.text = "x" + profile.effective.ToString() + " Walking Speed & Loading Speed";
                break;
            case Skill.MovementSpeedAndLoadingSpeed:
                skillNameLabel.text = "x" + profile.effective.ToString() + " Movement Speed & Loading Speed";
                break;
            case Skill.InstantCashToWarehousePerSeconds:
                skillNameLabel.text = "Instant x" + profile.effective.ToString() + " Cash To Warehouse";
                break;
            case Skill.InstantCashToElevatorPerSeconds:
                skillNameLabel.text = "Instant x" + profile.effective.ToString() + " Cash To Elevator";
                break;
            case Skill.InstantBigBonusCash:
                // Shows an amount rather than a factor: the floor's totalExtraction times
                // effective, so 1000 and 5 give 5000 passed to ConvertCash. profile.floor must
                // index MineShafts.
                double totalExtraction = Controller.instance.MineShafts[profile.floor].Property.totalExtraction * profile.effective;
                skillNameLabel.text = "Instant " + Utilities.ConvertCash(totalExtraction) + " Cash";
                break;
            case Skill.SpawnBonusCashEveryFiveSeconds:
                // Uses the idle cash at the time the card is built, so the text does not update
                // with later changes.
                double idleCash = Controller.instance.GetIdleCash();
                skillNameLabel.text = "Spawn " + Utilities.ConvertCash(idleCash * profile.effective) + " Cash Every 5 Seconds";
                break;
            case Skill.MultiplyIncomesCurrentAboveBelowShafts:
                skillNameLabel.text = "x" + profile.effective.ToString() + " Incomes Current, Above, Below Basement";
                break;
            case Skill.MultiplyTotalTransportation:
                skillNameLabel.text = "x" + profile.effective.ToString() + " Total Transportation";
                break;
            case Skill.GiftPigAppearRate:
                skillNameLabel.text = "Gift Drone Appear Rate " + "+" + profile.effective.ToString() + "%";
                break;
            default:
                break;
        }
        
        managerAvatar.sprite = Manager.instance.GetManagerAvatar(profile.experience);
        // The duration adds managerBoostTime percent of maintain, truncated. Maintain 60 with a 25
        // percent boost shows ConvertTime(60 + 15) = ConvertTime(75).
        skillTimeLabel.text = "Duration: " + Utilities.ConvertTime(profile.maintain + (int)(profile.maintain * SkillBuilder.instance.Property.managerBoostTime / 100f));

        // Only a running cooldown is aged. It loses the offline time minus the part already
        // counted since skillTime, and is floored at zero. Cooldown 300, remaining 200 and offline
        // 150 give 200 - (150 - 100) = 150.
        if (profile.cooldownRemaining > 0)
        {
            profile.cooldownRemaining -= Utilities.GetOfflineTime(profile.skillTime) - (profile.cooldown - profile.cooldownRemaining);
            if (profile.cooldownRemaining < 0)
                profile.cooldownRemaining = 0;
        }
        // The ready icon appears only when neither cooldown nor active skill time remains.
        skillIcon.sprite = profile.cooldownRemaining == 0 && profile.maintainRemaining == 0 ? Manager.instance.GetSkillSprite(profile.skill, true, false) : Manager.instance.GetSkillSprite(profile.skill, false, false);
    }
    #endregion
    #region Logic
    /// <summary>
    /// Marks the profile assigned before Manager.Assign receives it, then hides this card.
    /// </summary>
    public void Assign()
    {
        profile.assign = true;
        Manager.instance.Assign(profile, profile.position);
        gameObject.SetActive(false);
    }

    public void Unassign()
    {
        profile.assign = false;
        Manager.instance.Unassign(profile, profile.position);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Confirmation is handled by Manager, which gets this card's object along with the profile.
    /// </summary>
    public void Sell()
    {
        Manager.instance.SellConfirm(profile, gameObject);
    }

    public void ChangeSkill()
    {
        Manager.instance.ResetConfirm(profile, gameObject);
    }

    /// <summary>
    /// Runs only for an assigned manager with no cooldown and no active skill time. The icon
    /// switches to its waiting form, and ManagerSkill(false) is called on the building that matches
    /// position; for a mine shaft that is the one at profile.floor.
    /// </summary>
    public void ManagerSkill()
    {
        if (profile.cooldownRemaining > 0 || !profile.assign || profile.maintainRemaining > 0) return;
        skillIcon.sprite = Manager.instance.GetSkillSprite(profile.skill, false, false);
        switch (profile.position)
        {
            case Position.Elevator:
                Elevator.instance.ManagerSkill(false);
                break;
            case Position.Warehouse:
                Warehouse.instance.ManagerSkill(false);
                break;
            case Position.MineShaft:
                Controller.instance.MineShafts[profile.floor].ManagerSkill(false);
                break;
            default:
                break;
        }
    }
    #endregion
}
