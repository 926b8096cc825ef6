using System;
using System.Collections;
using System.Collections.Generic;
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
    private int idleTransporter = 0;
    private Profile profile = null;
    private Properties properties;
    private WarehouseBoost warehouseBoost;
    private List<Transporter> transporterList = null;
    private Coroutine managerCooldown = null;
    private Coroutine managerBoosting = null;
    private WaitForSeconds waitForSeconds;

    [SerializeField] private float transporterOffset = 0.0f;
    [SerializeField] private GameObject[] levelUpArrows = null;
    [SerializeField] private GameObject[] managers = null;
    [SerializeField] private GUIButton levelButton = null;
    [SerializeField] private GUIButton managerButton = null;
    [SerializeField] private GUIButton appointButton = null;
    [SerializeField] private GameObject boostAura = null;
    [SerializeField] private GameObject managerNull = null;
    [SerializeField] private GameObject boostButton = null;
    [SerializeField] private GameObject targetManager = null;
    [SerializeField] private GameObject transporterPrefab = null;
    [SerializeField] private PigletGift pigletGift = null;
    [SerializeField] private Transform gatheringPoint = null;
    [SerializeField] private Transform exploitedPoint = null;
    [SerializeField] private SpriteRenderer skillSprite = null;
    [SerializeField] private TextMeshPro levelLabel = null;
    [SerializeField] private TextMeshPro timerLabel = null;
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

    /// <summary>Where the transporters unload, at the warehouse.</summary>
    public Vector3 GatheringPoint
    {
        get { return gatheringPoint.position; }
    }

    /// <summary>Where the transporters load, at the elevator's top station.</summary>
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
        transporterList = new List<Transporter>();
        warehouseBoost.Refresh();
        waitForSeconds = new WaitForSeconds(1.0f);
        SetTransporters(properties.transporter);
        boostButton.SetActive(profile != null);
        levelLabel.text = "Level\n" + "<size=2.7>" + properties.level.ToString() + "</size>";
        // Wired here like the level and manager buttons, so a tap on the warehouse needs no
        // Inspector entry.
        appointButton.onClicked.AddListener(StartTransport);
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
        SetTransporters(properties.transporter);
        levelLabel.text = "Level\n" + "<size=2.7>" + properties.level.ToString() + "</size>";
    }

    #region Transport
    private void SetTransporters(int transporters)
    {
        // Only the missing ones are added, so calling it again never duplicates transporters.
        for (int i = transporterList.Count; i < transporters; i++)
        {
            // They line up rightward from the gathering point, the first on the point itself.
            Vector3 position = gatheringPoint.position + Vector3.right * (i * transporterOffset);
            GameObject transporter = Instantiate(transporterPrefab, position, Quaternion.identity);
            transporter.transform.parent = transform;
            transporterList.Add(transporter.GetComponent<Transporter>());
            transporterList[i].Initialize(this);
            // One added while a manager works joins in at once; otherwise it waits for the next
            // tap with the others.
            if (profile != null)
            {
                transporterList[i].StartTransport();
            }
            else
            {
                IdleTransporter();
            }
        }
    }

    public void IdleTransporter()
    {
        idleTransporter++;
        if (idleTransporter == transporterList.Count)
        {
            appointButton.Interactable(true);
        }
    }

    public void StartTransport()
    {
        // Every idle transporter is restarted here, so none is left idle.
        idleTransporter = 0;
        appointButton.Interactable(false);
        for (int i = 0; i < transporterList.Count; i++)
        {
            if (transporterList[i].IsIdle)
            {
                transporterList[i].StartTransport();
            }
        }
    }

    /// <summary>
    /// What a transporter brought in becomes the player's cash, times the income boosts (items,
    /// ads, forever, subscription) that Boost.BoostEffective combines.
    /// </summary>
    public void Cash(double cash)
    {
        Controller.instance.SetCash(cash * Boost.instance.BoostEffective);
    }
    #endregion

    #region Manager Methods
    private void ActiveSkill()
    {
        switch (profile.skill)
        {
            case Skill.LoadingSpeed:
                warehouseBoost.loadingSpeed = profile.effective;
                break;
            case Skill.WalkingSpeed:
                warehouseBoost.walkingSpeed = profile.effective;
                break;
            case Skill.LoadExpansion:
                warehouseBoost.loadExpansion = profile.effective;
                break;
            case Skill.WalkingSpeedAndLoadingSpeed:
                warehouseBoost.walkingSpeed = profile.effective;
                warehouseBoost.loadingSpeed = profile.effective;
                break;
            case Skill.UpgradeCost:
                warehouseBoost.upgradeCost = profile.effective;
                Controller.instance.CheckUpdateWarehouse();
                break;
            case Skill.MultiplyTotalTransportation:
                profile.effective = Manager.instance.GetSuperManagerEffective(profile.skill);
                // Load, loading and walking scaled alike scale the cash a second by the same
                // factor.
                warehouseBoost.loadExpansion = profile.effective;
                warehouseBoost.loadingSpeed = profile.effective;
                warehouseBoost.walkingSpeed = profile.effective;
                break;
            case Skill.GiftPigAppearRate:
                profile.effective = Manager.instance.GetSuperManagerEffective(profile.skill);
                // The gift drone's cooldown is cut by this percentage while the skill runs.
                pigletGift.ReduceTime = profile.effective;
                break;
        }
    }

    public void ManagerSkill(bool isX2Time)
    {
        boostButton.SetActive(false);
        // ManagerCooldown counts this manager as ready again when the cooldown ends.
        Manager.instance.ActiveManager(-1);
        ActiveSkill();
        // The prestige tower's managerBoostTime lengthens the skill by that percentage, as the
        // manager list shows it.
        int maintain = profile.maintain + (int)(profile.maintain * SkillBuilder.instance.Property.managerBoostTime / 100f);
        profile.maintainRemaining = isX2Time ? maintain * 2 : maintain;
        profile.skillTime = DateTime.Now.ToString();
        managerBoosting = StartCoroutine(ManagerBoosting());
        Sound.instance.Play("Boost");
    }

    private IEnumerator ManagerCooldown()
    {
        boostAura.SetActive(false);
        while (profile.cooldownRemaining > 0)
        {
            timerLabel.text = Utilities.ConvertTime(profile.cooldownRemaining);
            yield return waitForSeconds;
            if (profile.cooldownRemaining > 0)
            {
                profile.cooldownRemaining--;
            }
        }
        boostButton.SetActive(true);
        timerLabel.text = string.Empty;
        Manager.instance.ActiveManager(1);
    }

    private IEnumerator ManagerBoosting()
    {
        boostAura.SetActive(true);
        while (profile.maintainRemaining > 0)
        {
            timerLabel.text = Utilities.ConvertTime(profile.maintainRemaining);
            yield return waitForSeconds;
            if (profile.maintainRemaining > 0)
            {
                profile.maintainRemaining--;
                // Each second of the skill deposits effective times a second's transport.
                if (profile.skill == Skill.InstantCashToWarehousePerSeconds)
                {
                    Cash(properties.totalTransportation * profile.effective);
                }
            }
        }
        EndSkill();
        profile.cooldownRemaining = profile.cooldown;
        profile.skillTime = DateTime.Now.ToString();
        managerCooldown = StartCoroutine(ManagerCooldown());
    }

    /// <summary>Undoes what ActiveSkill set.</summary>
    private void EndSkill()
    {
        warehouseBoost.Refresh();
        if (profile.skill == Skill.UpgradeCost)
        {
            Controller.instance.CheckUpdateWarehouse();
        }
        if (profile.skill == Skill.GiftPigAppearRate)
        {
            pigletGift.ReduceTime = 0;
        }
    }

    public void ManagerAssign()
    {
        targetManager.SetActive(true);
        managerNull.SetActive(false);
        switch (profile.experience)
        {
            case Experience.Junior:
                ActiveManager(0);
                break;
            case Experience.Senior:
                ActiveManager(1);
                break;
            case Experience.Executive:
                ActiveManager(2);
                break;
            case Experience.Expert:
                ActiveManager(3);
                break;
        }
        skillSprite.sprite = Manager.instance.GetSkillSprite(profile.skill, true, false);
        // Restores the timers as MineShaft does: the cooldown from the time since skillTime, the
        // running skill from the mine's offline stamp, both clamped at 0.
        if (profile.skillTime != string.Empty)
        {
            int waitingChargeTime = Utilities.GetOfflineTime(profile.skillTime);
            if (profile.cooldownRemaining > 0)
            {
                profile.cooldownRemaining = profile.cooldown - waitingChargeTime;
                if (profile.cooldownRemaining < 0)
                {
                    profile.cooldownRemaining = 0;
                }
            }
            if (profile.maintainRemaining > 0)
            {
                Database.Data data = Database.instance.GetData;
                profile.maintainRemaining = profile.maintainRemaining - Utilities.GetOfflineTime(data.mine[data.targetMine].offline);
                if (profile.maintainRemaining <= 0)
                {
                    // The skill ran out while away, so its cooldown began when it ended; the stamp is
                    // moved there, as the end of the skill online would have set it.
                    profile.cooldownRemaining = Mathf.Clamp(profile.cooldown + profile.maintainRemaining, 0, profile.cooldown);
                    profile.skillTime = DateTime.Now.AddSeconds(profile.maintainRemaining).ToString();
                    profile.maintainRemaining = 0;
                }
            }
        }
        if (profile.cooldownRemaining > 0)
        {
            managerCooldown = StartCoroutine(ManagerCooldown());
        }
        else if (profile.maintainRemaining > 0)
        {
            ActiveSkill();
            managerBoosting = StartCoroutine(ManagerBoosting());
        }
        // Counts this manager as ready only when it is neither cooling down nor running a skill.
        if (profile.cooldownRemaining == 0 && profile.maintainRemaining == 0)
        {
            Manager.instance.ActiveManager(1);
        }
        boostButton.SetActive(profile.cooldownRemaining == 0 && profile.maintainRemaining == 0);
        StartTransport();
    }

    private void ActiveManager(int index)
    {
        for (int i = 0; i < managers.Length; i++)
        {
            managers[i].SetActive(false);
        }
        managers[index].SetActive(true);
    }

    /// <summary>
    /// Transporters on a trip finish it, walk back to their place and rest there.
    /// </summary>
    public void ManagerUnassign()
    {
        boostAura.SetActive(false);
        if (managerCooldown != null)
        {
            StopCoroutine(managerCooldown);
        }
        if (managerBoosting != null)
        {
            StopCoroutine(managerBoosting);
        }
        // An idle ready manager leaves the ready count; one cooling down or boosting already left
        // it in ManagerSkill.
        if (profile.cooldownRemaining == 0 && profile.maintainRemaining == 0)
        {
            Manager.instance.ActiveManager(-1);
        }
        // A skill cut short still costs its full cooldown, and the remaining skill time is dropped.
        if (profile.maintainRemaining > 0 && profile.cooldownRemaining == 0)
        {
            profile.cooldownRemaining = profile.cooldown;
            profile.skillTime = DateTime.Now.ToString();
            profile.maintainRemaining = 0;
        }
        EndSkill();
        // Cleared last because the steps above still read the profile.
        profile = null;
        timerLabel.text = string.Empty;
        managerNull.SetActive(true);
        boostButton.SetActive(false);
        targetManager.SetActive(false);
    }
    #endregion
}
