using System;
using System.Collections;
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
    private bool isIdle = true;
    private Profile profile = null;
    private Properties properties;
    private ElevatorBoost elevatorBoost;
    private List<MineShaft> mineShafts;
    private float mineShaftOffset;
    private Vector3 topPosition;
    private Transform cabinTransform;
    private Coroutine managerCooldown = null;
    private Coroutine managerBoosting = null;
    private WaitForSeconds waitForSeconds;

    [SerializeField] private GameObject[] levelUpArrows = null;
    [SerializeField] private GameObject[] managers = null;
    [SerializeField] private GUIButton levelButton = null;
    [SerializeField] private GUIButton managerButton = null;
    [SerializeField] private GUIButton appointButton = null;
    [SerializeField] private GameObject boostAura = null;
    [SerializeField] private GameObject managerNull = null;
    [SerializeField] private GameObject boostButton = null;
    [SerializeField] private GameObject targetManager = null;
    [SerializeField] private Cabin cabin = null;
    [SerializeField] private SpriteRenderer cable = null;
    [SerializeField] private SpriteRenderer skillSprite = null;
    [SerializeField] private TextMeshPro cashLabel = null;
    [SerializeField] private TextMeshPro levelLabel = null;
    [SerializeField] private TextMeshPro timerLabel = null;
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
        waitForSeconds = new WaitForSeconds(1.0f);
        cabinTransform = cabin.transform;
        // The cabin's place in the scene is the top station, where every trip starts and ends.
        topPosition = cabinTransform.position;
        SetCable(mineShafts.Count);
        boostButton.SetActive(profile != null);
        cashLabel.text = Utilities.ConvertCash(properties.cash);
        levelLabel.text = "Level\n" + "<size=2.7>" + properties.level.ToString() + "</size>";
        // Wired here like the level and manager buttons, so a tap on the cabin needs no Inspector
        // entry.
        appointButton.onClicked.AddListener(StartTransport);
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

    /// <summary>
    /// A new shaft at floorIndex: the cable reaches one offset further, and the longer trip's
    /// totalTransportation comes from the caller. The cabin visits the new floor from its next trip
    /// on, as it walks the live MineShafts list.
    /// </summary>
    public void UpdateCable(int floorIndex, float mineShaftOffset, double totalTransportation)
    {
        this.mineShaftOffset = mineShaftOffset;
        properties.totalTransportation = totalTransportation;
        SetCable(floorIndex + 1);
    }

    private void SetCable(int floors)
    {
        Vector2 size = cable.size;
        size.y = mineShaftOffset * floors;
        cable.size = size;
    }

    /// <summary>Stock at the top station; the transporters take it away with a negative value.</summary>
    public void SetCash(double cash)
    {
        properties.cash += cash;
        cashLabel.text = Utilities.ConvertCash(properties.cash);
    }

    #region Transport
    public void StartTransport()
    {
        // A trip under way already loops or rests by itself; a second one would run beside it.
        if (!isIdle)
            return;

        isIdle = false;
        appointButton.Interactable(false);
        StartCoroutine(Transport());
    }

    /// <summary>
    /// One trip: down the cable past each shaft until the cabin is full, back up, unload. It
    /// restarts itself while a manager is assigned, as Miner.Mining does.
    /// </summary>
    private IEnumerator Transport()
    {
        double load = 0;
        // Capacity and loading speed follow the assistant skin, as the elevator popup shows them.
        float skinEffective = Collectible.instance.GetSkinEffective(Collectible.SkinTYPE.Assistant);
        double capacity = properties.load * elevatorBoost.loadExpansion * skinEffective;

        // With no shaft the trip has no leg to walk, and a managed cabin would loop within one
        // frame.
        if (mineShafts.Count == 0)
            yield return null;

        for (int i = 0; i < mineShafts.Count && load < capacity; i++)
        {
            // The stops follow the cable, one mineShaftOffset a floor below the top station.
            Vector3 stop = topPosition + Vector3.down * (mineShaftOffset * (i + 1));
            while (cabinTransform.position != stop)
            {
                cabinTransform.position = Vector3.MoveTowards(cabinTransform.position, stop, Time.deltaTime * properties.movementSpeed * elevatorBoost.movementSpeed);
                yield return null;
            }

            MineShaft mineShaft = mineShafts[i];
            if (mineShaft.Property.cash <= 0)
                continue;

            mineShaft.CrateAnimation(true);
            double amount = Math.Min(capacity - load, mineShaft.Property.cash);
            yield return new WaitForSeconds((float)(amount / (properties.loadingSpeed * elevatorBoost.loadingSpeed * skinEffective)));

            // Read again after the wait: the miners may have paid in meanwhile, and only what is
            // there now can be taken.
            amount = Math.Min(capacity - load, mineShaft.Property.cash);
            mineShaft.SetCash(-amount);
            load += amount;

            if (mineShaft.Property.cash <= 0)
                mineShaft.CrateAnimation(false);
        }

        while (cabinTransform.position != topPosition)
        {
            cabinTransform.position = Vector3.MoveTowards(cabinTransform.position, topPosition, Time.deltaTime * properties.movementSpeed * elevatorBoost.movementSpeed);
            yield return null;
        }

        // Unloading takes no time: a trip counts one loading (GetTotalPerformance loop 1).
        if (load > 0)
            SetCash(load);

        if (profile == null)
        {
            isIdle = true;
            appointButton.Interactable(true);
        }
        else
        {
            StartCoroutine(Transport());
        }
    }
    #endregion

    #region Manager Methods
    private void ActiveSkill()
    {
        switch (profile.skill)
        {
            case Skill.LoadingSpeed:
                elevatorBoost.loadingSpeed = profile.effective;
                break;
            case Skill.MovementSpeed:
                elevatorBoost.movementSpeed = profile.effective;
                break;
            case Skill.LoadExpansion:
                elevatorBoost.loadExpansion = profile.effective;
                break;
            case Skill.MovementSpeedAndLoadingSpeed:
                elevatorBoost.movementSpeed = profile.effective;
                elevatorBoost.loadingSpeed = profile.effective;
                break;
            case Skill.UpgradeCost:
                elevatorBoost.upgradeCost = profile.effective;
                Controller.instance.CheckUpdateElevator();
                break;
            case Skill.MultiplyTotalTransportation:
                profile.effective = Manager.instance.GetSuperManagerEffective(profile.skill);
                // Load, loading and movement scaled alike scale the cash a second by the same
                // factor.
                elevatorBoost.loadExpansion = profile.effective;
                elevatorBoost.loadingSpeed = profile.effective;
                elevatorBoost.movementSpeed = profile.effective;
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
                // Each second of the skill puts effective times a second's transport into the
                // top station's stock.
                if (profile.skill == Skill.InstantCashToElevatorPerSeconds)
                {
                    SetCash(properties.totalTransportation * profile.effective);
                }
            }
        }
        elevatorBoost.Refresh();
        if (profile.skill == Skill.UpgradeCost)
        {
            Controller.instance.CheckUpdateElevator();
        }
        profile.cooldownRemaining = profile.cooldown;
        profile.skillTime = DateTime.Now.ToString();
        managerCooldown = StartCoroutine(ManagerCooldown());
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
    /// A trip under way ends at the top station and the cabin rests there.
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
        elevatorBoost.Refresh();
        if (profile.skill == Skill.UpgradeCost)
        {
            Controller.instance.CheckUpdateElevator();
        }
        // Cleared last because the steps above still read the profile.
        profile = null;
        timerLabel.text = string.Empty;
        managerNull.SetActive(true);
        boostButton.SetActive(false);
        targetManager.SetActive(false);
    }
    #endregion
}
