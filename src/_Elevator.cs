using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// The mission mine's elevator: carries the shafts' stock up to the top station, where the
/// warehouse crates take it.
/// </summary>
public class _Elevator : MonoBehaviour
{
    public static _Elevator instance = null;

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

    /// <summary>
    /// Multipliers from an active manager skill; Refresh returns them to the neutral state.
    /// </summary>
    [Serializable]
    public struct ElevatorBoost
    {
        public int upgradeCost;
        public int movementSpeed;
        public int loadExpansion;
        public int loadingSpeed;

        public void Refresh()
        {
            // Zero percent reduction and x1 speeds mean no boost.
            upgradeCost = 0;
            movementSpeed = 1;
            loadExpansion = 1;
            loadingSpeed = 1;
        }
    }
    #endregion

    #region Private Variables
    private bool isIdle = true;
    /// <summary>
    /// Crates loading at the station right now. Several can overlap, so one crate finishing must
    /// not end the state for the others.
    /// </summary>
    private int collecting;
    private float mineShaftOffset;
    private Vector3 topPosition;
    private Profile profile = null;
    private Properties properties;
    private ElevatorBoost elevatorBoost;
    private List<_MineShaft> mineShafts;
    private Coroutine managerCooldown;
    private Coroutine managerBoosting;
    private WaitForSeconds waitForSeconds;

    [SerializeField] private Transform cabin = null;
    [SerializeField] private Transform cable = null;
    [SerializeField] private GUIButton levelButton = null;
    [SerializeField] private GUIButton managerButton = null;
    [SerializeField] private GUIButton appointButton = null;
    [SerializeField] private GameObject boostAura = null;
    [SerializeField] private GameObject managerNull = null;
    [SerializeField] private GameObject boostButton = null;
    [SerializeField] private GameObject targetManager = null;
    [SerializeField] private GameObject collectEffect = null;
    [SerializeField] private SpriteRenderer skillSprite = null;
    [SerializeField] private TextMeshPro cashLabel = null;
    [SerializeField] private TextMeshPro loadLabel = null;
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

    public ElevatorBoost Boosts
    {
        // A copy: changes to the result are lost.
        get { return elevatorBoost; }
    }

    public Profile Profiles
    {
        get { return profile; }
        set { profile = value; }
    }

    /// <summary>
    /// The controller's own list, kept as the same object, so shafts it adds later are new stops.
    /// </summary>
    public List<_MineShaft> MineShafts
    {
        get { return mineShafts; }
        set { mineShafts = value; }
    }
    #endregion

    #region Monobehaviour Events
    private void Awake()
    {
        instance = this;
    }
    #endregion

    #region Initialize
    /// <summary>
    /// The mission starts with no shafts, so this only sets up the station; stops come with
    /// UpdateCable.
    /// </summary>
    public void Initialize(float mineShaftOffset)
    {
        this.mineShaftOffset = mineShaftOffset;
        topPosition = cabin.position;
        elevatorBoost.Refresh();
        waitForSeconds = new WaitForSeconds(1.0f);

        cashLabel.text = Utilities.ConvertCash(properties.cash);
        loadLabel.text = string.Empty;
        levelLabel.text = "Level\n" + "<size=2.7>" + properties.level.ToString() + "</size>";
        cable.localScale = new Vector3(1, 0, 1);

        levelButton.onClicked.AddListener(() =>
        {
            _Controller.instance.ElevatorPropertiesDisplay();
            Sound.instance.Play("Popup");
        });

        managerButton.onClicked.AddListener(() =>
        {
            _Manager.instance.ManagerPropertiesDisplay(this);
            Sound.instance.Play("Popup");
        });

        boostButton.SetActive(profile != null);
        appointButton.Interactable(true);
    }
    #endregion

    #region Logic
    /// <summary>
    /// Called after a new shaft is added, with the transport rate for the deeper trip; the cable
    /// now reaches the new floor.
    /// </summary>
    public void UpdateCable(double totalTransportation)
    {
        properties.totalTransportation = totalTransportation;
        cable.localScale = new Vector3(1, mineShaftOffset * mineShafts.Count, 1);

        // A manager hired before the first shaft had nowhere to go; the lift starts now.
        if (profile != null && isIdle)
            StartTransport();
    }

    public void CanUpgrade(bool value, int level)
    {
        // One arrow for 1+ affordable levels, two for 10+, three for 50+; the bool is not used.
        levelUpArrows[0].SetActive(level > 0);
        levelUpArrows[1].SetActive(level > 9);
        levelUpArrows[2].SetActive(level >= 50);
    }

