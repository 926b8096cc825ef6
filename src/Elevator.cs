using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// The main mine's elevator: carries the shafts' stock up to the top station, where the warehouse
/// transporters take it.
/// </summary>
public class Elevator : MonoBehaviour
{
    public static Elevator instance = null;

    #region Structs
    [Serializable]
    public struct Properties
    {
        public int level;
        public double load;
        public double loadingSpeed;
        public float movementSpeed;
        public double totalTransportation;
        /// <summary>Stock waiting at the top station.</summary>
        public double cash;
    }

    [Serializable]
    public struct ElevatorBoost
    {
        public int upgradeCost;
        public int loadingSpeed;
        public int movementSpeed;
        public int loadExpansion;

        public void Refresh()
        {
            upgradeCost = 0;
            loadingSpeed = 1;
            movementSpeed = 1;
            loadExpansion = 1;
        }
    }
    #endregion

    #region Private Variables
    private Profile profile = null;
    private Properties properties;
    private ElevatorBoost elevatorBoost;
    private List<MineShaft> mineShafts;
    private float mineShaftOffset;

    [SerializeField] private GameObject[] levelUpArrows = null;
    [SerializeField] private GUIButton levelButton = null;
    [SerializeField] private GUIButton managerButton = null;
    [SerializeField] private TextMeshPro cashLabel = null;
    [SerializeField] private TextMeshPro levelLabel = null;
    #endregion

    #region Properties
    public Properties Property
    {
        get { return properties; }
        set { properties = value; }
    }

    public ElevatorBoost Boosts
    {
        get { return elevatorBoost; }
    }

    public Profile Profiles
    {
        get { return profile; }
        set { profile = value; }
    }

    public List<MineShaft> MineShafts
    {
        get { return mineShafts; }
        set { mineShafts = value; }
    }
    #endregion

    private void Awake()
    {
        instance = this;
    }

    public void Initialize(float mineShaftOffset)
    {
        this.mineShaftOffset = mineShaftOffset;
        elevatorBoost.Refresh();
        cashLabel.text = Utilities.ConvertCash(properties.cash);
        levelLabel.text = "Level\n" + "<size=2.7>" + properties.level.ToString() + "</size>";
        levelButton.onClicked.AddListener(() =>
        {
            Controller.instance.ElevatorPropertyDisplay();
            Sound.instance.Play("Popup");
            FullAdsManager.instance.ShowFullAds(TypeAds.LevelUp);
        });
        managerButton.onClicked.AddListener(() =>
        {
            Manager.instance.ManagerPropertyDisplay(this);
            Sound.instance.Play("Popup");
        });
    }

    public void CanUpgrade(bool value, int level)
    {
        levelUpArrows[0].SetActive(level > 0);
        levelUpArrows[1].SetActive(level > 9);
        levelUpArrows[2].SetActive(level >= 50);
    }

    public void Upgrade(Properties properties)
    {
        this.properties.level = properties.level;
        this.properties.load = properties.load;
        this.properties.loadingSpeed = properties.loadingSpeed;
        this.properties.movementSpeed = properties.movementSpeed;
        this.properties.totalTransportation = properties.totalTransportation;
        levelLabel.text = "Level\n" + "<size=2.7>" + properties.level.ToString() + "</size>";
    }

    public void UpdateCable(int floorIndex, float mineShaftOffset, double totalTransportation)
    {
        this.mineShaftOffset = mineShaftOffset;
        properties.totalTransportation = totalTransportation;
    }

    public void ManagerAssign()
    {
    }

    public void ManagerSkill(bool isX2Time)
    {
    }

    public void ManagerUnassign()
    {
        profile = null;
    }
}
