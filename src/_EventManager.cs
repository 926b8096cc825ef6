/*
 * Builds and drives the event mine's manager popups from the hired list and the three kinds of
 * target. Opening a popup for a target fills two lists from a shared pool of profile items: the
 * target's assigned manager, and the idle managers of the same position. Hiring, assigning and
 * unassigning move items between these lists, call ManagerAssign or ManagerUnassign on the target,
 * then ask _Events to recompute idle cash. Closing the popup returns every item to the pool. A
 * running count of ready managers, raised and lowered by the targets through ActiveManager, drives
 * the notification icon, and the overview popup can start every ready manager's skill at once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The event mine's managers: the manager popup for one target at a time (the shown mine shaft,
/// the elevator or the warehouse), the sell confirmation and the overview list. Only one of the
/// three display flags is meant to be set while the popup is open; CloseManagerPopup clears them
/// all. Hire prices and counters belong to the event's save, so hiring goes through _Events.
/// </summary>
public class _EventManager : MonoBehaviour
{
	/// <summary>
	/// Lets other code see which target the open popup serves. The ManagerPropertiesDisplay
	/// overloads set these flags and CloseManagerPopup clears them.
	/// </summary>
	public bool ElevatorManagerDisplay { get { return elevatorManagerDisplay; } }
	public bool MineShaftManagerDisplay { get { return mineShaftManagerDisplay; } }
	public bool WarehouseManagerDisplay { get { return warehouseManagerDisplay; } }
	/// <summary>
	/// The hired managers. The event hands in its saved list before anything is hired, and reads
	/// the same list back to save it.
	/// </summary>
	public List<Profile> Profiles { get { return profiles; } set { profiles = value; } }
	/// <summary>
	/// The number of assigned managers whose skill is ready. ActiveManager keeps it and never lets
	/// it go below zero.
	/// </summary>
	private int activeManager;
	/// <summary>
	/// The manager and list item picked for sale. SellConfirm sets them, Sell reads them and
	/// CloseConfirm clears them.
	/// </summary>
	private Profile targetSell;
	private GameObject targetItem;
	/// <summary>
	/// A scratch list of the idle managers for the open position, rebuilt on each display.
	/// </summary>
	private List<Profile> cache;
	private List<Profile> profiles;
	/// <summary>
	/// Every profile item ever created. Inactive ones are free for CreateProfile to reuse.
	/// </summary>
	private List<GameObject> pools;
	/// <summary>
	/// The rows of the open overview, which ActiveAllManager walks.
	/// </summary>
	private List<_EventOverviewItem> overviews;
	/// <summary>
	/// The event's shaft list, fetched again by OverviewDisplay and CheckActiveAll before they use
	/// it.
	/// </summary>
	private List<_EventMineShaft> mineShafts;
	/// <summary>
	/// The shaft whose popup is open. Assign and Unassign for a shaft act on it, so they need that
	/// popup to be open.
	/// </summary>
	private _EventMineShaft targetMineShaft;
	private bool elevatorManagerDisplay;
	private bool mineShaftManagerDisplay;
	private bool warehouseManagerDisplay;
	[SerializeField] private _EventGraphic graphic;
	[SerializeField] private _EventElevator elevator;
	[SerializeField] private _EventWarehouse warehouse;
	[SerializeField] private Text hirePriceLabel;
	[SerializeField] private Text totalExtractionLabel;
	[SerializeField] private Button hireButton;
	[SerializeField] private Button activeButton;
	[SerializeField] private GameObject overlay;
	[SerializeField] private GameObject iconNotify;
	[SerializeField] private GameObject profileItem;
	[SerializeField] private GameObject confirmPopup;
	[SerializeField] private GameObject overviewItem;
	[SerializeField] private RectTransform assignContent;
	[SerializeField] private RectTransform unassignContent;
	[SerializeField] private RectTransform profileItemPool;
	[SerializeField] private RectTransform overviewContent;
	[SerializeField] private Confirm confirm;
	[SerializeField] private SkillSprite[] skillSprite;
	[SerializeField] private ManagerAvatar[] managerAvatar;
	public static _EventManager instance = null;

	private void Awake()
	{
		instance = this;
		cache = new List<Profile>();
		profiles = new List<Profile>();
		pools = new List<GameObject>();
		overviews = new List<_EventOverviewItem>();
		mineShafts = new List<_EventMineShaft>();
	}

	public Sprite GetSkillSprite(Skill skill, bool enabled)
	{
		// Array.Find on a struct array returns a default entry when nothing matches. An unlisted
		// skill therefore gives a null sprite, not an error.
		SkillSprite sprite = Array.Find(skillSprite, target => target.skill == skill);

		return enabled ? sprite.enabled : sprite.disable;
	}

	public Sprite GetManagerAvatar(Experience experience)
	{
		return Array.Find(managerAvatar, target => target.experience == experience).avatar;
	}

	/// <summary>
	/// The target and flag are set before the lists are filled, because HireManager, Assign and
	/// Unassign read them while the popup is open. The assigned manager goes into assignContent;
	/// every idle shaft manager, whatever its floor, goes into unassignContent.
	/// </summary>
	public void ManagerPropertiesDisplay(_EventMineShaft mineShaft)
	{
		targetMineShaft = mineShaft;
		mineShaftManagerDisplay = true;

		if (mineShaft.Profiles != null)
			CreateProfile(assignContent.transform, mineShaft.Profiles);

		cache.Clear();
		cache = profiles.FindAll(target => target.position == Position.MineShaft && !target.assign);

		if (cache.Count > 0)
		{
			for (int a = 0; a < cache.Count; a++)
				CreateProfile(unassignContent.transform, cache[a]);
		}

		// This runs after the flag is set, because the event's quote for the next hire is for the
		// open popup (see UpdateHireManager).
		_Events.instance.CheckHireManager();
		graphic.ShowPopup(true, _EventGraphic.Dialog.Manager);
	}

	/// <summary>
	/// Same steps for the elevator. No target is stored, since the serialized elevator field is the
	/// only one.
	/// </summary>
	public void ManagerPropertiesDisplay(_EventElevator elevator)
	{
		elevatorManagerDisplay = true;

		if (elevator.Profiles != null)
			CreateProfile(assignContent.transform, elevator.Profiles);

		cache.Clear();
		cache = profiles.FindAll(target => target.position == Position.Elevator && !target.assign);

		if (cache.Count > 0)
		{
			for (int a = 0; a < cache.Count; a++)
				CreateProfile(unassignContent.transform, cache[a]);
		}

		_Events.instance.CheckHireManager();
		graphic.ShowPopup(true, _EventGraphic.Dialog.Manager);
	}

	public void ManagerPropertiesDisplay(_EventWarehouse warehouse)
	{
		warehouseManagerDisplay = true;

		if (warehouse.Profiles != null)
			CreateProfile(assignContent.transform, warehouse.Profiles);

		cache.Clear();
		cache = profiles.FindAll(target => target.position == Position.Warehouse && !target.assign);

		if (cache.Count > 0)
		{
			for (int a = 0; a < cache.Count; a++)
				CreateProfile(unassignContent.transform, cache[a]);
		}

		_Events.instance.CheckHireManager();
		graphic.ShowPopup(true, _EventGraphic.Dialog.Manager);
	}

	/// <summary>
	/// Hires one manager for whichever popup is open. The event prices, charges and counts the
	/// hire (with noJunior it is free and never a Junior), so nothing is charged here. The new
	/// manager is assigned straight away only when the target has none.
	/// </summary>
	public void HireManager(bool noJunior)
	{
		Profile profile = null;

		// Each flag is tested on its own, so with one flag set exactly one manager is hired.
		if (mineShaftManagerDisplay)
		{
			profile = _Events.instance.GetManagerProfile(Position.MineShaft, noJunior);

			if (targetMineShaft.Profiles == null)
			{
				// A target with no manager gets the new one at once. The manager is marked
				// assigned, bound to the shaft's floor and shown in the assigned list, then
				// ManagerAssign starts it.
				profile.assign = true;
				profile.floor = targetMineShaft.Property.floor;
				CreateProfile(assignContent.transform, profile);
				targetMineShaft.Profiles = profile;
				targetMineShaft.ManagerAssign();
			}
			else CreateProfile(unassignContent.transform, profile);

			// The profile is added in both branches. A hire for a staffed target therefore waits
			// among the idle managers.
			profiles.Add(profile);
		}

		if (elevatorManagerDisplay)
		{
			profile = _Events.instance.GetManagerProfile(Position.Elevator, noJunior);

			if (elevator.Profiles == null)
			{
				profile.assign = true;
				CreateProfile(assignContent.transform, profile);
				elevator.Profiles = profile;
				elevator.ManagerAssign();
			}
			else CreateProfile(unassignContent.transform, profile);

			profiles.Add(profile);
		}

		if (warehouseManagerDisplay)
		{
			profile = _Events.instance.GetManagerProfile(Position.Warehouse, noJunior);

			if (warehouse.Profiles == null)
			{
				profile.assign = true;
				CreateProfile(assignContent.transform, profile);
				warehouse.Profiles = profile;
				warehouse.ManagerAssign();
			}
			else CreateProfile(unassignContent.transform, profile);

			profiles.Add(profile);
		}

		// Idle cash is recomputed after every staffing change made here: hire, assign and
		// unassign.
		_Events.instance.UpdateIdleCash();
		Sound.instance.Play("Paper");
	}

	public void HireManagerNoJunior()
	{
		// A rewarded video pays for a free hire that is never a Junior. When no video is ready, or
		// the video gives no reward, only a notice is shown.
		if (MyAdvertisement.instance.IsReady())
		{
			MyAdvertisement.instance.ShowReward(() =>
			{
				HireManager(true);
				Tracking.instance.AdsRevenue("HireManagerEvent");
			},
			() =>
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
	/// The event quotes the next hire for the open popup from its saved counters, and whether its
	/// cash covers it.
	/// </summary>
	public void UpdateHireManager(double price, bool canHire)
	{
		hireButton.interactable = canHire;
		hirePriceLabel.text = Utilities.ConvertCash(price);
	}

	/// <summary>
	/// Puts an idle manager on the popup's target. Any current manager is first sent back through
	/// its list item. That item is taken as child 0 of assignContent, because CreateProfile places
	/// each new item first.
	/// </summary>
	public void Assign(Profile profile, Position position)
	{
		switch (position)
		{
			case Position.MineShaft:
				// Bound to this shaft, not to targetMineShaft, which is cleared when the popup closes.
				_EventMineShaft mineShaft = targetMineShaft;
				profile.floor = mineShaft.Property.floor;

				if (mineShaft.Profiles != null)
					assignContent.GetChild(0).GetComponent<_EventProfileItem>().Unassign();

				CreateProfile(assignContent.transform, profile);
				// skillAction lets the profile's item start the skill on this target later.
				profile.skillAction = () =>
				{
					mineShaft.ManagerSkill();
				};
				mineShaft.Profiles = profile;
				mineShaft.ManagerAssign();
				break;
			case Position.Elevator:
				if (elevator.Profiles != null)
					assignContent.GetChild(0).GetComponent<_EventProfileItem>().Unassign();

				CreateProfile(assignContent.transform, profile);
				profile.skillAction = () =>
				{
					elevator.ManagerSkill();
				};
				elevator.Profiles = profile;
				elevator.ManagerAssign();
				break;
			case Position.Warehouse:
				if (warehouse.Profiles != null)
					assignContent.GetChild(0).GetComponent<_EventProfileItem>().Unassign();

				CreateProfile(assignContent.transform, profile);
				profile.skillAction = () =>
				{
					warehouse.ManagerSkill();
				};
				warehouse.Profiles = profile;
				warehouse.ManagerAssign();
				break;
		}

		_Events.instance.UpdateIdleCash();
	}

	/// <summary>
	/// The target first stops the manager's timers and effect, then the profile item is listed as
	/// idle. For a shaft this acts on targetMineShaft, so the shaft's popup must be open.
	/// </summary>
	public void Unassign(Profile profile, Position position)
	{
		if (position == Position.Elevator)
			elevator.ManagerUnassign();

		if (position == Position.Warehouse)
			warehouse.ManagerUnassign();

		if (position == Position.MineShaft)
			targetMineShaft.ManagerUnassign();

		CreateProfile(unassignContent.transform, profile);
		_Events.instance.UpdateIdleCash();
	}

	public void SellConfirm(Profile profile, GameObject profileItem)
	{
		targetSell = profile;
		targetItem = profileItem;
		// Fills the confirm popup from the manager. Nothing is sold until Sell.
		confirm.duration.text = "Duration: " + Utilities.ConvertTime(targetSell.maintain);

		switch (targetSell.skill)
		{
			// Upgrade cost is shown as a percent discount and the other skills as multipliers. A
			// skill not listed here keeps whatever text was shown before.
			case Skill.UpgradeCost:
				confirm.effective.text = "-" + profile.effective.ToString() + "% Upgrade Cost";
				break;
			case Skill.MiningSpeed:
				confirm.effective.text = "x" + profile.effective.ToString() + " Cutting Speed";
				break;
			case Skill.LoadingSpeed:
				confirm.effective.text = "x" + profile.effective.ToString() + " Loading Speed";
				break;
			case Skill.WalkingSpeed:
				confirm.effective.text = "x" + profile.effective.ToString() + " Walking Speed";
				break;
			case Skill.MovementSpeed:
				confirm.effective.text = "x" + profile.effective.ToString() + " Movement Speed";
				break;
			case Skill.LoadExpansion:
				confirm.effective.text = "x" + profile.effective.ToString() + " Load Expansion";
				break;
		}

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
		}

		confirm.managerAvatar.sprite = GetManagerAvatar(profile.experience);
		confirm.experience.text = Enum.GetName(typeof(Experience), targetSell.experience);
		confirm.price.text = Utilities.ConvertCash(targetSell.price);
		confirm.skillIcon.sprite = GetSkillSprite(targetSell.skill, true);
		confirm.skillIcon.SetNativeSize();
		overlay.SetActive(true);
		confirmPopup.SetActive(true);
	}

	public void WatchAdsToSellFullPrice()
	{
		if (MyAdvertisement.instance.IsReady())
		{
			MyAdvertisement.instance.ShowReward(() =>
			{
				Sell(1);
				Tracking.instance.AdsRevenue("SellManagerEvent");
			},
			() =>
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
	/// factor divides the stored price: 1 pays it in full after an ad, and 2 would turn 1000 into
	/// 500. Hiding the item frees it for CreateProfile to reuse.
	/// </summary>
	public void Sell(int factor)
	{
		double price = Math.Round(targetSell.price / factor);
		_Events.instance.SetCash(price);
		profiles.Remove(targetSell);
		targetItem.SetActive(false);
		CloseConfirm();
		Notify.instance.ShowNotification("Manager sold for " + Utilities.ConvertCash(price) + " cash");
		Sound.instance.Play("Rewarded");
	}

	public void CloseConfirm()
	{
		targetSell = null;
		targetItem = null;
		overlay.SetActive(false);
		confirmPopup.SetActive(false);
	}

	/// <summary>
	/// Reuses the first inactive pooled item or creates one, moves it under parent and puts it
	/// first. The latest item is therefore always child 0.
	/// </summary>
	private void CreateProfile(Transform parent, Profile profile)
	{
		GameObject item = pools.Find(target => !target.activeSelf);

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
		item.GetComponent<_EventProfileItem>().Initialize(profile);
	}

	/// <summary>
	/// Every pooled item, active or not, goes back under profileItemPool and is hidden, so the next
	/// display starts from empty lists. Clearing targetMineShaft stops shaft assigns and unassigns
	/// after closing.
	/// </summary>
	public void CloseManagerPopup()
	{
		for (int a = 0; a < pools.Count; a++)
		{
			pools[a].GetComponent<RectTransform>().SetParent(profileItemPool);
			pools[a].SetActive(false);
		}

		if (mineShaftManagerDisplay)
		{
			targetMineShaft = null;
			mineShaftManagerDisplay = false;
		}

		if (elevatorManagerDisplay)
			elevatorManagerDisplay = false;

		if (warehouseManagerDisplay)
			warehouseManagerDisplay = false;

		graphic.ShowPopup(false, _EventGraphic.Dialog.Manager);
	}

	/// <summary>
	/// Adds one row for the elevator, one for the warehouse and one per shaft, each with its
	/// manager, rate and level. The label sums only the shafts' extraction: shafts at 2 and 3.5
	/// pass 5.5 to ConvertCash.
	/// </summary>
	public void OverviewDisplay()
	{
		GameObject row = null;
		double totalExtraction = 0;

		row = Instantiate(overviewItem, overviewContent);
		overviews.Add(row.GetComponent<_EventOverviewItem>());
		overviews[overviews.Count - 1].Initialize(elevator.Profiles, Position.Elevator, elevator.Property.totalTransportation, elevator.Property.level);

		row = Instantiate(overviewItem, overviewContent);
		overviews.Add(row.GetComponent<_EventOverviewItem>());
		overviews[overviews.Count - 1].Initialize(warehouse.Profiles, Position.Warehouse, warehouse.Property.totalTransportation, warehouse.Property.level);

		mineShafts = _Events.instance.MineShafts;

		for (int a = 0; a < mineShafts.Count; a++)
		{
			row = Instantiate(overviewItem, overviewContent);
			overviews.Add(row.GetComponent<_EventOverviewItem>());
			overviews[overviews.Count - 1].Initialize(mineShafts[a].Profiles, Position.MineShaft, mineShafts[a].Property.totalExtraction, mineShafts[a].Property.level);
			totalExtraction += mineShafts[a].Property.totalExtraction;
		}

		totalExtractionLabel.text = Utilities.ConvertCash(totalExtraction) + "/s";
		CheckActiveAll();
		graphic.ShowPopup(true, _EventGraphic.Dialog.Overview);
	}

	/// <summary>
	/// A manager is ready when it is assigned and both its cooldown and its boost are at zero. The
	/// button is usable if any target has one.
	/// </summary>
	public void CheckActiveAll()
	{
		int readyCount = 0;

		if (elevator.Profiles != null && elevator.Profiles.cooldownRemaining == 0 && elevator.Profiles.maintainRemaining == 0)
			readyCount++;

		if (warehouse.Profiles != null && warehouse.Profiles.cooldownRemaining == 0 && warehouse.Profiles.maintainRemaining == 0)
			readyCount++;

		mineShafts = _Events.instance.MineShafts;

		for (int a = 0; a < mineShafts.Count; a++)
		{
			if (mineShafts[a].Profiles != null && mineShafts[a].Profiles.cooldownRemaining == 0 && mineShafts[a].Profiles.maintainRemaining == 0)
				readyCount++;
		}

		activeButton.interactable = readyCount > 0;
	}

	/// <summary>
	/// Each overview row is told first, then every ready target starts its skill. The elevator's
	/// ManagerSkill, for one, lowers the ready count through ActiveManager(-1). The shaft list is
	/// the one stored by OverviewDisplay or CheckActiveAll.
	/// </summary>
	public void ActiveAllManager()
	{
		activeButton.interactable = false;

		for (int a = 0; a < overviews.Count; a++)
			overviews[a].Active();

		if (elevator.Profiles != null && elevator.Profiles.cooldownRemaining == 0 && elevator.Profiles.maintainRemaining == 0)
			elevator.ManagerSkill();

		if (warehouse.Profiles != null && warehouse.Profiles.cooldownRemaining == 0 && warehouse.Profiles.maintainRemaining == 0)
			warehouse.ManagerSkill();

		for (int a = 0; a < mineShafts.Count; a++)
		{
			if (mineShafts[a].Profiles != null && mineShafts[a].Profiles.cooldownRemaining == 0 && mineShafts[a].Profiles.maintainRemaining == 0)
				mineShafts[a].ManagerSkill();
		}
	}

	public void CloseOverview()
	{
		overviews.Clear();
		graphic.ShowPopup(false, _EventGraphic.Dialog.Overview);
	}

	/// <summary>
	/// Targets add 1 when a manager becomes ready and subtract 1 when it boosts or leaves. With two
	/// ready managers the count is 2; one boosting leaves 1, and the icon stays. The icon is
	/// switched only when its state must change.
	/// </summary>
	public void ActiveManager(int value)
	{
		activeManager += value;

		if (activeManager < 0) activeManager = 0;

		if (!iconNotify.activeInHierarchy && activeManager > 0)
			iconNotify.SetActive(true);

		if (iconNotify.activeInHierarchy && activeManager == 0)
			iconNotify.SetActive(false);
	}

	/// <summary>
	/// The sell confirmation's widgets, with a border sprite and a label colour for each
	/// experience.
	/// </summary>
	[System.Serializable]
	public struct Confirm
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
		public Color juniorExperienceLabel;
		public Color seniorExperienceLabel;
		public Color executiveExperienceLabel;
	}

	/// <summary>
	/// One avatar per experience, looked up by GetManagerAvatar.
	/// </summary>
	[System.Serializable]
	public struct ManagerAvatar
	{
		public Sprite avatar;
		public Experience experience;
	}

	/// <summary>
	/// An enabled and a disabled icon per skill, chosen by GetSkillSprite.
	/// </summary>
	[System.Serializable]
	public struct SkillSprite
	{
		public Skill skill;
		public Sprite enabled;
		public Sprite disable;
	}
}
