using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// The mission mine's warehouse: crates on a conveyor carry the elevator's stock to the warehouse,
/// where it is paid into the mine's cash.
/// </summary>
public class _Warehouse : MonoBehaviour
{
    public static _Warehouse instance = null;

    #region Structs
    [Serializable]
    public struct Properties
    {
        public int level;
        public int box;
        public double loadPerBox;
        public double loadingSpeed;
        public float conveyorSpeed;
        public double totalTransportation;
    }

    /// <summary>
    /// Multipliers from an active manager skill; Refresh returns them to the neutral state. The
    /// crates divide by the loading speed, so it must never stay 0.
    /// </summary>
    [Serializable]
    public struct WarehouseBoost
    {
        public int upgradeCost;
        public int conveyorSpeed;
        public int loadExpansion;
        public int loadingSpeed;

        public void Refresh()
        {
            upgradeCost = 0;
            conveyorSpeed = 1;
            loadExpansion = 1;
            loadingSpeed = 1;
        }
    }
    #endregion

    #region Private Variables
    private int idleBox;
    private Profile profile = null;
    private Properties properties;
    private WarehouseBoost warehouseBoost;
    private List<_Box> boxList;
    private Coroutine managerCooldown;
    private Coroutine managerBoosting;
    private WaitForSeconds waitForSeconds;

    [SerializeField] private float boxOffset = 0;
    [SerializeField] private _Elevator elevator = null;
    [SerializeField] private GameObject boxPrefab = null;
    [SerializeField] private Transform boxGroup = null;
    [SerializeField] private Transform gatheringPoint = null;
    [SerializeField] private Transform exploitedPoint = null;
    [SerializeField] private GUIButton levelButton = null;
    [SerializeField] private GUIButton managerButton = null;
    [SerializeField] private GUIButton appointButton = null;
    [SerializeField] private GameObject boostAura = null;
    [SerializeField] private GameObject managerNull = null;
    [SerializeField] private GameObject boostButton = null;
    [SerializeField] private GameObject targetManager = null;
    [SerializeField] private SpriteRenderer skillSprite = null;
    [SerializeField] private TextMeshPro levelLabel = null;
    [SerializeField] private TextMeshPro timerLabel = null;
    [SerializeField] private GameObject[] levelUpArrows = null;
    #endregion

    #region Properties
    public Properties Property
    {
        get { return properties; }
        set { properties = value; }
    }

    public WarehouseBoost Boosts
    {
        // A copy: changes to the result are lost.
        get { return warehouseBoost; }
    }

    public Profile Profiles
    {
        get { return profile; }
        set { profile = value; }
    }

    /// <summary>Where a crate unloads, at the warehouse.</summary>
    public Vector3 GatheringPoint
    {
        get { return gatheringPoint.position; }
    }

    /// <summary>Where a crate loads, at the elevator's top station.</summary>
    public Vector3 ExploitedPoint
    {
        get { return exploitedPoint.position; }
    }

    /// <summary>
    /// Length of a crate's trip, from the elevator side to the warehouse; positive, as the formulas
    /// double it for the round trip.
    /// </summary>
    public float Distance
    {
        get { return GatheringPoint.x - ExploitedPoint.x; }
    }
    #endregion

    #region Monobehaviour Events
    private void Awake()
    {
        instance = this;
    }
    #endregion

    #region Initialize
    public void Initialize()
    {
        // Before any crate moves: the crates multiply by these boosts and divide by the loading one.
        warehouseBoost.Refresh();
        waitForSeconds = new WaitForSeconds(1.0f);

        // Must come before SetBoxes, which fills this list from its current count.
        boxList = new List<_Box>();
        SetBoxes(properties.box);

        levelLabel.text = "Level\n" + "<size=2.7>" + properties.level.ToString() + "</size>";

        levelButton.onClicked.AddListener(() =>
        {
            _Controller.instance.WarehousePropertiesDisplay();
            Sound.instance.Play("Popup");
        });

        managerButton.onClicked.AddListener(() =>
        {
            _Manager.instance.ManagerPropertiesDisplay(this);
            Sound.instance.Play("Popup");
        });

        boostButton.SetActive(profile != null);
    }

