using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Spine.Unity;

/// <summary>
/// The event mine's elevator: its cabin goes down the shafts, takes their stock up to the top
/// station, where the event warehouse's transporters take it. It owns the station's cash and
/// level labels, and the assigned manager's boost and cooldown timers.
/// </summary>
public class _EventElevator : MonoBehaviour
{
    public static _EventElevator instance = null;

    #region Structs
    /// <summary>Saved with the event, so the stock waiting at the top survives a restart.</summary>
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
        // UPGRADE DISCOUNT
        public int upgradeCost;
        // MULTIPLIERS
        public int movementSpeed;
        public int loadExpansion;
        public int loadingSpeed;

        /// <summary>
        /// The no-boost state: the multipliers go back to 1 and the cost discount to 0.
        /// </summary>
        public void Refresh()
        {
            upgradeCost = 0;
            movementSpeed = 1;
            loadExpansion = 1;
            loadingSpeed = 1;
        }
    }
    #endregion

    #region References
    // Private references.
    private bool isIdle = true;
    private float mineShaftOffset;

    private Profile profile = null;
    private Properties properties;
    private ElevatorBoost elevatorBoost;
    private List<_EventMineShaft> mineShafts;

    private Coroutine managerCooldown;
    private Coroutine managerBoosting;

    private Vector3 topPoint;
    private WaitForSeconds waitForSeconds;
    #endregion

    #region Settings
    // Serializable settings.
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
    private Transform cabin;
    [SerializeField]
    private Transform cable;

    [SerializeField]
    private SpriteRenderer skillSprite;

    [SerializeField]
    private TextMeshPro cashLabel;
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

    public ElevatorBoost Boosts
    {
        get { return elevatorBoost; }
    }

    public Profile Profiles
    {
        get { return profile; }
        set { profile = value; }
    }

    /// <summary>
    /// The event's own list of shafts, so shafts unlocked later are served without being handed
    /// over again.
    /// </summary>
    public List<_EventMineShaft> MineShafts
    {
        get { return mineShafts; }
        set { mineShafts = value; }
    }
    #endregion

    #region Callbacks
    private void Awake()
    {
        instance = this;
        // The cabin's place in the scene is the top station it always comes back to.
        topPoint = cabin.position;
    }

    public void Initialize(float mineShaftOffset)
    {
        this.mineShaftOffset = mineShaftOffset;

        cashLabel.text = Utilities.ConvertCash(properties.cash);
        levelLabel.text = "Level\n" + "<size=2.7>" + properties.level.ToString() + "</size>";

        levelButton.onClicked.AddListener(() =>
        {
            _Events.instance.ElevatorPropertiesDisplay();
            Sound.instance.Play("Popup");
        });
        managerButton.onClicked.AddListener(() =>
        {
            _EventManager.instance.ManagerPropertiesDisplay(this);
            Sound.instance.Play("Popup");
        });

        elevatorBoost.Refresh();

        // Shown only with a manager; ManagerAssign sets it again from the manager's timers.
        boostButton.SetActive(!(profile == null));

        waitForSeconds = new WaitForSeconds(1f);
        CableDisplay();
    }

    /// <summary>
    /// A new shaft makes the trip longer: the caller works out the new transport rate for the
    /// whole depth, and the cable is drawn down to the deepest shaft.
    /// </summary>
    public void UpdateCable(double totalTransportation)
    {
        properties.totalTransportation = totalTransportation;
        CableDisplay();
    }

    private void CableDisplay()
    {
        // One offset per shaft, e.g. 4 shafts with an offset of 3 give a cable 12 long.
        cable.localScale = new Vector3(cable.localScale.x, mineShaftOffset * mineShafts.Count, cable.localScale.z);
    }

    /// <summary>
    /// Applies the manager's effect. Only MovementSpeed, LoadExpansion, LoadingSpeed and
    /// UpgradeCost change anything here.
    /// </summary>
    private void ActiveSkill()
    {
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
                // A discount changes what upgrades cost, so the upgrade state is checked again.
                _Events.instance.CheckUpdateElevator();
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

        elevatorBoost.Refresh();

        if (profile.skill == Skill.UpgradeCost)
        {
            _Events.instance.CheckUpdateElevator();
        }

        // The cooldown's stamp is what the next load measures offline time from.
        profile.cooldownRemaining = profile.cooldown;
        profile.skillTime = System.DateTime.Now.ToString();

        managerCooldown = StartCoroutine(ManagerCooldown());
    }

    /// <summary>
    /// Shows the manager and starts the cabin. Offline time is taken off the timer that was
    /// running, then either the cooldown or the boost resumes, as on a shaft.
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
    /// unassigning cannot skip it. A trip under way is finished, then the cabin rests.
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

        elevatorBoost.Refresh();

        if (profile.skill == Skill.UpgradeCost)
        {
            _Events.instance.CheckUpdateElevator();
        }

        // The Profile keeps its timers for the next assignment.
        profile = null;
        timerLabel.text = string.Empty;

        managerNull.SetActive(true);
        boostButton.SetActive(false);
        targetManager.SetActive(false);
    }

    /// <summary>
    /// The stats of the new level. The stock at the top is kept, since new properties come with
    /// none.
    /// </summary>
    public void Upgrade(Properties properties)
    {
        this.properties.level = properties.level;
        this.properties.load = properties.load;
        this.properties.loadingSpeed = properties.loadingSpeed;
        this.properties.movementSpeed = properties.movementSpeed;
        this.properties.totalTransportation = properties.totalTransportation;

        levelLabel.text = "Level\n" + "<size=2.7>" + properties.level.ToString() + "</size>";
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
    /// Adds a delta to the stock at the top: trips bring it, transporters take it away.
    /// </summary>
    public void SetCash(double cash)
    {
        properties.cash += cash;
        cashLabel.text = Utilities.ConvertCash(properties.cash);
    }

    /// <summary>
    /// The appoint button, and a manager's start: one trip, or trips without end while a manager
    /// works here.
    /// </summary>
    public void StartTransport()
    {
        if (!isIdle)
            return;

        isIdle = false;
        appointButton.Interactable(false);
        StartCoroutine(Transport());
    }

    /// <summary>
    /// Down from the top, shaft by shaft, until the cabin is full or the deepest shaft is reached,
    /// then back up. Per trip this takes load / loadingSpeed plus twice the depth over the speed,
    /// the same as the transport rate the system works out.
    /// </summary>
    private IEnumerator Transport()
    {
        double load = 0;
        double capacity = properties.load * elevatorBoost.loadExpansion;

        for (int i = 0; i < mineShafts.Count && load < capacity; i++)
        {
            Vector3 stop = new Vector3(topPoint.x, mineShafts[i].transform.position.y, topPoint.z);

            while (cabin.position != stop)
            {
                cabin.position = Vector3.MoveTowards(cabin.position, stop, Time.deltaTime * properties.movementSpeed * elevatorBoost.movementSpeed);
                yield return null;
            }

            double taken = Math.Min(mineShafts[i].Property.cash, capacity - load);

            if (taken > 0)
            {
                mineShafts[i].CrateAnimation(true);
                yield return new WaitForSeconds((float)(taken / (properties.loadingSpeed * elevatorBoost.loadingSpeed)));
                // Miners only add to a shaft's stock meanwhile, so what was counted is still there.
                mineShafts[i].SetCash(-taken);
                mineShafts[i].CrateAnimation(false);
                load += taken;
            }
        }

        while (cabin.position != topPoint)
        {
            cabin.position = Vector3.MoveTowards(cabin.position, topPoint, Time.deltaTime * properties.movementSpeed * elevatorBoost.movementSpeed);
            yield return null;
        }

        SetCash(load);

        // One frame at the top, so that with no shaft yet a manager's loop still yields.
        yield return null;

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
}
