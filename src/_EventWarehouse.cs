using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Spine.Unity;

/// <summary>
/// The event mine's warehouse: its transporters carry the elevator's stock to the warehouse, where
/// it becomes the event's cash. It owns the level label and the assigned manager's boost and
/// cooldown timers.
/// </summary>
public class _EventWarehouse : MonoBehaviour
{
    public static _EventWarehouse instance = null;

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
        // UPGRADE DISCOUNT
        public int upgradeCost;
        // MULTIPLIERS
        public int walkingSpeed;
        public int loadExpansion;
        public int loadingSpeed;

        /// <summary>
        /// The no-boost state: the multipliers go back to 1 and the cost discount to 0.
        /// </summary>
        public void Refresh()
        {
            upgradeCost = 0;
            walkingSpeed = 1;
            loadExpansion = 1;
            loadingSpeed = 1;
        }
    }
    #endregion

    #region References
    // Private references.
    private int idleTransporter;

    private Profile profile = null;
    private Properties properties;
    private WarehouseBoost warehouseBoost;

    private Coroutine managerCooldown;
    private Coroutine managerBoosting;

    private List<_EventTransporter> transporterList;

    private WaitForSeconds waitForSeconds;
    #endregion

    #region Settings
    // Serializable settings.
    [SerializeField]
    private float transporterOffset;

    [SerializeField]
    private _EventBoost boost;
    [SerializeField]
    private _EventElevator elevator;

    [SerializeField]
    private GUIButton levelButton;
    [SerializeField]
    private GUIButton managerButton;
    [SerializeField]
    private GUIButton appointButton;

    [SerializeField]
    private GameObject boostAura;
    [SerializeField]
    private GameObject managerNull;
    [SerializeField]
    private GameObject boostButton;
    [SerializeField]
    private GameObject targetManager;
    [SerializeField]
    private GameObject transporterPrefab;

    [SerializeField]
    private Transform transporterGroup;
    [SerializeField]
    private Transform gatheringPoint;
    [SerializeField]
    private Transform exploitedPoint;

    [SerializeField]
    private SpriteRenderer skillSprite;

    [SerializeField]
    private TextMeshPro levelLabel;
    [SerializeField]
    private TextMeshPro timerLabel;

    [SerializeField]
    private GameObject[] levelUpArrows;
    #endregion

    #region GetSet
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

    // The warehouse side, where transporters unload.
    public Vector3 GatheringPoint
    {
        get { return gatheringPoint.position; }
    }

    // The elevator side, where transporters load.
    public Vector3 ExploitedPoint
    {
        get { return exploitedPoint.position; }
    }

    /// <summary>
    /// Length of a transporter's trip; the same expression the level-1 warehouse is built from,
    /// so later levels are worked out over the same distance.
    /// </summary>
    public float Distance
    {
        get { return GatheringPoint.x - ExploitedPoint.x; }
    }
    #endregion

    #region Callbacks
    private void Awake()
    {
        instance = this;
    }

    public void Initialize()
    {
        warehouseBoost.Refresh();

        transporterList = new List<_EventTransporter>();
        SetTransporters(properties.transporter);

        levelLabel.text = "Level\n" + "<size=2.7>" + properties.level.ToString() + "</size>";

        levelButton.onClicked.AddListener(() =>
        {
            _Events.instance.WarehousePropertiesDisplay();
            Sound.instance.Play("Popup");
        });
        managerButton.onClicked.AddListener(() =>
        {
            _EventManager.instance.ManagerPropertiesDisplay(this);
            Sound.instance.Play("Popup");
        });

        // Shown only with a manager; ManagerAssign sets it again from the manager's timers.
        boostButton.SetActive(!(profile == null));

        waitForSeconds = new WaitForSeconds(1f);
    }

    /// <summary>
    /// Applies the manager's effect. Only WalkingSpeed, LoadExpansion, LoadingSpeed and
    /// UpgradeCost change anything here.
    /// </summary>
    private void ActiveSkill()
    {
        switch (profile.skill)
        {
            case Skill.WalkingSpeed:
                warehouseBoost.walkingSpeed = profile.effective;
                break;
            case Skill.LoadExpansion:
                warehouseBoost.loadExpansion = profile.effective;
                break;
            case Skill.LoadingSpeed:
                warehouseBoost.loadingSpeed = profile.effective;
                break;
            case Skill.UpgradeCost:
                warehouseBoost.upgradeCost = profile.effective;
                // A discount changes what upgrades cost, so the upgrade state is checked again.
                _Events.instance.CheckUpdateWarehouse();
                break;
        }
    }

    /// <summary>
    /// Starts the skill. Callers check first that no cooldown or boost is already running.
    /// </summary>
    public void ManagerSkill()
    {
        boostButton.SetActive(false);
        _EventManager.instance.ActiveManager(-1);

        profile.maintainRemaining = profile.maintain;
        // Local clock text; ManagerAssign measures the time spent offline from it.
        profile.skillTime = System.DateTime.Now.ToString();

        ActiveSkill();

        managerBoosting = StartCoroutine(ManagerBoosting());
        Sound.instance.Play("Boost");
    }

    IEnumerator ManagerCooldown()
    {
        boostAura.SetActive(false);

        while (profile.cooldownRemaining > 0)
        {
            timerLabel.text = Utilities.ConvertTime(profile.cooldownRemaining);

            yield return waitForSeconds;

            // Checked again: the counter can be cleared from outside during the wait.
            if (profile.cooldownRemaining > 0)
            {
                profile.cooldownRemaining--;
            }
        }

        boostButton.SetActive(true);
        timerLabel.text = string.Empty;
        // Ready again, matching the ActiveManager(-1) in ManagerSkill.
        _EventManager.instance.ActiveManager(1);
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
            }
        }

        warehouseBoost.Refresh();

        if (profile.skill == Skill.UpgradeCost)
        {
            _Events.instance.CheckUpdateWarehouse();
        }

        // The cooldown's stamp is what the next load measures offline time from.
        profile.cooldownRemaining = profile.cooldown;
        profile.skillTime = System.DateTime.Now.ToString();

        managerCooldown = StartCoroutine(ManagerCooldown());
    }

    /// <summary>
    /// Shows the manager and starts the transporters. Offline time is taken off the timer that
    /// was running, then either the cooldown or the boost resumes, as on a shaft.
    /// </summary>
    public void ManagerAssign()
    {
        targetManager.SetActive(true);
        managerNull.SetActive(false);

        switch (profile.experience)
        {
            case Experience.Junior:
                targetManager.GetComponentInChildren<SkeletonAnimator>().skeleton.SetSkin("manager3");
                break;
            case Experience.Senior:
                targetManager.GetComponentInChildren<SkeletonAnimator>().skeleton.SetSkin("manager2");
                break;
            case Experience.Executive:
                targetManager.GetComponentInChildren<SkeletonAnimator>().skeleton.SetSkin("manager1");
                break;
        }

        targetManager.GetComponentInChildren<SkeletonAnimator>().skeleton.SetToSetupPose();
        skillSprite.sprite = _EventManager.instance.GetSkillSprite(profile.skill, true);

        // APPLY OFFLINE TIME
        if (profile.skillTime != string.Empty)
        {
            // The stamp marks when the running timer began, so the full length minus the time
            // passed is what remains.
            int offlineTime = Utilities.GetOfflineTime(profile.skillTime);

            if (profile.cooldownRemaining > 0)
            {
                profile.cooldownRemaining = profile.cooldown - offlineTime;

                if (profile.cooldownRemaining < 0)
                {
                    profile.cooldownRemaining = 0;
                }
            }

            if (profile.maintainRemaining > 0)
            {
                profile.maintainRemaining = profile.maintain - offlineTime;

                if (profile.maintainRemaining <= 0)
                {
                    // The skill ran out while away, so its cooldown began when it ended; the stamp is
                    // moved there, as the end of the skill online would have set it.
                    profile.cooldownRemaining = Mathf.Clamp(profile.cooldown + profile.maintainRemaining, 0, profile.cooldown);
                    profile.skillTime = System.DateTime.Now.AddSeconds(profile.maintainRemaining).ToString();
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
            // Initialize's Refresh cleared the effect of a boost that is still running.
            ActiveSkill();
            managerBoosting = StartCoroutine(ManagerBoosting());
        }

        if (profile.cooldownRemaining == 0 && profile.maintainRemaining == 0)
        {
            _EventManager.instance.ActiveManager(1);
        }

        boostButton.SetActive(profile.cooldownRemaining == 0 && profile.maintainRemaining == 0);

        StartTransport();
    }

    /// <summary>
    /// Stops the timers and clears the boost. A boost cut short becomes a full cooldown, so
    /// unassigning cannot skip it. Transporters finish their trip, then rest.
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

        // Only a ready manager was counted by ActiveManager(1).
        if (profile.cooldownRemaining == 0 && profile.maintainRemaining == 0)
        {
            _EventManager.instance.ActiveManager(-1);
        }

        // SET MANAGER COOLDOWN
        if (profile.maintainRemaining > 0 && profile.cooldownRemaining == 0)
        {
            profile.cooldownRemaining = profile.cooldown;
            profile.skillTime = System.DateTime.Now.ToString();
            profile.maintainRemaining = 0;
        }

        warehouseBoost.Refresh();

        if (profile.skill == Skill.UpgradeCost)
        {
            _Events.instance.CheckUpdateWarehouse();
        }

        // The Profile keeps its timers for the next assignment.
        profile = null;
        timerLabel.text = string.Empty;

        managerNull.SetActive(true);
        boostButton.SetActive(false);
        targetManager.SetActive(false);
    }

    public void Upgrade(Properties properties)
    {
        // Transporters are only ever added, as miners are.
        if (properties.transporter > this.properties.transporter)
        {
            SetTransporters(properties.transporter);
        }

        this.properties = properties;

        levelLabel.text = "Level\n" + "<size=2.7>" + properties.level.ToString() + "</size>";
    }

    private void SetTransporters(int transporters)
    {
        GameObject transporter = null;

        Vector3 newPosition = Vector3.zero;

        // Only the missing transporters are made, each transporterOffset further right of the
        // gathering point, where it rests.
        for (int i = transporterList.Count; i < transporters; i++)
        {
            newPosition = gatheringPoint.position + (Vector3.right * i * transporterOffset);
            transporter = Instantiate(transporterPrefab, newPosition, Quaternion.identity);

            transporterList.Add(transporter.GetComponent<_EventTransporter>());

            transporter.transform.parent = transporterGroup;
            transporterList[i].Initialize(this, elevator);
            // A new transporter starts idle; once all are idle, the appoint button is turned on.
            IdleTransporter();
        }
    }

    /// <summary>
    /// The value argument is not read. The arrows stack by level count: more than 0, more than 9,
    /// then 50 or more.
    /// </summary>
    public void CanUpgrade(bool value, int level)
    {
        levelUpArrows[0].SetActive(level > 0);
        levelUpArrows[1].SetActive(level > 9);
        levelUpArrows[2].SetActive(level >= 50);
    }

    /// <summary>
    /// Delivered stock becomes the event's cash, multiplied while the ad boost runs.
    /// </summary>
    public void Cash(double cash)
    {
        _Events.instance.SetCash(cash * boost.BoostEffective);
    }

    public void IdleTransporter()
    {
        idleTransporter++;

        if (idleTransporter == transporterList.Count)
        {
            appointButton.Interactable(true);
        }
    }

    /// <summary>
    /// The appoint button, and a manager's start. Each transporter adds to the idle count again
    /// through IdleTransporter when it stops.
    /// </summary>
    public void StartTransport()
    {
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
    #endregion
}
