using System;
using TMPro;
using UnityEngine;

/// <summary>
/// The main mine's warehouse: its transporters carry the elevator's stock from the top station to
/// the warehouse, where it becomes the player's cash.
/// </summary>
public class Warehouse : MonoBehaviour
{
    public static Warehouse instance = null;

    #region Structs
    [Serializable]
    public struct Properties
    {
        public int level;
        public int transporter;
        public float walkingSpeed;
        public double loadPerTransporter;
        public double loadingSpeed;
        public double totalTransportation;
    }

    [Serializable]
    public struct WarehouseBoost
    {
        public int upgradeCost;
        public int loadingSpeed;
        public int walkingSpeed;
        public int loadExpansion;

        public void Refresh()
        {
            upgradeCost = 0;
            loadingSpeed = 1;
            walkingSpeed = 1;
            loadExpansion = 1;
        }
    }
    #endregion

    #region Private Variables
    private Profile profile = null;
    private Properties properties;
    private WarehouseBoost warehouseBoost;

    [SerializeField] private GameObject[] levelUpArrows = null;
    [SerializeField] private GUIButton levelButton = null;
    [SerializeField] private GUIButton managerButton = null;
    [SerializeField] private Transform gatheringPoint = null;
    [SerializeField] private Transform exploitedPoint = null;
    [SerializeField] private TextMeshPro levelLabel = null;
    #endregion

    #region Properties
    public Properties Property
    {
        get { return properties; }
        set { properties = value; }
    }

    public WarehouseBoost Boosts
    {
        get { return warehouseBoost; }
    }

    public Profile Profiles
    {
        get { return profile; }
        set { profile = value; }
    }

    public Vector3 GatheringPoint
    {
        get { return gatheringPoint.position; }
    }

    public Vector3 ExploitedPoint
    {
        get { return exploitedPoint.position; }
    }
    #endregion

    private void Awake()
    {
        instance = this;
    }

    public void Initialize()
    {
        warehouseBoost.Refresh();
        levelLabel.text = "Level\n" + "<size=2.7>" + properties.level.ToString() + "</size>";
        levelButton.onClicked.AddListener(() =>
        {
            Controller.instance.WarehousePropertyDisplay();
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
        this.properties = properties;
        levelLabel.text = "Level\n" + "<size=2.7>" + properties.level.ToString() + "</size>";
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
