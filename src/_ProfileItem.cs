/*
 * Shows one owned manager card with its skill, rank, duration and cooldown state, and routes the
 * card's assign, unassign, sell and skill actions to _Manager or to the place of work. Like the
 * overview row, Initialize catches the cooldown up for the time passed since skillTime and writes
 * the result into the shared Profile. Assign and Unassign set profile.assign before handing off,
 * then hide the card.
 */
using UnityEngine;
using UnityEngine.UI;

public class _ProfileItem : MonoBehaviour
{
    private Profile profile;
    //=====================================
    private WaitForSeconds waitForSeconds;
    //=====================================
    [SerializeField] private Image skillIcon;
    [SerializeField] private Image managerIcon;
    [SerializeField] private Image managerAvatar;
    //=====================================
    [SerializeField] private Text skillTimeLabel;
    [SerializeField] private Text skillNameLabel;
    [SerializeField] private Text experienceLabel;
    //=====================================
    [SerializeField] private GameObject sellButton;
    [SerializeField] private GameObject progressBar;
    [SerializeField] private GameObject assignButton;
    [SerializeField] private GameObject unassignButton;
    //=====================================
    [SerializeField] private RectTransform cooldownBar;
    //======================================
    [SerializeField] private Color juniorColorLabel;
    [SerializeField] private Color seniorColorLabel;
    [SerializeField] private Color executiveColorLabel;
    //======================================
    [SerializeField] private Sprite juniorBorderImage;
    [SerializeField] private Sprite seniorBorderImage;
    [SerializeField] private Sprite executiveBorderImage;
    //======================================
    public void Initialize(Profile profile)
    {
        this.profile = profile;
        //===========================================
        sellButton.SetActive(!profile.assign);
        assignButton.SetActive(!profile.assign);
        unassignButton.SetActive(profile.assign);
        //===========================================
        switch (profile.skill)
        {
            case Skill.UpgradeCost:
                // A percent cut for UpgradeCost and a multiplier for the other skills.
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
            //==============================
            case Skill.MovementSpeed:
                skillNameLabel.text = "x" + profile.effective.ToString() + " Movement Speed";
                break;

            case Skill.LoadExpansion:
                skillNameLabel.text = "x" + profile.effective.ToString() + " Load Expansion";
                break;
        }
        //==============================
        switch (profile.experience)
        {
            case Experience.Junior:
                // managerIcon carries the rank frame here; managerAvatar holds the face, set
                // below.
                managerIcon.sprite = juniorBorderImage;
                experienceLabel.color = juniorColorLabel;
                break;

            case Experience.Senior:
                managerIcon.sprite = seniorBorderImage;
                experienceLabel.color = seniorColorLabel;
                break;

            case Experience.Executive:
                managerIcon.sprite = executiveBorderImage;
                experienceLabel.color = executiveColorLabel;
                break;
        }
        //==============================
        managerAvatar.sprite = _Manager.instance.GetManagerAvatar(profile.experience);
        experienceLabel.text = System.Enum.GetName(typeof(Experience), profile.experience);
        skillTimeLabel.text = "Duration: " + Utilities.ConvertTime(profile.maintain);
        //===========================================
        if(profile.cooldownRemaining > 0)
        {
            // Catch-up for the time passed, equal to the cooldown minus the time since skillTime.
            // Cooldown 120, remaining 100 and 30 s passed give 100 - 10 = 90; anything past the
            // full cooldown clamps to 0.
            profile.cooldownRemaining -= Utilities.GetOfflineTime(profile.skillTime) - (profile.cooldown - profile.cooldownRemaining);

            if (profile.cooldownRemaining < 0)
                profile.cooldownRemaining = 0;
        }
        //===========================================
        skillIcon.sprite = profile.cooldownRemaining == 0 && profile.maintainRemaining == 0 ?
                           _Manager.instance.GetSkillSprite(profile.skill, true) : 
                           _Manager.instance.GetSkillSprite(profile.skill, false);

        // The image is resized to the chosen sprite's own pixel size after the swap.
        skillIcon.SetNativeSize();
    }
    //==========================================
    public void Assign()
    {
        // The flag is set before the hand-off so _Manager sees the profile as assigned; the card
        // is then hidden.
        profile.assign = true;
        _Manager.instance.Assign(profile, profile.position);
        //===================================
        gameObject.SetActive(false);
    }
    //==========================================
    public void Unassign()
    {
        profile.assign = false;
        _Manager.instance.Unassign(profile, profile.position);
        //===================================
        gameObject.SetActive(false);
    }
    //============================================
    public void Sell()
    {
        // The card's own GameObject goes along to the confirm step; nothing changes here until
        // then.
        _Manager.instance.SellConfirm(profile, gameObject);
    }
    //==========================================
    public void ManagerSkill()
    {
        // The same readiness check as the overview row: an assigned manager with both counters at
        // zero.
        if (profile.cooldownRemaining > 0 ||
            !profile.assign ||
            profile.maintainRemaining > 0) return;

        skillIcon.sprite = _Manager.instance.GetSkillSprite(profile.skill, false);
        switch (profile.position)
        {
            case Position.Elevator:
                _Elevator.instance.ManagerSkill();
                break;

            case Position.Warehouse:
                _Warehouse.instance.ManagerSkill();
                break;

            case Position.MineShaft:
                _Controller.instance.MineShafts[profile.floor].ManagerSkill();
                break;
        }
    }
}
