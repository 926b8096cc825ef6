/*
 * Fills one row of the manager overview for an elevator, mine shaft or warehouse. The row shows a
 * title with the level, the output per second, and the assigned manager's rank, avatar, skill
 * icon, duration and effect text. Initialize also catches the manager's cooldown up for the time
 * passed since skillTime and writes the result back into the shared Profile. ManagerSkill lets the
 * row fire the skill at the manager's place of work. Active switches the icon to its not-ready
 * sprite, and the row destroys itself when disabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class _OverviewItem : MonoBehaviour
{
    /// <summary>
    /// Shared reference, so changes to its counters are seen by the shaft timers and by other
    /// panels.
    /// </summary>
    private Profile profile;
    //=============================================
    [SerializeField] private Image iconSkill;
    [SerializeField] private Image managerIcon;
    [SerializeField] private Image managerBorder;
    //=============================================
    [SerializeField] private Text title;
    [SerializeField] private Text experience;
    [SerializeField] private Text duration;
    [SerializeField] private Text effective;
    [SerializeField] private Text totalExtraction;
    //=============================================
    [SerializeField] private Sprite juniorBorder;
    [SerializeField] private Sprite seniorBorder;
    [SerializeField] private Sprite executiveBorder;
    [SerializeField] private Sprite managerNull;

    [SerializeField] private Color juniorColor;
    [SerializeField] private Color seniorColor;
    [SerializeField] private Color executiveColor;
    //=============================================
    public void Initialize(Profile profile, Position position, double totalExtraction, int level)
    {
        // profile may be null for a position without a manager; level is shown exactly as given.
        this.profile = profile;
        //==============================================================================
        switch (position)
        {
            case Position.Elevator:
                title.text = "Elevator " + "Level " + level.ToString();
                break;

            case Position.MineShaft:
                // Mine shafts are titled "Basement".
                title.text = "Basement " + "Level " + level.ToString();
                break;

            case Position.Warehouse:
                title.text = "Warehouse " + "Level " + level.ToString();
                break;
        }
        //================================================================================
        this.totalExtraction.text = Utilities.ConvertCash(totalExtraction) + "/s";
        //================================================================================
        if (profile == null)
        {
            // Without a manager, the row keeps the junior frame, shows an empty avatar and hides
            // the skill icon.
            managerBorder.sprite = juniorBorder;
            managerIcon.sprite = managerNull;
            iconSkill.gameObject.SetActive(false);
            experience.text = "No manager assign.";
        }
        //================================================================================
        else
        {
            switch (profile.experience)
            {
                case Experience.Junior:
                    managerBorder.sprite = juniorBorder;
                    experience.color = juniorColor;
                    break;
                //==================================================================================
                case Experience.Senior:
                    managerBorder.sprite = seniorBorder;
                    experience.color = seniorColor;
                    break;
                //==================================================================================
                case Experience.Executive:
                    managerBorder.sprite = executiveBorder;
                    experience.color = executiveColor;
                    break;
            }

            //==================================================================================
            managerIcon.sprite = _Manager.instance.GetManagerAvatar(profile.experience);
            // Shows the enum member's name as the rank text.
            experience.text = System.Enum.GetName(typeof(Experience), profile.experience);
            //==================================================================================
            if (profile.cooldownRemaining > 0)
            {
                // skillTime marks the cooldown start, and cooldown - cooldownRemaining is what the
                // timer has already counted, so this equals the cooldown minus the time passed.
                // Cooldown 600, remaining 500 and 150 s passed give 500 - 50 = 450. The icon below
                // takes the ready sprite only when both counters are zero.
                profile.cooldownRemaining -= Utilities.GetOfflineTime(profile.skillTime) - (profile.cooldown - profile.cooldownRemaining);

                if (profile.cooldownRemaining < 0)
                    profile.cooldownRemaining = 0;
            }
            //==================================================================================          
            iconSkill.sprite = profile.cooldownRemaining == 0 && profile.maintainRemaining == 0 ? 
                               _Manager.instance.GetSkillSprite(profile.skill, true) : 
                               _Manager.instance.GetSkillSprite(profile.skill, false);
            //==================================================================================
            duration.text = "Duration: " + Utilities.ConvertTime(profile.maintain);

            // The effect text is a percent cut for UpgradeCost and a multiplier for the other
            // skills; MiningSpeed is worded as cutting speed.
            switch (profile.skill)
            {
                case Skill.UpgradeCost:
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
                //===============================================
                case Skill.MovementSpeed:
                    effective.text = "x" + profile.effective.ToString() + " Movement Speed";
                    break;

                case Skill.LoadExpansion:
                    effective.text = "x" + profile.effective.ToString() + " Load Expansion";
                    break;
            }
        }
    }
    //==================================================================================
    public void Active()
    {
        // Switches the icon to the not-ready sprite unless there is no manager or a cooldown is
        // running; it never fires the skill itself.
        if (profile == null)
            return;

        if (profile.cooldownRemaining > 0)
            return;

        iconSkill.sprite = _Manager.instance.GetSkillSprite(profile.skill, false);
    }
    //==================================================================================
    private void OnDisable()
    {
        // Disabling the row, directly or through a parent, destroys it, so rows are not kept once
        // hidden.
        Destroy(gameObject);
    }
    //==================================================================================
    public void ManagerSkill()
    {
        // Fires only for an assigned manager whose skill is ready, with both counters at zero.
        if (profile.cooldownRemaining > 0 ||
            !profile.assign ||
            profile.maintainRemaining > 0) return;

        iconSkill.sprite = _Manager.instance.GetSkillSprite(profile.skill, false);
        switch (profile.position)
        {
            case Position.Elevator:
                _Elevator.instance.ManagerSkill();
                break;

            case Position.Warehouse:
                _Warehouse.instance.ManagerSkill();
                break;

            case Position.MineShaft:
                // Mine shaft managers are found by their floor index in the controller's list.
                _Controller.instance.MineShafts[profile.floor].ManagerSkill();
                break;
        }
        // Reached only after a skill has fired; the early return above skips it.
        _Manager.instance.CheckActiveAll();
    }
}
