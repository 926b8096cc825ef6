/*
 * Fills one overview row for an elevator, basement level or warehouse with its level title and
 * extraction rate per second. When a manager profile is given, it also shows that manager's rarity
 * label and colour, border, avatar, skill icon, duration and effect text. Initialize must run
 * first, because Active and ManagerSkill both read the stored profile. ManagerSkill starts the
 * skill on the matching Elevator, Warehouse or mine shaft, then has Manager refresh its active
 * states. The row destroys its own GameObject when disabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class OverviewItem : MonoBehaviour {
    /// <summary>
    /// Set by Initialize; null means no manager is assigned, which Active checks but ManagerSkill
    /// does not.
    /// </summary>
    private Profile profile;

    [SerializeField] private Image iconSkill, managerIcon, managerBorder;
    [SerializeField] private Text title, experience, duration, effective, totalExtraction;
    [SerializeField] private Sprite juniorBorder, seniorBorder, executiveBorder, superBorder, managerNull;
    [SerializeField] private Color juniorColor, seniorColor, executiveColor, superColor;
    [SerializeField] private GameObject avatarEffect;

    public void Initialize(Profile profile, Position position, double totalExtraction, int level) {
        // Hidden first so that only the Executive and Expert cases turn it back on; the no-manager
        // path returns with it still hidden.
        avatarEffect.SetActive(false);
        this.profile = profile;
        switch (position) {
            case Position.Elevator:
                title.text = $"Elevator Level {level}";
                break;
            case Position.MineShaft:
                title.text = $"Basement Level {level}";
                break;
            case Position.Warehouse:
                title.text = $"Warehouse Level {level}";
                break;
        }

        // Written before the null check, so the rate shows even when no manager is assigned.
        this.totalExtraction.text = $"{Utilities.ConvertCash(totalExtraction)}/s";

        // No-manager state: junior border, placeholder avatar and hidden skill icon, then early
        // return, so the duration and effect labels are left as they are.
        if (profile == null) {
            managerBorder.sprite = juniorBorder;
            managerIcon.sprite = managerNull;
            iconSkill.gameObject.SetActive(false);
            experience.text = "No manager assign.";
            return;
        }

        // Shown rarity names differ from the enum names, for example Executive is shown as
        // "Legend".
        switch (profile.experience) {
            case Experience.Junior:
                experience.text = "Common";
                break;
            case Experience.Senior:
                experience.text = "Rare";
                break;
            case Experience.Executive:
                experience.text = "Legend";
                break;
            case Experience.Expert:
                experience.text = "Ultimate";
                break;
        }

        switch (profile.experience) {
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
                avatarEffect.SetActive(true);
                break;

            case Experience.Expert:
                managerBorder.sprite = superBorder;
                experience.color = superColor;
                avatarEffect.SetActive(true);
                break;
        }

        managerIcon.sprite = Manager.instance.GetManagerAvatarOverview(profile.position, profile.experience);

        // Catches the cooldown up for time spent offline, minus the part of the cooldown already
        // elapsed. Example: cooldown 100, remaining 40 and offline time 90 gives 40 - (90 - 60) =
        // 10; with offline time 120 it would be -20, which is clamped to 0. This writes the new
        // value back into the profile itself.
        if (profile.cooldownRemaining > 0) {
            profile.cooldownRemaining -= Utilities.GetOfflineTime(profile.skillTime) - (profile.cooldown - profile.cooldownRemaining);
            if (profile.cooldownRemaining < 0) {
                profile.cooldownRemaining = 0;
            }
        }

        // The second argument is true only when both cooldown and maintain time are zero, that is,
        // when the skill can be used again.
        iconSkill.sprite = profile.cooldownRemaining == 0 && profile.maintainRemaining == 0
            ? Manager.instance.GetSkillSprite(profile.skill, true, false)
            : Manager.instance.GetSkillSprite(profile.skill, false, false);


        // Uses the full maintain length, not maintainRemaining.
        duration.text = $"Duration: {Utilities.ConvertTime(profile.maintain)}";
        switch (profile.skill) {
            case Skill.UpgradeCost:
                // UpgradeCost is shown as a percentage reduction; most other skills are shown as a
                // multiplier.
                effective.text = $"-{profile.effective}% Upgrade Cost";
                break;

            case Skill.MiningSpeed:
                effective.text = $"x{profile.effective} Cutting Speed";
                break;

            case Skill.LoadingSpeed:
                effective.text = $"x{profile.effective} Loading Speed";
                break;

            case Skill.WalkingSpeed:
                effective.text = $"x{profile.effective} Walking Speed";
                break;

            case Skill.MovementSpeed:
                effective.text = $"x{profile.effective} Movement Speed";
                break;

            case Skill.LoadExpansion:
                effective.text = $"x{profile.effective} Load Expansion";
                break;

            case Skill.WalkingSpeedAndMiningSpeed:
                effective.text = $"x{profile.effective} Walking Speed & Cutting Speed";
                break;

            case Skill.WalkingSpeedAndLoadingSpeed:
                effective.text = $"x{profile.effective} Walking Speed & Loading Speed";
                break;

            case Skill.MovementSpeedAndLoadingSpeed:
                effective.text = $"x{profile.effective} Movement Speed & Loading Speed";
                break;

            case Skill.InstantCashToWarehousePerSeconds:
                effective.text = $"Instant x{profile.effective} Cash To Warehouse";
                break;

            case Skill.InstantCashToElevatorPerSeconds:
                effective.text = $"Instant x{profile.effective} Cash To Elevator";
                break;

            case Skill.InstantBigBonusCash:
                // Scales the total extraction of the shaft at profile.floor, so floor must be a
                // valid index into MineShafts.
                double bonusCash = Controller.instance.MineShafts[profile.floor].Property.totalExtraction * profile.effective;
                effective.text = $"Instant {Utilities.ConvertCash(bonusCash)} Cash";
                break;

            case Skill.SpawnBonusCashEveryFiveSeconds:
                double idleCash = Controller.instance.GetIdleCash();
                // Scales the controller's idle cash by the effective value.
                effective.text = $"Spawn {Utilities.ConvertCash(idleCash * profile.effective)} Cash Every 5 Seconds";
                break;

            case Skill.MultiplyIncomesCurrentAboveBelowShafts:
                effective.text = $"x{profile.effective} Incomes Current, Above, Below Shafts";
                break;

            case Skill.MultiplyTotalTransportation:
                effective.text = $"x{profile.effective} Total Transportation";
                break;

            case Skill.GiftPigAppearRate:
                effective.text = $"Gift Drone Appear Rate +{profile.effective}%";
                break;
        }
    }

    /// <summary>
    /// Swaps in the second icon variant once the cooldown is over; it does nothing when there is no
    /// manager or the skill is still cooling down.
    /// </summary>
    public void Active() {
        if (profile == null) {
            return;
        }

        if (profile.cooldownRemaining > 0) {
            return;
        }

        iconSkill.sprite = Manager.instance.GetSkillSprite(profile.skill, false, false);
    }

    /// <summary>
    /// Destroying on disable means a hidden row never comes back, so rows must be created again
    /// each time.
    /// </summary>
    private void OnDisable() => Destroy(gameObject);

    public void ManagerSkill() {
        // Runs only for an assigned manager whose skill is neither cooling down nor still running.
        if (profile.cooldownRemaining > 0 || !profile.assign || profile.maintainRemaining > 0) return;

        // Shows the non-ready icon at once, before the skill is triggered.
        iconSkill.sprite = Manager.instance.GetSkillSprite(profile.skill, false, false);

        switch (profile.position) {
            case Position.Elevator:
                Elevator.instance.ManagerSkill(false);
                break;

            case Position.Warehouse:
                Warehouse.instance.ManagerSkill(false);
                break;

            case Position.MineShaft:
                // Mine shaft managers are found by floor, while the elevator and warehouse use
                // their single instances.
                Controller.instance.MineShafts[profile.floor].ManagerSkill(false);
                break;
        }

        // Has Manager recheck its active states after the skill has started.
        Manager.instance.CheckActiveAll();
    }
}