    public void Upgrade(Properties properties)
    {
        // The stock waiting at the station is not part of a level, so it stays.
        double cash = this.properties.cash;
        this.properties = properties;
        this.properties.cash = cash;
        levelLabel.text = "Level\n" + "<size=2.7>" + properties.level.ToString() + "</size>";
    }

    public void SetCash(double cash)
    {
        properties.cash += cash;
        cashLabel.text = Utilities.ConvertCash(properties.cash);
    }

    /// <summary>
    /// A crate starts (true) or ends (false) loading at the station.
    /// </summary>
    public void Collect(bool collecting)
    {
        this.collecting += collecting ? 1 : -1;

        if (this.collecting < 0)
            this.collecting = 0;

        collectEffect.SetActive(this.collecting > 0);
    }

    /// <summary>
    /// The appoint button: one trip down and back. With a manager the lift keeps going by itself.
    /// </summary>
    public void StartTransport()
    {
        // Without a shaft a trip has no stop, and a managed lift would restart itself forever.
        if (!isIdle || mineShafts.Count == 0)
            return;

        isIdle = false;
        appointButton.Interactable(false);
        StartCoroutine(Transport());
    }

    private IEnumerator Transport()
    {
        double load = 0d;
        double taken = 0d;
        double capacity = 0d;

        // Top to bottom, taking what each shaft holds until the cabin is full; a full cabin skips
        // the deeper floors.
        for (int i = 0; i < mineShafts.Count; i++)
        {
            Vector3 stop = topPosition + Vector3.down * mineShaftOffset * (i + 1);

            while (cabin.position != stop)
            {
                cabin.position = Vector3.MoveTowards(cabin.position, stop, Time.deltaTime * properties.movementSpeed * elevatorBoost.movementSpeed);
                yield return null;
            }

            capacity = properties.load * elevatorBoost.loadExpansion;

            if (mineShafts[i].Property.cash <= 0d || load >= capacity)
                continue;

            // Loading takes the amount over the loading speed: 60 stock at 20/s is 3 s.
            taken = Math.Min(mineShafts[i].Property.cash, capacity - load);
            mineShafts[i].CrateAnimation(true);
            yield return new WaitForSeconds((float)(taken / (properties.loadingSpeed * elevatorBoost.loadingSpeed)));

            // Read again after the wait, as the miners may have brought more meanwhile.
            taken = Math.Min(mineShafts[i].Property.cash, capacity - load);
            mineShafts[i].SetCash(-taken);
            mineShafts[i].CrateAnimation(false);
            load += taken;
            loadLabel.text = Utilities.ConvertCash(load);

            if (load >= capacity)
                break;
        }

        while (cabin.position != topPosition)
        {
            cabin.position = Vector3.MoveTowards(cabin.position, topPosition, Time.deltaTime * properties.movementSpeed * elevatorBoost.movementSpeed);
            yield return null;
        }

        loadLabel.text = string.Empty;
        SetCash(load);

        // Checked on arrival, so a manager assigned during the trip keeps the lift going.
        if (profile != null)
        {
            StartCoroutine(Transport());
        }
        else
        {
            isIdle = true;
            appointButton.Interactable(true);
        }
    }
    #endregion

    #region Manager
    private void ActiveSkill()
    {
        // Skills with no case here leave the boosts neutral at the elevator.
        switch (profile.skill)
        {
            case Skill.MovementSpeed:
                elevatorBoost.movementSpeed = profile.effective;
                break;

            case Skill.LoadExpansion:
                elevatorBoost.loadExpansion = profile.effective;
                break;

            case Skill.LoadingSpeed:
                elevatorBoost.loadingSpeed = profile.effective;
                break;

            case Skill.UpgradeCost:
                elevatorBoost.upgradeCost = profile.effective;
                // A cheaper upgrade changes what can be afforded at once.
                _Controller.instance.CheckUpdateElevator();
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

        elevatorBoost.Refresh();

        if (profile.skill == Skill.UpgradeCost)
            _Controller.instance.CheckUpdateElevator();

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
        // A manager keeps the lift working without taps.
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

        elevatorBoost.Refresh();

        if (profile.skill == Skill.UpgradeCost)
            _Controller.instance.CheckUpdateElevator();

        // Cleared after the skill check above, which still needs the profile. A trip under way
        // ends at the top and the lift then waits for a tap.
        profile = null;

        timerLabel.text = string.Empty;
        managerNull.SetActive(true);
        boostButton.SetActive(false);
        targetManager.SetActive(false);
    }
    #endregion
}
