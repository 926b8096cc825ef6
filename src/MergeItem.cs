using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A manager card in the merge screen. A tap moves it into a free merge slot, or back out of it.
/// </summary>
public class MergeItem : MonoBehaviour
{
    public Profile profile;
    /// <summary>The card sits in a merge slot.</summary>
    public bool isMaterial;

    [SerializeField] private Image managerAvatar = null;
    [SerializeField] private Image skillIcon = null;
    [SerializeField] private Text experienceLabel = null;

    /// <summary>
    /// The list mixes managers of every station, so the avatar comes from the profile's own
    /// position, as in the overview rows; ranks use the names the other rows show.
    /// </summary>
    public void Initialize(Profile profile)
    {
        this.profile = profile;
        isMaterial = false;
        managerAvatar.sprite = Manager.instance.GetManagerAvatarOverview(profile.position, profile.experience);
        skillIcon.sprite = Manager.instance.GetSkillSprite(profile.skill, true, false);
        switch (profile.experience)
        {
            case Experience.Junior: experienceLabel.text = "Common"; break;
            case Experience.Senior: experienceLabel.text = "Rare"; break;
            case Experience.Executive: experienceLabel.text = "Legend"; break;
            case Experience.Expert: experienceLabel.text = "Ultimate"; break;
        }
    }

    /// <summary>
    /// The card's button. Manager answers whether the card went into a slot: it refuses a fourth
    /// card or one of another rank.
    /// </summary>
    public void Tap()
    {
        if (!isMaterial)
        {
            isMaterial = Manager.instance.ButtonMaterialItem(transform, profile.experience);
        }
        else
        {
            Manager.instance.UnMaterial(transform);
            isMaterial = false;
        }
    }
}