    private void SetBoxes(int box)
    {
        GameObject createdBox = null;

        // Adds crates from the current count up to the target, so a second call only makes the
        // missing ones.
        for (int i = boxList.Count; i < box; i++)
        {
            // Made at its resting spot, which the crate records in Awake: a row from the
            // warehouse end, e.g. offset 0.5 puts the third crate 1 unit further.
            createdBox = Instantiate(boxPrefab, gatheringPoint.position + Vector3.right * i * boxOffset, Quaternion.identity);
            createdBox.transform.parent = boxGroup;
            boxList.Add(createdBox.GetComponent<_Box>());
            boxList[i].Initialize(elevator, this);
            // A new crate starts idle, which keeps the idle count equal to the list size.
            IdleBox();
        }

        // With a manager the new crates join the others at once.
        if (profile != null)
            StartTransport();
    }
    #endregion

    #region Logic
    public void CanUpgrade(bool value, int level)
    {
        // One arrow for 1+ affordable levels, two for 10+, three for 50+; the bool is not used.
        levelUpArrows[0].SetActive(level > 0);
        levelUpArrows[1].SetActive(level > 9);
        levelUpArrows[2].SetActive(level >= 50);
    }

    public void Upgrade(Properties properties)
    {
        this.properties = properties;

        if (properties.box > boxList.Count)
            SetBoxes(properties.box);

        levelLabel.text = "Level\n" + "<size=2.7>" + properties.level.ToString() + "</size>";
    }

    /// <summary>
    /// A crate has unloaded; the income boost applies to everything the warehouse pays in.
    /// </summary>
    public void Cash(double cash)
    {
        _Controller.instance.SetCash(cash * _Boost.instance.BoostEffective);
    }

    public void IdleBox()
    {
        idleBox++;

        // The appoint button turns on only when every crate is idle.
        if (idleBox == boxList.Count)
            appointButton.Interactable(true);
    }

    /// <summary>
    /// The appoint button: every idle crate makes one trip. With a manager they keep going.
    /// </summary>
    public void StartTransport()
    {
        // Back to zero; the crates add to it again through IdleBox.
        idleBox = 0;
        appointButton.Interactable(false);

        for (int i = 0; i < boxList.Count; i++)
            if (boxList[i].IsIdle)
                boxList[i].StartTransport();
    }
    #endregion

    #region Manager
    private void ActiveSkill()
    {
        // Skills with no case here leave the boosts neutral at the warehouse. Walking speed is the
        // conveyor's, the only speed a crate reads.
        switch (profile.skill)
        {
            case Skill.WalkingSpeed:
                warehouseBoost.conveyorSpeed = profile.effective;
                break;

            case Skill.LoadExpansion:
                warehouseBoost.loadExpansion = profile.effective;
                break;

            case Skill.LoadingSpeed:
                warehouseBoost.loadingSpeed = profile.effective;
                break;

            case Skill.UpgradeCost:
                warehouseBoost.upgradeCost = profile.effective;
                // A cheaper upgrade changes what can be afforded at once.
                _Controller.instance.CheckUpdateWarehouse();
                break;
        }
    }

    public void ManagerSkill()
    {
        // Hidden until the cooldown ends, so the skill cannot be started twice.
        boostButton.SetActive(false);
        _Manager.instance.ActiveManager(-1);
        profile.maintainRemaining = profile.maintain;
        // Saved as text so the remaining time could be worked out after an absence.
        profile.skillTime = DateTime.Now.ToString();

        ActiveSkill();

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

            // Checked again after the wait: the overview or a new assignment may have cleared it.
            if (profile.cooldownRemaining > 0)
                profile.cooldownRemaining--;
        }

