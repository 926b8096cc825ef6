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

    public void Initialize(Profile profile)
    {
        this.profile = profile;
        isMaterial = false;
        managerAvatar.sprite = Manager.instance.GetManagerAvatar(profile.experience);
        skillIcon.sprite = Manager.instance.GetSkillSprite(profile.skill, false, false);
        experienceLabel.text = profile.experience.ToString();
    }

    /// <summary>The card's button.</summary>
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
