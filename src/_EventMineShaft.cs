/*
 * Runs one mine shaft floor of the event: it spawns miners, shows cash, level and floor, and
 * drives an optional manager whose timed skill boosts the shaft. Property and Profiles are set
 * first, then Initialize runs, and ManagerAssign resumes the manager's timers after correcting
 * them for time spent away. ManagerSkill starts the boost coroutine. When the boost ends, it
 * resets the boosts and hands over to the cooldown coroutine, which shows the boost button again.
 * Miners report back through IdleMiner, and SetCash or StartMining sends the idle ones out again.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using TMPro;
using Spine.Unity;
using UnityEngine.UI;

public class _EventMineShaft : MonoBehaviour
{
    /// <summary>
    /// Boost values in force while a skill runs. Refresh sets the neutral values: 1 for both speeds
    /// and 0 for the cost discount. ActiveSkill then overwrites one of them with the profile's
    /// effective value.
    /// </summary>
    [System.Serializable]
    public struct MineShaftBoost
    {
        // UPGRADE DISCOUNT
        public int upgradeCost;
        // MINING SPEED
        public int miningSpeed;
        // WALKING SPEED
        public int walkingSpeed;

        public void Refresh()
        {
            upgradeCost = 0;

            miningSpeed = 1;
            walkingSpeed = 1;
        }
    }

    [System.Serializable]
    public struct Properties
    {
        public int floor;
        public int level;
        public int miners;

        public double cash;
        // MINING SPEED
        public double miningSpeed;
        // WORKER CAPACITY
        public double workerCapacity;
        // TOTAL EXTRACTION PER SECOND
        public double totalExtraction;
        // WALKING SPEED
        public float walkingSpeed;
    }

    #region References
    // Private references.
    private int idleMiner;

    private Profile profile;
    private Properties properties;

    /// <summary>
    /// Handles of the running timer coroutines, kept so that ManagerUnassign can stop whichever one
    /// is active.
    /// </summary>
    private Coroutine managerCooldown;
    private Coroutine managerBoosting;

    private List<_EventMiner> minerList;
    private MineShaftBoost mineShaftBoost;

    /// <summary>
    /// One cached one-second wait shared by both timers. It is created in Initialize, so the timers
    /// tick once per second only after that call.
    /// </summary>
    private WaitForSeconds waitForSeconds;
    #endregion

    #region Settings
    // Serializable settings.
    [SerializeField]
    private float minerOffset;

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
    private GameObject minerPrefab;
    [SerializeField]
    private GameObject boostButton;
    [SerializeField]
    private GameObject targetManager;

    [SerializeField]
    private Transform mineShaftGroup;
    [SerializeField]
    private Transform gatheringPoint;
    [SerializeField]
    private Transform exploitedPoint;

    [SerializeField]
    private Animation crateAnimation;
    [SerializeField]
    private SpriteRenderer skillSprite;

    [SerializeField]
    private TextMeshPro cashLabel;
    [SerializeField]
    private TextMeshPro levelLabel;
    [SerializeField]
    private TextMeshPro timerLabel;
    [SerializeField]
    private TextMeshPro floorLabel;

    [SerializeField]
    private GameObject[] levelUpArrows;
    #endregion

    #region Constructors
    #endregion

    #region GetSet
    /// <summary>
    /// Returns a copy of the struct, so callers cannot change the live boosts through it.
    /// </summary>
    public MineShaftBoost Boosts
    {
        get { return mineShaftBoost; }
    }

    // Returns the position of the gathering point.
    public Vector3 GatheringPoint
    {
        get { return gatheringPoint.position; }
    }

    // Returns the position of the exploited point.
    public Vector3 ExploitedPoint
    {
        get { return exploitedPoint.position; }
    }

    public Profile Profiles
    {
        get { return profile; }
        set { profile = value; }
    }

    public Properties Property
    {
        get { return properties; }
        set { properties = value; }
    }

    public float Distance
    {
        get { return exploitedPoint.position.x - gatheringPoint.position.x; }
    }
    #endregion

    #region Callbacks
    /// <summary>
    /// minerList must exist before SetMiners appends to it. The boost button depends on a profile
    /// already being set.
    /// </summary>
    public void Initialize()
    {
        minerList = new List<_EventMiner>();
        SetMiners(properties.miners);

        cashLabel.text = Utilities.ConvertCash(properties.cash);
        // Floor is zero-based, so floor 0 shows as "1".
        floorLabel.text = (properties.floor + 1).ToString();
        levelLabel.text = "Level\n" + "<size=2.7>" + properties.level.ToString() + "</size>";

        levelButton.onClicked.AddListener(() =>
        {
            _Events.instance.MineShaftPropertiesDisplay(this);
            Sound.instance.Play("Popup");
        });
        managerButton.onClicked.AddListener(() =>
        {
            _EventManager.instance.ManagerPropertiesDisplay(this);
            Sound.instance.Play("Popup");
        });

        mineShaftBoost.Refresh();

        boostButton.SetActive(!(profile == null));

        waitForSeconds = new WaitForSeconds(1f);
    }

    /// <summary>
    /// Copies the profile's effective value into the one boost field its skill covers. Any other
    /// skill leaves the boosts unchanged. Only the upgrade-cost case rechecks upgrades here.
    /// </summary>
    private void ActiveSkill()
    {
        switch (profile.skill)
        {
            case Skill.MiningSpeed:
                mineShaftBoost.miningSpeed = profile.effective;
                break;
            case Skill.WalkingSpeed:
                mineShaftBoost.walkingSpeed = profile.effective;
                break;
            case Skill.UpgradeCost:
                mineShaftBoost.upgradeCost = profile.effective;
                _Events.instance.CheckUpdateMineShaft();
                break;
        }

    }

    public void ManagerSkill()
    {
        boostButton.SetActive(false);
        // In this class, _EventManager.ActiveManager gets +1 when a skill becomes ready and -1
        // when it stops being ready. Here the skill leaves the ready state.
        _EventManager.instance.ActiveManager(-1);

        // The stamp lets ManagerAssign subtract time spent away later.
        profile.maintainRemaining = profile.maintain;
        profile.skillTime = System.DateTime.Now.ToString();

        ActiveSkill();

        // Mining speed also triggers an upgrade recheck after ActiveSkill. Walking speed triggers
        // none.
        if (profile.skill == Skill.MiningSpeed)
        {
            _Events.instance.CheckUpdateMineShaft();
        }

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

            // The value is public through Profiles and may drop during the wait, so it is
            // decremented only while still positive.
            if (profile.cooldownRemaining > 0)
            {
                profile.cooldownRemaining--;
            }
        }

        boostButton.SetActive(true);
        timerLabel.text = string.Empty;
        _EventManager.instance.ActiveManager(1);

    }

    /// <summary>
    /// At zero the boosts go neutral, the full cooldown is loaded with a fresh stamp, and the
    /// cooldown coroutine takes over. Each use therefore runs boost, then cooldown.
    /// </summary>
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

        mineShaftBoost.Refresh();
        
        if (profile.skill == Skill.UpgradeCost)
        {
            _Events.instance.CheckUpdateMineShaft();
        }

        profile.cooldownRemaining = profile.cooldown;
        profile.skillTime = System.DateTime.Now.ToString();

        managerCooldown = StartCoroutine(ManagerCooldown());
    }
    
    /// <summary>
    /// Sets the manager's skin by experience, then resumes its timers from the stored stamp. A
    /// running cooldown takes precedence over a running skill. The manager counts as ready, and the
    /// boost button shows, only when both counters are zero.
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
            int offlineTime = Utilities.GetOfflineTime(profile.skillTime);

            if (profile.cooldownRemaining > 0)
            {
                // Example: a cooldown of 600 with 250 seconds away leaves 350. With 700 away the
                // result is -100, clamped to 0.
                profile.cooldownRemaining = profile.cooldown - offlineTime;

                if (profile.cooldownRemaining < 0)
                {
                    profile.cooldownRemaining = 0;
                }
            }

            if (profile.maintainRemaining > 0)
            {
                // Example: duration 300, cooldown 600 and 420 seconds away give -120. The cooldown
                // left is then 600 - 120 = 480, and the stamp moves 120 seconds back.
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
            // Boosts were reset in Initialize, so a skill that is still running must reapply its
            // value.
            ActiveSkill();
            managerBoosting = StartCoroutine(ManagerBoosting());
        }

        if (profile.cooldownRemaining == 0 && profile.maintainRemaining == 0)
        {
            _EventManager.instance.ActiveManager(1);
        }

        boostButton.SetActive(profile.cooldownRemaining == 0 && profile.maintainRemaining == 0);

        StartMining();
    }

    /// <summary>
    /// Both timers stop before the profile is cleared. A manager removed while ready also leaves
    /// the ready count.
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

        mineShaftBoost.Refresh();

        if (profile.skill == Skill.UpgradeCost)
        {
            _Events.instance.CheckUpdateMineShaft();
        }

        profile = null;
        timerLabel.text = string.Empty;

        managerNull.SetActive(true);
        boostButton.SetActive(false);
        targetManager.SetActive(false);
    }

    /// <summary>
    /// Copies only the level and rate figures; cash and floor stay as they are. Miners are only
    /// ever added, never removed.
    /// </summary>
    public void Upgrade(Properties properties)
    {
        this.properties.level = properties.level;

        this.properties.miningSpeed = properties.miningSpeed;
        this.properties.workerCapacity = properties.workerCapacity;
        this.properties.totalExtraction = properties.totalExtraction;

        // SetMiners starts from minerList.Count, so going from 3 miners to 5 spawns only indices 3
        // and 4.
        if (properties.miners > this.properties.miners)
        {
            SetMiners(properties.miners);
        }

        this.properties.miners = properties.miners;

        levelLabel.text = "Level\n" + "<size=2.7>" + properties.level.ToString() + "</size>";
    }

    /// <summary>
    /// Each miner i sits i times minerOffset right of the gathering point. With an offset of 1.5,
    /// miner 2 is 3 units right.
    /// </summary>
    private void SetMiners(int miners)
    {
        GameObject miner = null;

        Vector3 newPosition = Vector3.zero;

        for (int i = minerList.Count; i < miners; i++)
        {
            newPosition = gatheringPoint.position + (Vector3.right * i * minerOffset);
            miner = Instantiate(minerPrefab, newPosition, Quaternion.identity);

            minerList.Add(miner.GetComponent<_EventMiner>());

            miner.transform.parent = mineShaftGroup;
            // minerList[i] is the miner just added, because the loop starts at the old Count.
            minerList[i].Initialize(this);
            IdleMiner();
        }
    }

    /// <summary>
    /// 1 to 9 lights one arrow, 10 to 49 two arrows, and 50 or more three. 0 or less lights none.
    /// </summary>
    public void CanUpgrade(bool value, int level)
    {
        // Set Level Up Arrows.
        levelUpArrows[0].SetActive(level > 0);
        levelUpArrows[1].SetActive(level > 9);
        levelUpArrows[2].SetActive(level >= 50);
    }

    /// <summary>
    /// The amount may be negative. Only a positive amount, with a manager present and a miner idle,
    /// restarts mining.
    /// </summary>
    public void SetCash(double cash)
    {
        properties.cash += cash;
        cashLabel.text = Utilities.ConvertCash(properties.cash);

        if (cash > 0 && profile != null && idleMiner > 0)
        {
            StartMining();
        }
    }

    /// <summary>
    /// Counts miners reported idle since the last StartMining. When the count matches the list
    /// size, every miner is idle.
    /// </summary>
    public void IdleMiner()
    {
        idleMiner++;

        if (idleMiner == minerList.Count)
        {
            appointButton.Interactable(true);
        }
    }

    /// <summary>
    /// The idle count resets before dispatch. Only miners whose IsIdle is true are started.
    /// </summary>
    public void StartMining()
    {
        idleMiner = 0;
        appointButton.Interactable(false);

        for (int i = 0; i < minerList.Count; i++)
        {
            if (minerList[i].IsIdle)
            {
                minerList[i].StartMining();
            }
        }
    }

    public void CrateAnimation(bool value)
    {
        // PlayQueued waits for the current clip, so pour and empty clips play in call order.
        crateAnimation.PlayQueued(value ? "Crate Pour" : "Crate Null");
    }
    #endregion
}
