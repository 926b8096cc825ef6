using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The event mine's managers: hiring, assigning, selling and skills.
/// </summary>
public class _EventManager : MonoBehaviour
{
    public static _EventManager instance = null;

    private List<Profile> profiles = new List<Profile>();
    private bool elevatorManagerDisplay, mineShaftManagerDisplay, warehouseManagerDisplay;

    private void Awake()
    {
        instance = this;
    }

    public List<Profile> Profiles
    {
        get { return profiles; }
        set { profiles = value; }
    }

    public bool ElevatorManagerDisplay
    {
        get { return elevatorManagerDisplay; }
    }

    public bool MineShaftManagerDisplay
    {
        get { return mineShaftManagerDisplay; }
    }

    public bool WarehouseManagerDisplay
    {
        get { return warehouseManagerDisplay; }
    }

    public void ManagerPropertiesDisplay(_EventMineShaft mineShaft)
    {
    }

    public void ActiveManager(int value)
    {
    }

    public Sprite GetSkillSprite(Skill skill, bool enabled)
    {
        return null;
    }

    public Sprite GetManagerAvatar(Experience experience)
    {
        return null;
    }

    public void CheckActiveAll()
    {
    }

    public void Assign(Profile profile, Position position)
    {
    }

    public void Unassign(Profile profile, Position position)
    {
    }

    public void SellConfirm(Profile profile, GameObject item)
    {
    }

    public void UpdateHireManager(double price, bool canHire)
    {
    }

    public void CloseConfirm()
    {
    }

    public void CloseOverview()
    {
    }

    public void CloseManagerPopup()
    {
    }
}
