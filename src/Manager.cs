/*
 * Runs the manager screens of an idle game as a singleton. It hires, seats, unseats, sells and
 * re-rolls manager profiles for the mine shafts, the elevator and the warehouse, levels up super
 * manager cards, lists every post in an overview with an activate-all action, and merges three
 * same-rank profiles into one of the next rank. The `profiles` list is the shared record that
 * hiring, selling, resetting and merging all edit. The display flags and `targetMineShaft` set by
 * a `ManagerPropertyDisplay` overload decide where `HireManager` and `Assign` act, so one of those
 * overloads must run first, and `CloseManagerPopup` clears them. A merge runs `MergeDisplay`, then
 * `ButtonMaterialItem` three times, then `ButtonMerge`, which drives the `ActionMerge` coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using TMPro;

public class Manager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so the most recently woken Manager is the one other code reaches.
    /// </summary>
    public static Manager instance = null;

    /// <summary>
    /// Widgets of the sell confirmation popup; SellConfirm picks the border sprite and the
    /// experience label colour from the profile's rank.
    /// </summary>
    [System.Serializable] public struct Confirm
    {
        public Text price;
        public Text duration;
        public Text effective;
        public Text experience;

        public Image skillIcon;
        public Image managerImage;
        public Image managerAvatar;
        public Sprite juniorManagerBorder;
        public Sprite seniorManagerBorder;
        public Sprite executiveManagerBorder;
        public Sprite superManagerBorder;

        public Color juniorExperienceLabel;
        public Color seniorExperienceLabel;
        public Color executiveExperienceLabel;
        public Color superExperienceLabel;
    }
    /// <summary>
    /// One entry per skill and super flag pair; GetSkillSprite matches both fields and returns the
    /// enabled or disabled sprite.
    /// </summary>
    [System.Serializable] public struct SkillSprite
    {
        public bool super;
        public Skill skill;
        public Sprite enabled;
        public Sprite disable;
    }
    /// <summary>
    /// Avatar keyed by rank; the four arrays of this type split avatars by post, with managerAvatar
    /// as the fallback.
    /// </summary>
    [System.Serializable] public struct ManagerAvatar
    {
        public Sprite avatar;
        public Experience experience;
    }
    [System.Serializable] public struct SuperManagerAvatar
    {
        public Skill skill;
        public Sprite avatar;
    }
    [System.Serializable] public struct WeedSprite
    {
        public string weedName;
        public Sprite sprite;
    }
    
    /// <summary>
    /// Count adjusted by ActiveManager and clamped at zero; iconNotify shows while it is above
    /// zero.
    /// </summary>
    private int activeManager;
    /// <summary>
    /// Set together by SellConfirm, consumed by Sell and cleared by CloseConfirm.
    /// </summary>
    private Profile targetSell;
    private GameObject targetItem;

    /// <summary>
    /// Reassigned by FindAll on each display, so the Clear before it only empties the previous
    /// list.
    /// </summary>
    private List<Profile> cache;
    private List<Profile> profiles;
    /// <summary>
    /// Every profile card ever instantiated; an inactive entry counts as free and is reused by
    /// CreateProfile.
    /// </summary>
    private List<GameObject> pools;
    private List<ManagerCard> cards;
    /// <summary>
    /// Rows created by OverviewDisplay; ActiveAllManager calls Active on each one.
    /// </summary>
    private List<OverviewItem> overviews;
    private List<MineShaft> mineShafts;
    private MineShaft targetMineShaft;

    /// <summary>
    /// Marks which post's manager popup is open; HireManager branches on these and
    /// CloseManagerPopup resets them.
    /// </summary>
    private bool elevatorManagerDisplay;
    private bool mineShaftManagerDisplay;
    private bool warehouseManagerDisplay;

    [SerializeField] private Graphic graphic;
    [SerializeField] private Setting setting;
    [SerializeField] private Elevator elevator;
    [SerializeField] private Warehouse warehouse;
    [SerializeField] private Text hirePriceLabel;
    [SerializeField] private Text totalExtractionLabel;
    [SerializeField] private Button hireButton;
    [SerializeField] private Button activeButton;
    [SerializeField] private Button activeX2Button;
    [SerializeField] private GameObject overlay;
    [SerializeField] private GameObject iconNotify;
    [SerializeField] private GameObject profileItem;
    [SerializeField] private GameObject confirmPopup;
    [SerializeField] private GameObject confirmReset;
    [SerializeField] private GameObject confirmHireManager;
    [SerializeField] private GameObject overviewItem;
    [SerializeField] private RectTransform assignContent;
    [SerializeField] private RectTransform unassignContent;
    [SerializeField] private RectTransform profileItemPool;
    [SerializeField] private RectTransform overviewContent;
    [SerializeField] private Confirm confirm;
    [SerializeField] private SkillSprite[] skillSprite;
    [SerializeField] private ManagerAvatar[] managerAvatar;
    [SerializeField] private ManagerAvatar[] managerAvatarMineShalf;
    [SerializeField] private ManagerAvatar[] managerAvatarElevator;
    [SerializeField] private ManagerAvatar[] managerAvatarWarehouse;
    [SerializeField] private SuperManagerAvatar[] superManagerAvatar;
    public List<WeedSprite> weedSprites;
    public string[] basementLabel;
    /// <summary>
    /// Super cash cost of a skill reset, indexed 0, 1, 2 for Junior, Senior and Executive in
    /// ResetConfirm.
    /// </summary>
    [SerializeField] private int[] resetSuperCash;

    public bool ElevatorManagerDisplay { get { return elevatorManagerDisplay; } }
    public bool MineShaftManagerDisplay { get { return mineShaftManagerDisplay; } }
    public bool WarehouseManagerDisplay { get { return warehouseManagerDisplay; } }

    /// <summary>
    /// Cards and Profiles are not created in Awake; they must be set through these properties
    /// before any method that reads them runs.
    /// </summary>
    public List<ManagerCard> Cards { get { return cards; } set { cards = value; } }
    public List<Profile> Profiles { get { return profiles; } set { profiles = value; } }

    #region Merge
    private List<MergeItem> merges;
    [SerializeField] private RectTransform mergeContent;
    [SerializeField] private GameObject mergeItem;
    /// <summary>
    /// Set by each ManagerPropertyDisplay overload; GetManagerAvatar(Experience) picks its avatar
    /// table by this value.
    /// </summary>
    public Position currentManagerPosition;

    /// <summary>
    /// Stays as set by the last ResetConfirm call, so ButtonOKReset charges whatever was shown in
    /// the popup.
    /// </summary>
    private int priceReset;
    private Profile resetProfile;
    private GameObject targetReset;

    [SerializeField] private GameObject panelList;
    [SerializeField] private GameObject panelMerge;
    [SerializeField] private GameObject tabMerge;
    [SerializeField] private GameObject tabList;

    [SerializeField] private GameObject confirmMerge;
    /// <summary>
    /// Slot i holds material i of listMerges; ButtonMaterialItem fills at most three of them.
    /// </summary>
    [SerializeField] private Transform[] listSlots;
    /// <summary>
    /// Materials picked for the next merge, in slot order; all share the rank in curLevel.
    /// </summary>
    [SerializeField] private List<Transform> listMerges;
    [SerializeField] private Button buttonMerge;
    [SerializeField] private Image weedBG;
    [SerializeField] private GameObject effect;
    [SerializeField] private Transform evolvePos;
    [SerializeField] private GameObject weedEffect;
    [SerializeField] private Text textTotalRate;
    /// <summary>
    /// The profiles offered as material, in the order MergeDisplay created their cards.
    /// </summary>
    [SerializeField] private List<Profile> mergeProfiles;
    /// <summary>
    /// Non-null while a finished merge result is on show; a tap on a material then resets the tab
    /// instead of adding it.
    /// </summary>
    [SerializeField] private GameObject resultMeger;
    /// <summary>
    /// Percent added to totalRate per material, indexed by rank 0 to 2; with rateLevel[0] at 20,
    /// three Junior materials give totalRate 60.
    /// </summary>
    [SerializeField] private int[] rateLevel;
    [SerializeField] private int totalRate;
    /// <summary>
    /// Rank every material must share; the first material sets it, because an empty listMerges
    /// accepts any rank.
    /// </summary>
    private Experience curLevel;
    /// <summary>
    /// True from ButtonMerge until ActionEndMerge; it blocks adding and removing materials
    /// mid-merge.
    /// </summary>
    private bool isMerging;
    private bool isSuccess;
    #endregion

    private void Awake()
    {
        // cards and profiles are not built here, only the working lists this class owns.
        instance = this;
        cache = new List<Profile>();
        pools = new List<GameObject>();
        overviews = new List<OverviewItem>();
        merges = new List<MergeItem>();
        mineShafts = new List<MineShaft>();
    }

    /// <summary>
    /// Reads the level of the owned card with this skill, then the config row matching both that
    /// level and the skill. A card for the skill must be in cards, or Find returns null and reading
    /// its level throws.
    /// </summary>
    public int GetSuperManagerEffective(Skill skill)
    {
        int ownerLevel = cards.Find(target => { return target.skill == skill; }).level;
        return Array.Find(setting.superManagerConfig.superManagerProfile, target => { return target.level == ownerLevel && target.skill == skill; }).effective;
    }

    /// <summary>
    /// Same two-step lookup as GetSuperManagerEffective, returning the cooldown of the matching
    /// config row.
    /// </summary>
    public int GetSuperManagerCooldown(Skill skill)
    {
        int ownerLevel = cards.Find(target => { return target.skill == skill; }).level;
        return Array.Find(setting.superManagerConfig.superManagerProfile, target => { return target.level == ownerLevel && target.skill == skill; }).cooldown;
    }

    /// <summary>
    /// Same two-step lookup, returning the duration of the matching config row.
    /// </summary>
    public int GetSuperManagerDuration(Skill skill)
    {
        int ownerLevel = cards.Find(target => { return target.skill == skill; }).level;
        return Array.Find(setting.superManagerConfig.superManagerProfile, target => { return target.level == ownerLevel && target.skill == skill; }).duration;
    }

    /// <summary>
    /// A card for a skill already held is folded into the existing one: leftCard values add up (2
    /// held plus 3 new gives 5) and addCard takes the new value. CardValidate then spends the
    /// pooled cards on level-ups.
    /// </summary>
    public void AddManagerCard (ManagerCard managerCard)
    {
        ManagerCard existCard = cards.Find(target => { return target.skill == managerCard.skill; });
        if (existCard != null)
        {
            existCard.leftCard += managerCard.leftCard;
            existCard.addCard = managerCard.addCard;
        }
        else cards.Add(managerCard);

        CardValidate();
    }

    /// <summary>
    /// Spends each card's leftCard on level-ups and turns leftovers at max level into one hour of
    /// idle income. Example with max level 3, level 2 needing 2 cards and level 3 needing 4: level
    /// 1 with 7 cards becomes level 2 with 5, the i-- revisits it to reach level 3 with 1 left, and
    /// the next revisit pays the hour and zeroes leftCard.
    /// </summary>
    private void CardValidate()
    {
        // Read once, so every card paid in this pass uses the same income rate.
        double incomesPerSeconds = Controller.instance.GetIdleCash();
        for (int i = 0; i < cards.Count; i++)
        {
            if (cards[i].leftCard > 0 && cards[i].level == setting.superManagerConfig.maxLevel)
            {
                // The payout is a flat 3600 seconds of income, whatever the number of cards left
                // over.
                Controller.instance.SetCash(incomesPerSeconds * 3600);
                cards[i].leftCard = 0;
            }
            if (cards[i].leftCard > 0 && cards[i].level < setting.superManagerConfig.maxLevel)
            {
                int nextLevelCards = Array.Find(setting.superManagerConfig.superManagerCard, target => { return target.level == cards[i].level + 1; }).cards;
                if (cards[i].leftCard >= nextLevelCards)
                {
                    cards[i].level += 1;
                    cards[i].leftCard -= nextLevelCards;
                    // Stepping i back re-checks the same card, so one call can climb several
                    // levels or reach the max-level payout.
                    if (cards[i].leftCard > 0) i--;
                }
            }
        }
    }

    public Sprite GetSkillSprite(Skill skill, bool enabled, bool super = false)
    {
        // super defaults to false, so plain callers get the non-super sprite for the skill.
        SkillSprite skillSprite = Array.Find(this.skillSprite, target => { return target.skill == skill && target.super == super; });
        return enabled ? skillSprite.enabled : skillSprite.disable;
    }

    /// <summary>
    /// Picks the avatar table for the post whose popup is open; any other position value falls back
    /// to managerAvatar.
    /// </summary>
    public Sprite GetManagerAvatar(Experience experience)
    {
        switch (currentManagerPosition)
        {
            case Position.MineShaft:
                return Array.Find(managerAvatarMineShalf, target => { return target.experience == experience; }).avatar;
            case Position.Elevator:
                return Array.Find(managerAvatarElevator, target => { return target.experience == experience; }).avatar;
            case Position.Warehouse:
                return Array.Find(managerAvatarWarehouse, target => { return target.experience == experience; }).avatar;
        }
        return Array.Find(managerAvatar, target => { return target.experience == experience; }).avatar;
    }

    /// <summary>
    /// Same lookup as GetManagerAvatar, but the post is passed in so overview rows for each post
    /// can differ while no manager popup is open.
    /// </summary>
    public Sprite GetManagerAvatarOverview(Position position, Experience experience)
    {
        switch (position)
        {
            case Position.MineShaft:
                return Array.Find(managerAvatarMineShalf, target => { return target.experience == experience; }).avatar;
            case Position.Elevator:
                return Array.Find(managerAvatarElevator, target => { return target.experience == experience; }).avatar;
            case Position.Warehouse:
                return Array.Find(managerAvatarWarehouse, target => { return target.experience == experience; }).avatar;
        }
        return Array.Find(managerAvatar, target => { return target.experience == experience; }).avatar;
    }

    public Sprite GetManagerAvatar (Skill skill) { return Array.Find(superManagerAvatar, target => { return target.skill == skill; }).avatar; }

    /// <summary>
    /// Fills the popup for one shaft. Its seated manager goes in assignContent, and every
    /// unassigned mine shaft profile from profiles goes in unassignContent, whatever its floor. The
    /// shaft is kept in targetMineShaft for HireManager and Assign.
    /// </summary>
    public void ManagerPropertyDisplay(MineShaft mineShaft)
    {
        currentManagerPosition = Position.MineShaft;
        targetMineShaft = mineShaft;

        mineShaftManagerDisplay = true;
        if (mineShaft.Profiles != null) CreateProfile(assignContent, mineShaft.Profiles);

        cache.Clear();
        cache = profiles.FindAll(target => { return target.position == Position.MineShaft && !target.assign; });
        if (cache.Count > 0) for (int i = 0; i < cache.Count; i++) CreateProfile(unassignContent, cache[i]);
        Controller.instance.CheckHireManager();
        graphic.ShowPopup(true, Graphic.Dialog.Manager);
    }

    /// <summary>
    /// The parameter is read only for its Profiles; later hiring, assigning and unassigning go
    /// through the serialized elevator field.
    /// </summary>
    public void ManagerPropertyDisplay(Elevator elevator)
    {
        currentManagerPosition = Position.Elevator;
        elevatorManagerDisplay = true;
        if (elevator.Profiles != null) CreateProfile(assignContent, elevator.Profiles);

        cache.Clear();
        cache = profiles.FindAll(target => { return target.position == Position.Elevator && !target.assign; });
        if (cache.Count > 0) for (int i = 0; i < cache.Count; i++) CreateProfile(unassignContent, cache[i]);
        Controller.instance.CheckHireManager();
        graphic.ShowPopup(true, Graphic.Dialog.Manager);
    }

    /// <summary>
    /// The parameter is read only for its Profiles; later actions use the serialized warehouse
    /// field.
    /// </summary>
    public void ManagerPropertyDisplay(Warehouse warehouse)
    {
        currentManagerPosition = Position.Warehouse;
        warehouseManagerDisplay = true;
        if (warehouse.Profiles != null) CreateProfile(assignContent, warehouse.Profiles);

        cache.Clear();
        cache = profiles.FindAll(target => { return target.position == Position.Warehouse && !target.assign; });
        if (cache.Count > 0) for (int i = 0; i < cache.Count; i++) CreateProfile(unassignContent, cache[i]);
        Controller.instance.CheckHireManager();
        graphic.ShowPopup(true, Graphic.Dialog.Manager);
    }

    /// <summary>
    /// Hires for every post whose display flag is set. A new profile takes the seat if it is empty,
    /// otherwise it joins the unassigned list; either way it is added to profiles. Only the mine
    /// shaft branch stamps the floor on the profile.
    /// </summary>
    public void HireManager(bool noJunior)
    {
        if (mineShaftManagerDisplay)
        {
            // noJunior is passed to GetManagerProfile as given; the ad and super cash hire paths
            // pass true.
            Profile profile = Controller.instance.GetManagerProfile(Position.MineShaft, noJunior);
            if (targetMineShaft.Profiles == null)
            {
                profile.assign = true;
                profile.floor = targetMineShaft.Property.floor;
                CreateProfile(assignContent, profile);
                targetMineShaft.Profiles = profile;
                targetMineShaft.ManagerAssign();
            }
            else CreateProfile(unassignContent, profile);

            profiles.Add(profile);
        }

        if (elevatorManagerDisplay)
        {
            Profile profile = Controller.instance.GetManagerProfile(Position.Elevator, noJunior);
            if (elevator.Profiles == null)
            {
                profile.assign = true;
                CreateProfile(assignContent, profile);
                elevator.Profiles = profile;
                elevator.ManagerAssign();
            }
            else CreateProfile(unassignContent, profile);

            profiles.Add(profile);
        }

        if (warehouseManagerDisplay)
        {
            Profile profile = Controller.instance.GetManagerProfile(Position.Warehouse, noJunior);
            if (warehouse.Profiles == null)
            {
                profile.assign = true;
                CreateProfile(assignContent, profile);
                warehouse.Profiles = profile;
                warehouse.ManagerAssign();
            }
            else CreateProfile(unassignContent, profile);

            profiles.Add(profile);
        }

        // Income is recomputed once after all branches, so a newly seated manager counts straight
        // away.
        Controller.instance.UpdateIdleCash();
        Sound.instance.Play("Paper");
    }

    /// <summary>
    /// Adds the profile to profiles only; it gets no card and no seat here.
    /// </summary>
    public void HirePresidentManager(Position position)
    {
        switch (position)
        {
            case Position.Elevator:
                profiles.Add(Controller.instance.GetPresidentProfile(Position.Elevator));
                break;

            case Position.Warehouse:
                profiles.Add(Controller.instance.GetPresidentProfile(Position.Warehouse));
                break;

            case Position.MineShaft:
                profiles.Add(Controller.instance.GetPresidentProfile(Position.MineShaft));
                break;
        }
    }

    #region Old Hire Manager
    
    /// <summary>
    /// Both the ad failure callback and the not-ready case show the same notice. Only the success
    /// callback hires, counts the ad hire and closes the hire popup.
    /// </summary>
    public void HireManagerNoJunior()
    {
        if (MyAdvertisement.instance.IsReady())
        {
            MyAdvertisement.instance.ShowReward(delegate
            {
                HireManager(true);
                PopupData.instance.hiredManagerByAds += 1;
                ButtonConfirmHireManager(false);
                Tracking.instance.AdsRevenue("HireManager");
            },
            delegate
            {
                Notify.instance.ShowNotification("No video rewarded.");
                Sound.instance.Play("Notification");
            });
        }
        else
        {
            Notify.instance.ShowNotification("No video rewarded.");
            Sound.instance.Play("Notification");
        }
    }

    /// <summary>
    /// Costs 25 super cash, checked before charging; the hire and popup close run only when the
    /// balance covers it.
    /// </summary>
    public void HireManagerNoJuniorByCash()
    {
        if (25 > Controller.instance.GetSuperCash)
        {
            Notify.instance.ShowNotification("Not enough cash.");
            Sound.instance.Play("Notification");
        }
        else
        {
            Controller.instance.SetSuperCash(-25);
            HireManager(true);
            ButtonConfirmHireManager(false);
        }
    }
    
    public void ButtonConfirmHireManager(bool check)
    {
        confirmHireManager.SetActive(check);
    }
    #endregion Old Hire Manager
    
    /// <summary>
    /// Shows the next hire price through ConvertCash and enables the hire button only when canHire
    /// is true.
    /// </summary>
    public void UpdateHireManager(double price, bool canHire)
    {
        hireButton.interactable = canHire;
        hirePriceLabel.text = Utilities.ConvertCash(price);
    }

    /// <summary>
    /// Seats a profile in the post of the open popup. If the seat holds someone, the card at child
    /// 0 of assignContent is unassigned first; CreateProfile puts each new card first, so that
    /// child is the seated manager's card. The new card is then shown and the post takes the
    /// profile.
    /// </summary>
    public void Assign (Profile profile, Position position)
    {
        switch (position)
        {
            case Position.MineShaft:
                if (targetMineShaft.Profiles == null)
                {
                    profile.floor = targetMineShaft.Property.floor;
                    CreateProfile(assignContent, profile);
                    // The copy binds the skill action to this shaft; a lambda using
                    // targetMineShaft would read the field later, after CloseManagerPopup has set
                    // it to null.
                    MineShaft mineShaft = targetMineShaft;
                    profile.skillAction = delegate { mineShaft.ManagerSkill(false); };
                    targetMineShaft.Profiles = profile;
                    targetMineShaft.ManagerAssign();
                    Controller.instance.UpdateIdleCash();
                }
                else
                {
                    profile.floor = targetMineShaft.Property.floor;
                    //Unassign
                    assignContent.transform.GetChild(0).GetComponent<ProfileItem>().Unassign();
                    CreateProfile(assignContent, profile);
                    targetMineShaft.Profiles = profile;
                    targetMineShaft.ManagerAssign();
                }
                break;
            case Position.Elevator:
                if (elevator.Profiles == null)
                {
                    CreateProfile(assignContent, profile);
                    profile.skillAction = delegate { elevator.ManagerSkill(false); };
                    elevator.Profiles = profile;
                    elevator.ManagerAssign();
                    Controller.instance.UpdateIdleCash();
                }
                else
                {
                    //Unassign
                    assignContent.transform.GetChild(0).GetComponent<ProfileItem>().Unassign();
                    CreateProfile(assignContent, profile);
                    elevator.Profiles = profile;
                    elevator.ManagerAssign();
                }
                break;
            case Position.Warehouse:
                if (warehouse.Profiles == null)
                {
                    CreateProfile(assignContent, profile);
                    warehouse.Profiles = profile;
                    warehouse.ManagerAssign();
                    Controller.instance.UpdateIdleCash();
                }
                else
                {
                    //Unassign
                    assignContent.transform.GetChild(0).GetComponent<ProfileItem>().Unassign();
                    CreateProfile(assignContent, profile);
                    warehouse.Profiles = profile;
                    warehouse.ManagerAssign();
                }
                break;
        }
        // Runs on every path, so income is recomputed even when the seat was taken over rather
        // than filled.
        Controller.instance.UpdateIdleCash();
    }

    /// <summary>
    /// Each post object handles its own unseating; the mine shaft case acts on targetMineShaft, so
    /// the mine shaft popup must be open.
    /// </summary>
    public void Unassign (Profile profile, Position position)
    {
        if (position == Position.Elevator) elevator.ManagerUnassign();
        if (position == Position.Warehouse) warehouse.ManagerUnassign();
        if (position == Position.MineShaft) targetMineShaft.ManagerUnassign();
        // The profile's card reappears in the unassigned list through the pool.
        CreateProfile(unassignContent, profile);
        Controller.instance.UpdateIdleCash();
    }

    /// <summary>
    /// Stores the profile and its card for Sell, then fills the popup with rank styling, a skill
    /// line, avatar, price and icon.
    /// </summary>
    public void SellConfirm (Profile profile, GameObject profileItem)
    {
        targetSell = profile;
        targetItem = profileItem;
        confirm.duration.text = "Duration: " + Utilities.ConvertTime(targetSell.maintain);
        // Ranks other than these four leave the border and label colour from the previous popup.
        switch (profile.experience)
        {
            case Experience.Junior: 
                confirm.managerImage.sprite = confirm.juniorManagerBorder;
                confirm.experience.color = confirm.juniorExperienceLabel;
                break;
            case Experience.Senior: 
                confirm.managerImage.sprite = confirm.seniorManagerBorder;
                confirm.experience.color = confirm.seniorExperienceLabel;
                break;
            case Experience.Executive: 
                confirm.managerImage.sprite = confirm.executiveManagerBorder;
                confirm.experience.color = confirm.executiveExperienceLabel;
                break;
            case Experience.Expert: 
                confirm.managerImage.sprite = confirm.superManagerBorder;
                confirm.experience.color = confirm.superExperienceLabel;
                break;
        }
        switch (targetSell.skill)
        {
            case Skill.UpgradeCost: confirm.effective.text = "-" + profile.effective.ToString() + "% Upgrade Cost"; break;
            case Skill.MiningSpeed: confirm.effective.text = "x" + profile.effective.ToString() + " Cutting Speed"; break;
            case Skill.LoadingSpeed: confirm.effective.text = "x" + profile.effective.ToString() + " Loading Speed"; break;
            case Skill.WalkingSpeed: confirm.effective.text = "x" + profile.effective.ToString() + " Walking Speed"; break;
            case Skill.MovementSpeed: confirm.effective.text = "x" + profile.effective.ToString() + " Movement Speed"; break;
            case Skill.LoadExpansion: confirm.effective.text = "x" + profile.effective.ToString() + " Load Expansion"; break;
            case Skill.WalkingSpeedAndMiningSpeed: confirm.effective.text = "x" + profile.effective.ToString() + " Walking Speed & Cutting Speed"; break;
            case Skill.WalkingSpeedAndLoadingSpeed: confirm.effective.text = "x" + profile.effective.ToString() + " Walking Speed & Loading Speed"; break;
            case Skill.MovementSpeedAndLoadingSpeed: confirm.effective.text = "x" + profile.effective.ToString() + " Movement Speed & Loading Speed"; break;
            case Skill.InstantCashToWarehousePerSeconds: confirm.effective.text = "Instant x" + profile.effective.ToString() + " Cash To Warehouse"; break;
            case Skill.InstantCashToElevatorPerSeconds: confirm.effective.text = "Instant x" + profile.effective.ToString() + " Cash To Elevator"; break;
            case Skill.InstantBigBonusCash:
                // The bonus is the shaft at index profile.floor's total extraction times
                // effective; extraction 200 and effective 3 show 600.
                double bonus = Controller.instance.MineShafts[profile.floor].Property.totalExtraction * profile.effective;
                confirm.effective.text = "Instant " + Utilities.ConvertCash(bonus) + " Cash";
                break;
            case Skill.SpawnBonusCashEveryFiveSeconds:
                double incomesPerSecond = Controller.instance.GetIdleCash();
                // The amount is idle income per second times effective; 50 per second and
                // effective 4 show 200 every five seconds.
                confirm.effective.text = "Spawn " + Utilities.ConvertCash(incomesPerSecond * profile.effective) + " Cash Every 5 Seconds";
                break;
            case Skill.MultiplyIncomesCurrentAboveBelowShafts: confirm.effective.text = "x" + profile.effective + " Incomes Current, Above, Below Shafts"; break;
        }
        // Uses currentManagerPosition, so the avatar follows the popup that is open rather than
        // the profile's own position.
        confirm.managerAvatar.sprite = GetManagerAvatar(profile.experience);
        confirm.managerAvatar.SetNativeSize();
        confirm.experience.text = Enum.GetName(typeof(Experience), targetSell.experience);
        confirm.price.text = Utilities.ConvertCash(targetSell.price);
        confirm.skillIcon.sprite = GetSkillSprite(targetSell.skill, true);
        overlay.SetActive(true);
        confirmPopup.SetActive(true);
    }

    /// <summary>
    /// Shows the reset popup and prices it by rank from resetSuperCash. The message text sits at
    /// child 1 of child 0 in the popup, so that layout must hold.
    /// </summary>
    public void ResetConfirm (Profile profile, GameObject profileItem)
    {
        confirmReset.SetActive(true);
        resetProfile = profile;
        targetReset = profileItem;
        switch (profile.experience)
        {
            case Experience.Junior:
                priceReset = resetSuperCash[0];
                break;
            case Experience.Senior:
                priceReset = resetSuperCash[1];
                break;
            case Experience.Executive:
                priceReset = resetSuperCash[2];
                break;
            case Experience.Expert:
                break;
        }
        confirmReset.transform.GetChild(0).GetChild(1).GetComponent<Text>().text = "Do you want to change skill of manager with " + "<color=#5CEC1FFF>" + priceReset.ToString() + "</color>" + " super cash?";
    }

    /// <summary>
    /// A short balance closes the popup with a notice. Otherwise a new profile is built from the
    /// old one, charged for, and swapped in profiles. The old card is deactivated, which returns it
    /// to the pool, and the new one goes in the unassigned list.
    /// </summary>
    public void ButtonOKReset()
    {
        if (priceReset > Controller.instance.GetSuperCash)
        {
            Notify.instance.ShowNotification("Not enough cash.");
            Sound.instance.Play("Notification");
            confirmReset.SetActive(false);
        }
        else
        {
            Profile newProfile = Controller.instance.GetManagerProfile(resetProfile);
            Controller.instance.SetSuperCash(-priceReset);
            profiles.Remove(resetProfile);
            profiles.Add(newProfile);
            targetReset.SetActive(false);
            CreateProfile(unassignContent, newProfile);
            confirmReset.SetActive(false);
        }
    }
    public void CloseConfirmReset()
    {
        confirmReset.SetActive(false);
    }
    

    #region Old Sell

    /// <summary>
    /// The reward callback sells with factor 1, the full price; SellConfirm must have set
    /// targetSell first.
    /// </summary>
    public void WatchAdsToSellFullPrice ()
    {
        if (MyAdvertisement.instance.IsReady())
        {
            MyAdvertisement.instance.ShowReward(delegate {
                Sell(1);
                Tracking.instance.AdsRevenue("SellManager");
            },
            delegate {
                Notify.instance.ShowNotification("No video rewarded.");
                Sound.instance.Play("Notification");
            });
        }
        else
        {
            Notify.instance.ShowNotification("No video rewarded.");
            Sound.instance.Play("Notification");
        }
    }
    
    #endregion Old Sell
    
    /// <summary>
    /// Pays price divided by factor, rounded with Math.Round: price 1500 and factor 2 pay 750. The
    /// profile leaves profiles, its card is deactivated back into the pool, and the popup closes.
    /// </summary>
    public void Sell (int factor)
    {
        double cash = Math.Round(targetSell.price / factor);
        Controller.instance.SetCash(cash);
        profiles.Remove(targetSell);
        targetItem.SetActive(false);
        CloseConfirm();
        Notify.instance.ShowNotification("Manager sold for " + Utilities.ConvertCash(cash) + " cash");
        Sound.instance.Play("Rewarded");
    }

    /// <summary>
    /// Clearing the targets means a later Sell without a new SellConfirm has no profile to act on.
    /// </summary>
    public void CloseConfirm()
    {
        targetSell = null;
        targetItem = null;
        overlay.SetActive(false);
        confirmPopup.SetActive(false);
    }

    /// <summary>
    /// Reuses the first inactive pooled card, or instantiates one and pools it. Placing it first
    /// makes the newest card top of the list, and the unassigned list scrolls to the top on every
    /// call, whichever parent was used.
    /// </summary>
    private void CreateProfile (Transform parent, Profile profile)
    {
        GameObject item = pools.Find(target => { return !target.activeSelf; });
        if (item != null)
        {
            item.SetActive(true);
            item.GetComponent<RectTransform>().SetParent(parent);
        }
        else
        {
            item = Instantiate(profileItem, parent);
            pools.Add(item);
        }
        item.transform.SetAsFirstSibling();
        item.GetComponent<ProfileItem>().Initialize(profile);
        unassignContent.anchoredPosition = new Vector2(0, 0);
    }

    /// <summary>
    /// Every pooled card goes back under profileItemPool and is deactivated, so the next display
    /// rebuilds both lists from the pool. Only the mine shaft case has a stored target to clear.
    /// </summary>
    public void CloseManagerPopup ()
    {
        for (int i = 0; i < pools.Count; i++)
        {
            pools[i].GetComponent<RectTransform>().SetParent(profileItemPool);
            pools[i].SetActive(false);
        }
        if (mineShaftManagerDisplay) { targetMineShaft = null; mineShaftManagerDisplay = false; }
        if (elevatorManagerDisplay) { elevatorManagerDisplay = false; }
        if (warehouseManagerDisplay) { warehouseManagerDisplay = false; }
        graphic.ShowPopup(false, Graphic.Dialog.Manager);
    }

    /// <summary>
    /// Builds fresh rows each call, elevator first, then warehouse, then each shaft in Controller
    /// order. Only shaft extraction is summed for the label: shafts at 10 and 25 show 35 per second
    /// through ConvertCash. mineShafts is also refreshed for ActiveAllManager.
    /// </summary>
    public void OverviewDisplay ()
    {
        DisplayTab(true);

        GameObject row = null;
        double totalExtractionShaft = 0f;
        
        row = Instantiate(overviewItem, overviewContent);
        overviews.Add(row.GetComponent<OverviewItem>());
        overviews[overviews.Count - 1].Initialize(elevator.Profiles, Position.Elevator, elevator.Property.totalTransportation, elevator.Property.level);
        row = Instantiate(overviewItem, overviewContent);
        overviews.Add(row.GetComponent<OverviewItem>());
        overviews[overviews.Count - 1].Initialize(warehouse.Profiles, Position.Warehouse, warehouse.Property.totalTransportation, warehouse.Property.level);
        mineShafts = Controller.instance.MineShafts;
        for (int i = 0; i < mineShafts.Count; i++)
        {
            row = Instantiate(overviewItem, overviewContent);
            overviews.Add(row.GetComponent<OverviewItem>());
            overviews[overviews.Count -1].Initialize(mineShafts[i].Profiles, Position.MineShaft, mineShafts[i].Property.totalExtraction, mineShafts[i].Property.level);
            totalExtractionShaft += mineShafts[i].Property.totalExtraction;
        }
        totalExtractionLabel.text = Utilities.ConvertCash(totalExtractionShaft) + "/s";
        CheckActiveAll();
        graphic.ShowPopup(true, Graphic.Dialog.Overview);
    }

    /// <summary>
    /// A manager is ready when both cooldownRemaining and maintainRemaining are zero; both activate
    /// buttons turn on if at least one post has a ready manager.
    /// </summary>
    public void CheckActiveAll ()
    {
        int countManagerInActive = 0;
        if (elevator.Profiles != null)
        {
            if (elevator.Profiles.cooldownRemaining == 0 && elevator.Profiles.maintainRemaining == 0) countManagerInActive += 1;
        }
        if (warehouse.Profiles != null)
        {
            if (warehouse.Profiles.cooldownRemaining == 0 && warehouse.Profiles.maintainRemaining == 0) countManagerInActive += 1;
        }
        mineShafts = Controller.instance.MineShafts;
        for (int i = 0; i < mineShafts.Count; i++)
        {
            if (mineShafts[i].Profiles != null)
            {
                if (mineShafts[i].Profiles.cooldownRemaining == 0 && mineShafts[i].Profiles.maintainRemaining == 0) countManagerInActive += 1;
            }
        }
        activeButton.interactable = countManagerInActive > 0 ? true : false;
        activeX2Button.interactable = countManagerInActive > 0 ? true : false;
    }

    /// <summary>
    /// The reward callback activates all ready managers with the double time flag; failure or no ad
    /// shows the notice.
    /// </summary>
    public void VideoActiveAllManager()
    {
        if (MyAdvertisement.instance.IsReady())
        {
            MyAdvertisement.instance.ShowReward(delegate
            {
                ActiveAllManager(true);
                Tracking.instance.AdsRevenue("ActiveX2Time");
            },
            delegate
            {
                Notify.instance.ShowNotification("No video rewarded.");
                Sound.instance.Play("Notification");
            });
        }
        else
        {
            Notify.instance.ShowNotification("No video rewarded.");
            Sound.instance.Play("Notification");
        }
    }
    
    /// <summary>
    /// Disables both buttons, calls Active on every overview row, then fires the skill of each
    /// ready manager. It walks the mineShafts list last stored by OverviewDisplay or
    /// CheckActiveAll.
    /// </summary>
    public void ActiveAllManager(bool isX2Time)
    {
        activeButton.interactable = false;
        activeX2Button.interactable = false;
        for (int i = 0; i < overviews.Count; i++) overviews[i].Active();
        if (elevator.Profiles != null)
        {
            if (elevator.Profiles.cooldownRemaining == 0 && elevator.Profiles.maintainRemaining == 0)
                elevator.ManagerSkill(isX2Time);
        }
        if (warehouse.Profiles != null)
        {
            if (warehouse.Profiles.cooldownRemaining == 0 && warehouse.Profiles.maintainRemaining == 0)
                warehouse.ManagerSkill(isX2Time);
        }
        for (int i = 0; i < mineShafts.Count; i++)
        {
            if (mineShafts[i].Profiles != null)
            {
                if (mineShafts[i].Profiles.cooldownRemaining == 0 && mineShafts[i].Profiles.maintainRemaining == 0)
                    mineShafts[i].ManagerSkill(isX2Time);
            }
        }
    }

    /// <summary>
    /// Only the references are dropped, so rows from earlier openings are left out of the next
    /// ActiveAllManager.
    /// </summary>
    public void CloseOverview ()
    {
        overviews.Clear();
        graphic.ShowPopup(false, Graphic.Dialog.Overview);
    }

    /// <summary>
    /// value is a delta: +1, +1, then -3 gives -1, clamped to 0, which hides the icon.
    /// </summary>
    public void ActiveManager (int value)
    {
        activeManager += value;
        if (activeManager < 0) activeManager = 0;
        if (!iconNotify.activeInHierarchy && activeManager > 0) iconNotify.SetActive(true);
        if (iconNotify.activeInHierarchy && activeManager == 0) iconNotify.SetActive(false);
    }

    /// <summary>
    /// Merge cards are always instantiated, not pooled; MergeDisplay destroys them all on the next
    /// reset.
    /// </summary>
    private void CreateProfileMerge(Profile profile)
    {
        GameObject item = Instantiate(mergeItem, mergeContent);
        item.transform.SetAsFirstSibling();
        item.GetComponent<MergeItem>().Initialize(profile);
        mergeContent.anchoredPosition = new Vector2(0, 0);
    }

    /// <summary>
    /// Resets the merge tab. Items sitting in the slots are moved back into the list before
    /// listMerges is replaced, so none are left behind in slots, and destroyed with the list,
    /// which is built afresh for every profile. A result still shown goes too. Expert and
    /// assigned managers cannot be merge material.
    /// </summary>
    public void MergeDisplay()
    {
        DisplayTab(false);

        // Any start value works, since the first material taken while listMerges is empty sets
        // curLevel.
        curLevel = Experience.Expert;
        weedBG.fillAmount = 0;
        Destroy(resultMeger);
        resultMeger = null;
        effect.SetActive(false);
        buttonMerge.interactable = false;
        isMerging = false;
        weedEffect.SetActive(false);
        textTotalRate.text = "0%";
        totalRate = 0;

        // Destroy takes effect after the frame, so the children can be walked while they are
        // queued.
        foreach(Transform merge in mergeContent) Destroy(merge.gameObject);
        mergeContent.anchoredPosition = new Vector2(0, 0);

        for (int i = 0; i < listMerges.Count; i++)
        {
            listMerges[i].GetComponent<MergeItem>().isMaterial = false;
            listMerges[i].transform.SetParent(mergeContent);
            listMerges[i].transform.localScale = Vector3.one;
            listMerges[i].transform.SetAsFirstSibling();
            Destroy(listMerges[i].gameObject);
        }

        listMerges = new List<Transform>();
        mergeProfiles = new List<Profile>();
        for (int i = 0; i < profiles.Count; i++)
        {
            if (profiles[i].experience != Experience.Expert && !profiles[i].assign)
            {
                CreateProfileMerge(profiles[i]);
                mergeProfiles.Add(profiles[i]);
            }
        }
    }

    /// <summary>
    /// Returns true only when the card was moved into a slot. A running merge refuses silently, a
    /// shown result resets the tab through DoneMerge, a full set of three refuses, and a rank other
    /// than curLevel refuses with a notice naming the needed rank.
    /// </summary>
    public bool ButtonMaterialItem(Transform merge, Experience level)
    {
        if (!isMerging)
        {
            if (resultMeger == null)
            {
                // Up to two already placed means this can be the third, giving at most three
                // materials.
                if (listMerges.Count <= 2)
                {
                    if ((listMerges.Count > 0 && level == curLevel) || listMerges.Count == 0)
                    {
                        curLevel = level;
                        switch (level)
                        {
                            case Experience.Junior:
                                UpdateTotalRate(rateLevel[0]);
                                break;
                            case Experience.Senior:
                                UpdateTotalRate(rateLevel[1]);
                                break;
                            case Experience.Executive:
                                UpdateTotalRate(rateLevel[2]);
                                break;
                        }

                        listMerges.Add(merge);
                        // The slot index is the new count minus one, so the first material goes to
                        // slot 0.
                        merge.SetParent(listSlots[listMerges.Count - 1]);
                        merge.localScale = new Vector3(.7f, .7f, 1f);
                        merge.localPosition = Vector3.zero;
                        CheckButtonMerge();
                        // The fill bar animates to count divided by three, e.g. a second material
                        // fills it to about two thirds.
                        StartCoroutine(EffectWeedBG(listMerges.Count, true));
                        Sound.instance.Play("Paper");
                        return true;
                    }
                    else
                    {
                        // The notice names curLevel, the rank required: Junior shows as Common,
                        // Senior as Rare, and any other as Legend.
                        if (curLevel == Experience.Junior) Notify.instance.ShowNotification("The Manager must be <color=#B6B6B6FF>Common</color>");
                        else if (curLevel == Experience.Senior) Notify.instance.ShowNotification("The Manager must be <color=#00D5FFFF>Rare</color>");
                        else Notify.instance.ShowNotification("The Manager must be <color=#FFC342FF>Legend</color>");
                        Sound.instance.Play("Notification");
                        return false;
                    }
                }
                else
                {
                    Notify.instance.ShowNotification("Full materials");
                    Sound.instance.Play("Notification");
                    return false;
                }
            }
            else
            {
                DoneMerge();
                return false;
            }
        }
        return false;
    }

    /// <summary>
    /// amount is negative when a material is removed. The effect animates from the old total to the
    /// new one: 40 plus 20 calls Refresh(60, 40).
    /// </summary>
    private void UpdateTotalRate(int amount)
    {
        totalRate += amount;
        textTotalRate.text = totalRate + "%";
        textTotalRate.GetComponent<UpgradeEffect>().Refresh(totalRate, totalRate - amount);
    }

    /// <summary>
    /// Merging needs exactly three materials; fewer turns off both the button and the effect.
    /// </summary>
    private void CheckButtonMerge()
    {
        if (listMerges.Count == 3)
        {
            buttonMerge.interactable = true;
            weedEffect.SetActive(true);
        }
        else
        {
            buttonMerge.interactable = false;
            weedEffect.SetActive(false);
        }
    }

    /// <summary>
    /// Moves the card back to the list, shrinks the fill bar, re-packs the remaining materials and
    /// subtracts the rate for curLevel. All materials share that rank, so this undoes what adding
    /// the card gave.
    /// </summary>
    public void UnMaterial(Transform merge)
    {
        if (!isMerging)
        {
            listMerges.Remove(merge);
            merge.SetParent(mergeContent);
            merge.localScale = Vector3.one;
            merge.SetAsFirstSibling();
            mergeContent.anchoredPosition = new Vector2(0, 0);

            StartCoroutine(EffectWeedBG(listMerges.Count, false));
            SortListMaterial();
            CheckButtonMerge();
            switch (curLevel)
            {
                case Experience.Junior:
                    UpdateTotalRate(-rateLevel[0]);
                    break;
                case Experience.Senior:
                    UpdateTotalRate(-rateLevel[1]);
                    break;
                case Experience.Executive:
                    UpdateTotalRate(-rateLevel[2]);
                    break;
            }
            Sound.instance.Play("Paper");
        }
    }

    /// <summary>
    /// Moves materials by world position so they fill slots from 0 with no gap; with the slot 0
    /// card removed, the others move to slots 0 and 1. Their parents are left unchanged.
    /// </summary>
    private void SortListMaterial()
    {
        for (int i = 0; i < listMerges.Count; i++)
        {
            listMerges[i].transform.position = listSlots[i].position;
        }
    }

    /// <summary>
    /// true shows the list panel and the merge tab button; false shows the merge panel and the list
    /// tab button.
    /// </summary>
    private void DisplayTab(bool check)
    {
        panelList.SetActive(check);
        tabList.SetActive(!check);
        panelMerge.SetActive(!check);
        tabMerge.SetActive(check);
        Sound.instance.Play("Popup");
    }

    /// <summary>
    /// Returns the pooled profile cards to the pool holder like CloseManagerPopup, leaving the
    /// display flags and targetMineShaft as they are.
    /// </summary>
    public void CloseListButtonMerge()
    {
        for (int i = 0; i < pools.Count; i++)
        {
            pools[i].GetComponent<RectTransform>().SetParent(profileItemPool);
            pools[i].SetActive(false);
        }
    }

    /// <summary>
    /// Moves the fill one deltaTime per frame toward count divided by three, so a full sweep from 0
    /// to 1 takes about a second and may overshoot by one frame's step.
    /// </summary>
    IEnumerator EffectWeedBG(float target, bool isUp)
    {
        target = target / 3;
        if (isUp)
        {
            while(weedBG.fillAmount < target)
            {
                weedBG.fillAmount += Time.deltaTime;
                yield return null;
            }
        }
        else
        {
            while (weedBG.fillAmount > target)
            {
                weedBG.fillAmount -= Time.deltaTime;
                yield return null;
            }
        }
    }
    
    public void ButtonMergeConfirm()
    {
        ConfirmMerge(true);
    }
    /// <summary>
    /// Costs 10 super cash, checked before charging; then the confirm popup closes and the merge
    /// starts.
    /// </summary>
    public void ButtonMergeByCash()
    {
        if (10 > Controller.instance.GetSuperCash)
        {
            Notify.instance.ShowNotification("Not enough cash.");
            Sound.instance.Play("Notification");
        }
        else
        {
            Controller.instance.SetSuperCash(-10);
            ConfirmMerge(false);
            ButtonMerge();
        }
    }


    /// <summary>
    /// The reward callback closes the confirm popup and starts the merge; failure or no ad shows
    /// the notice.
    /// </summary>
    public void ButtonVideoMergeConfirm()
    {
        if (MyAdvertisement.instance.IsReady())
        {
            MyAdvertisement.instance.ShowReward(delegate
            {
                ConfirmMerge(false);
                ButtonMerge();
                Tracking.instance.AdsRevenue("MergeManager");
            },
            delegate
            {
                Notify.instance.ShowNotification("No video rewarded.");
                Sound.instance.Play("Notification");
            });
        }
        else
        {
            Notify.instance.ShowNotification("No video rewarded.");
            Sound.instance.Play("Notification");
        }
    }
    public void ConfirmMerge(bool check)
    {
        confirmMerge.SetActive(check);
    }
    

    /// <summary>
    /// With three materials it locks the tab through isMerging and starts the timed merge;
    /// otherwise it only shows a notice.
    /// </summary>
    public void ButtonMerge()
    {
        if (listMerges.Count == 3)
        {
            effect.SetActive(true);
            isMerging = true;
            buttonMerge.interactable = false;
            Sound.instance.Play("Merge1");
            StartCoroutine(ActionMerge());
        }
        else
        {
            Notify.instance.ShowNotification("Not enough materials");
            Sound.instance.Play("Notification");
        }
    }   

    /// <summary>
    /// The roll gives 0 to 99, and the merge succeeds when it is below totalRate; e.g. totalRate
    /// 60 succeeds on 60 of 100 rolls. The position is picked evenly from three values 0, 1, 2.
    /// </summary>
    private void CreateNewManager()
    {
        // Set true first and flipped only on a failed roll, which ActionEndMerge reads for its
        // notice.
        isSuccess = true;
        int roll = Random.Range(0, 100);
        if (roll < totalRate)
        {
            Position position;
            int positionRoll = Random.Range(0, 3);
            if (positionRoll == 0)
            {
                position = Position.Elevator;
            }
            else if (positionRoll == 1)
            {
                position = Position.MineShaft;
            }
            else
            {
                position = Position.Warehouse;
            }

            // Next rank is the enum value plus one, with Executive mapped to Expert explicitly.
            Experience nextExperience = (Experience)((int)curLevel + 1);
            if (curLevel == Experience.Executive) nextExperience = Experience.Expert;

            // The new profile is priced from the dearest material: prices 100, 250 and 180 give
            // 250.
            double priceOfManager = listMerges[0].GetComponent<MergeItem>().profile.price;
            if (priceOfManager < listMerges[1].GetComponent<MergeItem>().profile.price) priceOfManager = listMerges[1].GetComponent<MergeItem>().profile.price;
            if (priceOfManager < listMerges[2].GetComponent<MergeItem>().profile.price) priceOfManager = listMerges[2].GetComponent<MergeItem>().profile.price;

            Profile newProfile = Controller.instance.GetManagerProfile(nextExperience, position, priceOfManager);
            resultMeger = Instantiate(mergeItem);
            resultMeger.transform.SetParent(evolvePos);
            resultMeger.transform.localScale = new Vector3(1.5f, 1.5f, 1f);
            resultMeger.transform.localPosition = Vector3.zero;
            resultMeger.GetComponent<MergeItem>().Initialize(newProfile);
            // The new profile joins profiles here, while the materials still sit in listMerges
            // until ClearMaterial runs.
            profiles.Add(newProfile);
        }
        else
        {
            isSuccess = false;
        }
    }

    /// <summary>
    /// Materials are consumed whether the roll succeeded or failed. Because Destroy is deferred to
    /// the end of the frame, GetComponent still reaches each material's profile in the same loop.
    /// </summary>
    private void ClearMaterial()
    {
        for (int i = 0; i < listMerges.Count; i++)
        {
            Destroy(listMerges[i].gameObject);
            profiles.Remove(listMerges[i].GetComponent<MergeItem>().profile);
        }
        listMerges.Clear();
    }

    /// <summary>
    /// Reached when a material is tapped while a result is on show; MergeDisplay then rebuilds the
    /// tab without the consumed profiles.
    /// </summary>
    public void DoneMerge()
    {
        Destroy(resultMeger);
        MergeDisplay();
    }

    /// <summary>
    /// Resets the rate and unlocks the tab; resultMeger stays set after a success, so the next tap
    /// on a material clears it through DoneMerge.
    /// </summary>
    private void ActionEndMerge()
    {
        if (isSuccess)
        {
            Notify.instance.ShowNotification("Congratulation!");
        }
        else
        {
            Notify.instance.ShowNotification("Failed!");
        }
        textTotalRate.text = "0%";
        totalRate = 0;
        isMerging = false;
        effect.SetActive(false);
        buttonMerge.interactable = false;
    }

    /// <summary>
    /// Times the merge: 2.5 seconds, then the roll; 0.5 seconds, then the sound and material
    /// removal; 1 second, then the end notice, 4 seconds in all.
    /// </summary>
    IEnumerator ActionMerge()
    {
        yield return new WaitForSeconds(2.5f);
        CreateNewManager();
        yield return new WaitForSeconds(.5f);
        Sound.instance.Play("Merge2");
        ClearMaterial();
        yield return new WaitForSeconds(1f);
        ActionEndMerge();
    }
}