        boostButton.SetActive(true);
        timerLabel.text = string.Empty;
        _Manager.instance.ActiveManager(1);
    }

    private IEnumerator ManagerBoosting()
    {
        boostAura.SetActive(true);

        while (profile.maintainRemaining > 0)
        {
            timerLabel.text = Utilities.ConvertTime(profile.maintainRemaining);
            yield return waitForSeconds;

            if (profile.maintainRemaining > 0)
                profile.maintainRemaining--;
        }

        warehouseBoost.Refresh();

        if (profile.skill == Skill.UpgradeCost)
            _Controller.instance.CheckUpdateWarehouse();

        profile.cooldownRemaining = profile.cooldown;
        profile.skillTime = DateTime.Now.ToString();
        managerCooldown = StartCoroutine(ManagerCooldown());
    }

    public void ManagerAssign()
    {
        targetManager.SetActive(true);
        managerNull.SetActive(false);

        // The Spine skin follows the experience, as at the shafts.
        switch (profile.experience)
        {
            case Experience.Junior:
                targetManager.GetComponentInChildren<Spine.Unity.SkeletonAnimator>().skeleton.SetSkin("manager3");
                break;

            case Experience.Senior:
                targetManager.GetComponentInChildren<Spine.Unity.SkeletonAnimator>().skeleton.SetSkin("manager2");
                break;

            case Experience.Executive:
                targetManager.GetComponentInChildren<Spine.Unity.SkeletonAnimator>().skeleton.SetSkin("manager1");
                break;
        }

        targetManager.GetComponentInChildren<Spine.Unity.SkeletonAnimator>().skeleton.SetToSetupPose();
        skillSprite.sprite = _Manager.instance.GetSkillSprite(profile.skill, true);

        if (profile.skillTime != string.Empty)
        {
            int offlineTime = Utilities.GetOfflineTime(profile.skillTime);

            // Both timers count from skillTime, when they began.
            if (profile.cooldownRemaining > 0)
            {
                profile.cooldownRemaining = profile.cooldown - offlineTime;

                if (profile.cooldownRemaining < 0)
                    profile.cooldownRemaining = 0;
            }

            if (profile.maintainRemaining > 0)
            {
                profile.maintainRemaining = profile.maintain - offlineTime;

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
            managerCooldown = StartCoroutine(ManagerCooldown());
        else if (profile.maintainRemaining > 0)
        {
            ActiveSkill();
            managerBoosting = StartCoroutine(ManagerBoosting());
        }

        if (profile.cooldownRemaining == 0 && profile.maintainRemaining == 0)
            _Manager.instance.ActiveManager(1);

        boostButton.SetActive(profile.cooldownRemaining == 0 && profile.maintainRemaining == 0);
        // A manager keeps the crates working without taps.
        StartTransport();
    }

    public void ManagerUnassign()
    {
        // The timers stop here; their leftover seconds stay on the profile.
        boostAura.SetActive(false);

        if (managerCooldown != null)
            StopCoroutine(managerCooldown);

        if (managerBoosting != null)
            StopCoroutine(managerBoosting);

        if (profile.cooldownRemaining == 0 && profile.maintainRemaining == 0)
            _Manager.instance.ActiveManager(-1);

        // An unfinished boost is dropped and its full cooldown starts now, so leaving early does
        // not skip the cooldown.
        if (profile.maintainRemaining > 0 && profile.cooldownRemaining == 0)
        {
            profile.cooldownRemaining = profile.cooldown;
            profile.skillTime = DateTime.Now.ToString();
            profile.maintainRemaining = 0;
        }

        warehouseBoost.Refresh();

        if (profile.skill == Skill.UpgradeCost)
            _Controller.instance.CheckUpdateWarehouse();

        // Cleared after the skill check above, which still needs the profile. Crates under way
        // finish their trip and then rest.
        profile = null;

        timerLabel.text = string.Empty;
        managerNull.SetActive(true);
        boostButton.SetActive(false);
        targetManager.SetActive(false);
    }
    #endregion
}
