/*
 * Runs one mine shaft floor. It spawns miner objects, keeps the floor's cash, level and output
 * figures in a Properties value, and drives an assigned manager's timed skill. Properties must be
 * set before Initialize, which builds the miners and labels from it; Upgrade later swaps in new
 * figures and can add miners. A manager comes in through ManagerAssign. ManagerSkill then starts
 * ManagerBoosting, which applies the skill to the boost values, counts down its duration and hands
 * over to ManagerCooldown. Both timers tick once a second on the shared Profile object, which
 * other panels also read and change, and miners report back through IdleMiner.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class _MineShaft : MonoBehaviour
{
    /// <summary>
    /// Boost values that an active manager skill writes. Refresh restores the values held when no
    /// skill runs: 0 for upgradeCost and 1 for both speeds.
    /// </summary>
    [System.Serializable]
    public struct MineShaftBoost
    {
        /// <summary>
        /// Holds the profile's effective value while an UpgradeCost skill runs; the manager panels
        /// show that same value as a percent cut.
        /// </summary>
        public int upgradeCost;
        public int miningSpeed;
        public int walkingSpeed;
        //=============================================
        public void Refresh()
        {
            upgradeCost = 0;
            miningSpeed = 1;
            walkingSpeed = 1;
        }
    }
    //==================================================================================
    [System.Serializable]
    public struct Properties
    {
        /// <summary>
        /// Zero-based: Initialize shows floor 0 as "1".
        /// </summary>
        public int floor;
        public int level;
        public int miners;
        /// <summary>
        /// Cash piled at this shaft; SetCash adds to it and refreshes the label.
        /// </summary>
        public double cash;
        public double miningSpeed;
        public double workerCapacity;
        /// <summary>
        /// Computed by _System.GetMineShaftProperties from capacity, mining speed, walking speed
        /// and distance.
        /// </summary>
        public double totalExtraction;
        public float walkingSpeed;

    }
    //==================================================================================
    private int idleMiner;
    //==================================================================================
    private Profile profile;
    //==================================================================================
    private MineShaftBoost mineShaftBoost;
    private Properties properties;
    //==================================================================================
    private List<_Miner> minerList;
    //==================================================================================
    [SerializeField] private float minerOffset;
    //==================================================================================
    [SerializeField] private GUIButton levelButton;
    [SerializeField] private GUIButton managerButton;
    [SerializeField] private GUIButton appointButton;
    //==================================================================================
    [SerializeField] private GameObject boostAura;
    [SerializeField] private GameObject managerNull;
    [SerializeField] private GameObject minerPrefab;
    [SerializeField] private GameObject boostButton;
    [SerializeField] private GameObject targetManager;
    //==================================================================================
    [SerializeField] private Transform mineShaftGroup;
    [SerializeField] private Transform gatheringPoint;
    [SerializeField] private Transform exploitedPoint;
    //==================================================================================
    [SerializeField] private Animation crateAnimation;
    //==================================================================================
    [SerializeField] private SpriteRenderer skillSprite;
    //==================================================================================
    [SerializeField] private TMPro.TextMeshPro cashLabel;
    [SerializeField] private TMPro.TextMeshPro levelLabel;
    [SerializeField] private TMPro.TextMeshPro timerLabel;
    [SerializeField] private TMPro.TextMeshPro floorLabel;
    //==================================================================================
    [SerializeField] private GameObject[] levelUpArrows;
    //==================================================================================
    private Coroutine managerCooldown;
    /// <summary>
    /// Handles of the running timer coroutines, kept so ManagerUnassign can stop them.
    /// </summary>
    private Coroutine managerBoosting;
    //==================================================================================
    private WaitForSeconds waitForSeconds;
    //==================================================================================
    public MineShaftBoost Boosts
    {
        // Returns a copy of the struct, so readers see the current values but cannot change them
        // through this property.
        get { return mineShaftBoost; }
    }
    //==================================================================================
    public Vector3 GatheringPoint
    {
        get { return gatheringPoint.position; }
    }
    //==================================================================================
    public Vector3 ExploitedPoint
    {
        get { return exploitedPoint.position; }
    }
    //==================================================================================
    public Profile Profiles
    {
        get { return profile; }
        set { profile = value; }
    }
    //==================================================================================
    public Properties Property
    {
        // Returns a copy, so changes go through the setter as a whole Properties value. Initialize
        // reads miners, cash, floor and level from it, so the setter must run first.
        get { return properties; }
        set { properties = value; }
    }
    //==================================================================================
    public float Distance
    {
        // Only the x axis counts; any vertical offset between the two points is ignored, and the
        // value is negative if the exploited point lies to the left.
        get { return exploitedPoint.position.x - gatheringPoint.position.x; }
    }
    //==================================================================================
    public void Initialize()
    {
        // The list must exist before SetMiners, which appends starting at the list's current
        // count; an empty list here means all properties.miners miners are spawned.
        minerList = new List<_Miner>();
        SetMiners(properties.miners);
        //==================================================================
        cashLabel.text = Utilities.ConvertCash(properties.cash);
        floorLabel.text = (properties.floor + 1).ToString();
        // <size> is a TextMeshPro rich-text tag that draws the number at size 2.7 under the
        // "Level" line; Upgrade rebuilds the same string.
        levelLabel.text = "Level\n" + "<size=2.7>" + properties.level.ToString() + "</size>";
        //==================================================================
        levelButton.onClicked.AddListener(() =>
        {
            _Controller.instance.MineShaftPropertiesDisplay(this);
            Sound.instance.Play("Popup");
        });
        //==================================================================
        managerButton.onClicked.AddListener(() =>
        {
            _Manager.instance.ManagerPropertiesDisplay(this);
            Sound.instance.Play("Popup");
        });
        //==================================================================
        this.mineShaftBoost.Refresh();
        //==================================================================
        boostButton.SetActive(profile != null);
        // One instance is reused by both timer coroutines, so each loop pass waits one second
        // without allocating a new wait object.
        waitForSeconds = new WaitForSeconds(1.0f);
    }
    //==================================================================================
    private void ActiveSkill()
    {
        // Copies the profile's effective value into the one boost field its skill controls.
        // GetManagerProfile re-rolls LoadExpansion, MovementSpeed and LoadingSpeed away for mine
        // shaft managers, so it only hands out these three skills here; any other skill leaves the
        // boosts untouched.
        switch (profile.skill)
        {
            case Skill.MiningSpeed:
                mineShaftBoost.miningSpeed = profile.effective;
                break;
            //==============================================
            case Skill.WalkingSpeed:
                mineShaftBoost.walkingSpeed = profile.effective;
                break;
            //==============================================
            case Skill.UpgradeCost:
                mineShaftBoost.upgradeCost = profile.effective;
                // An upgrade-cost change alters prices, so the controller is asked to check this
                // shaft's upgrade state right away.
                _Controller.instance.CheckUpdateMineShaft();
                break;
        }
    }
    //==================================================================================
    public void ManagerSkill()
    {
        // Starts the skill now. The ready manager is counted off with ActiveManager(-1), matching
        // the +1 given when a cooldown ends or when an idle manager is assigned.
        boostButton.SetActive(false);
        _Manager.instance.ActiveManager(-1);
        // The duration restarts in full, and skillTime stamps the start so ManagerAssign can catch
        // up time spent offline.
        profile.maintainRemaining = profile.maintain;
        profile.skillTime = System.DateTime.Now.ToString();
        //==================
        ActiveSkill();
        //==================
        if (profile.skill == Skill.UpgradeCost)
            _Controller.instance.CheckUpdateMineShaft();
        //==================
        managerBoosting = StartCoroutine(ManagerBoosting());
        Sound.instance.Play("Boost");
    }
    //==================================================================================
    IEnumerator ManagerCooldown()
    {
        // Counts the cooldown down once per second on the shared profile while showing the time
        // left, then makes the manager ready again.
        boostAura.SetActive(false);
        //==================================================================================
        while(profile.cooldownRemaining > 0)
        {
            timerLabel.text = Utilities.ConvertTime(profile.cooldownRemaining);
            yield return waitForSeconds;

            // Other panels rewrite cooldownRemaining on this same Profile object, so it is checked
            // again after the wait; the decrement never takes it below zero.
            if(profile.cooldownRemaining > 0)
                profile.cooldownRemaining--;
        }
        //==================================================================================
        boostButton.SetActive(true);
        timerLabel.text = string.Empty;
        // Paired with the -1 in ManagerSkill: the manager counts as ready again.
        _Manager.instance.ActiveManager(1);
    }
    //==================================================================================
    IEnumerator ManagerBoosting()
    {
        // Runs the active phase: the aura is turned on and the duration is shown and counted down
        // each second, then the boosts are reset and the cooldown starts. With maintain 30 and
        // cooldown 60, the shaft is boosted for 30 ticks and then waits 60 ticks before the button
        // returns.
        boostAura.SetActive(true);
        //==================================================================================
        while (profile.maintainRemaining > 0)
        {
            timerLabel.text = Utilities.ConvertTime(profile.maintainRemaining);
            yield return waitForSeconds;

            // The counter lives on the shared profile, so it is checked again after the wait
            // before being decremented.
            if (profile.maintainRemaining > 0)
                profile.maintainRemaining--;
        }
        //==================================================================================
        mineShaftBoost.Refresh();
        //==================
        if (profile.skill == Skill.UpgradeCost)
            _Controller.instance.CheckUpdateMineShaft();
        //==================================================================================
        profile.cooldownRemaining = profile.cooldown;
        // The stamp marks the cooldown start; the offline catch-up in ManagerAssign and in the
        // panels measures from it.
        profile.skillTime = System.DateTime.Now.ToString();
        managerCooldown = StartCoroutine(ManagerCooldown());
    }
    //==================================================================================
    public void ManagerAssign()
    {
        // Shows the manager and picks the Spine skin by experience. It then catches both timers up
        // for the time passed since skillTime, resumes whichever phase is still running or marks
        // the manager ready, and finally starts the miners.
        targetManager.SetActive(true);
        managerNull.SetActive(false);
        //===================================================
        switch (profile.experience)
        {
            case Experience.Junior:
                targetManager.GetComponentInChildren<Spine.Unity.SkeletonAnimator>().skeleton.SetSkin("manager3");
                break;
            //=================================================
            case Experience.Senior:
                targetManager.GetComponentInChildren<Spine.Unity.SkeletonAnimator>().skeleton.SetSkin("manager2");
                break;
            //=================================================
            case Experience.Executive:
                targetManager.GetComponentInChildren<Spine.Unity.SkeletonAnimator>().skeleton.SetSkin("manager1");
                break;
        }
        //===================================================
        targetManager.GetComponentInChildren<Spine.Unity.SkeletonAnimator>().skeleton.SetToSetupPose();
        skillSprite.sprite = _Manager.instance.GetSkillSprite(profile.skill, true);
        //===================================================
        if (profile.skillTime != string.Empty)
        {
            // An empty stamp skips the catch-up and keeps both counters as stored.
            int offlineTime = Utilities.GetOfflineTime(profile.skillTime);
            //===============================================
            if(profile.cooldownRemaining > 0)
            {
                // skillTime marks the cooldown start here, so what remains is the full cooldown
                // less the time passed. A cooldown of 60 with 45 s away gives 15, and 70 s away
                // clamps to 0.
                profile.cooldownRemaining = profile.cooldown - offlineTime;

                if (profile.cooldownRemaining < 0)
                    profile.cooldownRemaining = 0;
            }
            //===============================================
            if(profile.maintainRemaining > 0)
            {
                // The same catch-up for the duration, measured from the skill start. With maintain
                // 30, cooldown 60 and 50 s away, the result is -20, so the branch below leaves 40
                // s of cooldown.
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
        //=======================================================================
        if(profile.cooldownRemaining > 0)
            managerCooldown = StartCoroutine(ManagerCooldown());
        //=======================================================================
        else if(profile.maintainRemaining > 0)
        {
            // The boosts were reset in Initialize, so the skill is reapplied before the rest of
            // its duration runs. Cooldown is tested first, so at most one timer starts.
            ActiveSkill();
            managerBoosting = StartCoroutine(ManagerBoosting());
        }
        //=======================================================================
        if (profile.cooldownRemaining == 0 && profile.maintainRemaining == 0)
            _Manager.instance.ActiveManager(1);

        // Ready only when neither timer is running; otherwise ManagerCooldown shows the button
        // when it finishes.
        boostButton.SetActive(profile.cooldownRemaining == 0 && profile.maintainRemaining == 0);
        // With a manager present, the miners are set working right away; SetCash restarts idle
        // ones later.
        StartMining();
    }
    //==================================================================================
    public void ManagerUnassign()
    {
        // Stops both timers before profile is cleared, since they read profile every second and
        // would fail on null.
        boostAura.SetActive(false);
        //============================================
        if (managerCooldown != null)
            StopCoroutine(managerCooldown);

        if (managerBoosting != null)
            StopCoroutine(managerBoosting);
        //=============================================
        if(profile.cooldownRemaining == 0 && profile.maintainRemaining == 0)
            _Manager.instance.ActiveManager(-1);
        // A ready manager was counted with +1 on assign, so the check above takes it off the
        // count. Unassigning during a boost ends the boost at once and starts the full cooldown,
        // stamped now, so the profile carries that cooldown to be caught up when it is assigned
        // again.
        if(profile.maintainRemaining > 0 && profile.cooldownRemaining == 0)
        {
            profile.cooldownRemaining = profile.cooldown;
            profile.skillTime = System.DateTime.Now.ToString();
            profile.maintainRemaining = 0;
        }
        //=============================================
        mineShaftBoost.Refresh();

        if (profile.skill == Skill.UpgradeCost)
            _Controller.instance.CheckUpdateMineShaft();

        // Cleared last, after the skill checks above that still read it; Initialize and SetCash
        // treat null as no manager.
        profile = null;
        //=============================================
        timerLabel.text = string.Empty;
        managerNull.SetActive(true);
        boostButton.SetActive(false);
        targetManager.SetActive(false);
    }
    //==================================================================================
    public void Upgrade(Properties properties)
    {
        // Takes level, speeds, capacity and output from freshly computed properties, but keeps
        // this shaft's floor, cash and walking speed.
        this.properties.level = properties.level;
        this.properties.miningSpeed = properties.miningSpeed;
        this.properties.workerCapacity = properties.workerCapacity;
        this.properties.totalExtraction = properties.totalExtraction;
        //==================================================================================
        if(properties.miners > this.properties.miners)
            SetMiners(properties.miners);

        // Miners are only ever added: a smaller count updates the number without calling
        // SetMiners, and the existing miner objects stay.
        this.properties.miners = properties.miners;
        levelLabel.text = "Level\n" + "<size=2.7>" + properties.level.ToString() + "</size>";
    }
    //==================================================================================
    void SetMiners(int miners)
    {
        // Spawns miners from the current list count up to miners, so a count at or below the list
        // size does nothing. Miner i stands i * minerOffset to the right of the gathering point;
        // for example, an offset of 0.8 puts miner 3 at 2.4 units.
        GameObject createdMiner = null;
        Vector3 minerPosition = Vector3.zero;
        //==================================================================================
        for (int i = minerList.Count; i < miners; i++)
        {
            minerPosition = gatheringPoint.position + Vector3.right * i * minerOffset;
            createdMiner = Instantiate(minerPrefab, minerPosition, Quaternion.identity);
            minerList.Add(createdMiner.GetComponent<_Miner>());
            createdMiner.transform.parent = mineShaftGroup;
            // Initialize runs after Add, so minerList[i] is the miner just created; each new miner
            // starts out counted as idle.
            minerList[i].Initialize(this);
            IdleMiner();
        }
    }
    //==================================================================================
    public void CanUpgrade(bool value, int level)
    {
        // Shows one, two or three arrows by level: above 0, from 10, and from 50. For example, 12
        // lights the first two.
        levelUpArrows[0].SetActive(level > 0);
        levelUpArrows[1].SetActive(level > 9);
        levelUpArrows[2].SetActive(level >= 50);
    }
    //==================================================================================
    public void SetCash(double cash)
    {
        // The amount is added, so a negative amount takes cash away. Only a positive deposit with
        // a manager present restarts miners that have gone idle.
        properties.cash += cash;
        cashLabel.text = Utilities.ConvertCash(properties.cash);
        //==================================================================================
        if(cash > 0 && profile != null)
        {
            if (idleMiner > 0)
                StartMining();
        }
    }
    //==================================================================================
    public void IdleMiner()
    {
        // Counts miners reporting idle. Once the count equals the miner total, every miner is
        // waiting and the appoint button is enabled; StartMining resets the count.
        idleMiner++;

        if (idleMiner == minerList.Count)
            appointButton.Interactable(true);
    }
    //==================================================================================
    public void StartMining()
    {
        // Every idle miner is restarted below, so the counter starts over from zero and the
        // appoint button is locked.
        idleMiner = 0;
        appointButton.Interactable(false);
        //==================================================================================
        for (int i = 0; i < minerList.Count; i++)
            if (minerList[i].IsIdle)
                minerList[i].StartMining();
    }
    //==================================================================================
    public void CrateAnimation(bool value)
    {
        // PlayQueued waits for the current clip to end before playing the chosen one, so the pour
        // and empty clips follow each other instead of cutting in.
        crateAnimation.PlayQueued(value ? "Crate Pour" : "Crate Null");
    }
}
