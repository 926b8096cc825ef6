/*
 * Runs the manager screens: hiring, assigning, unassigning and selling managers for the elevator,
 * the warehouse and the mine shaft that opened the popup, plus an overview popup that lists every
 * position. One of the ManagerPropertiesDisplay overloads must run first. It sets the display flag
 * that HireManager, UpdateHireManager and Assign branch on, and it fills the assigned and
 * unassigned lists from the shared profiles list using pooled profile items. CloseManagerPopup
 * sends every pooled item back and resets the flags. Selling takes two steps: SellConfirm stores
 * the target profile and its item, and Sell or CloseConfirm uses them and clears them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class _Manager : MonoBehaviour
{
	/// <summary>
	/// The three display flags record which position the open manager popup belongs to. Each
	/// ManagerPropertiesDisplay overload sets one of them, and CloseManagerPopup resets them all.
	/// </summary>
	public bool ElevatorManagerDisplay { get { return elevatorManagerDisplay; } }
	public bool MineShaftManagerDisplay { get { return mineShaftManagerDisplay; } }
	public bool WarehouseManagerDisplay { get { return warehouseManagerDisplay; } }
	/// <summary>
	/// Counter adjusted by ActiveManager, clamped at zero, that decides whether iconNotify is
	/// shown.
	/// </summary>
	private int activeManager;
	/// <summary>
	/// Hire counts per position. They are passed to GetManagerPrice and incremented after every
	/// hire of that position, free hires included.
	/// </summary>
	private int elevatorRecruitment;
	private int warehouseRecruitment;
	private int mineShaftRecruitment;
	/// <summary>
	/// Set by SellConfirm, read by Sell and cleared by CloseConfirm.
	/// </summary>
	private Profile targetSell;
	private GameObject targetItem;
	/// <summary>
	/// cache holds the unassigned profiles of the position being displayed; profiles holds every
	/// hired manager that has not been sold.
	/// </summary>
	private List<Profile> cache;
	private List<Profile> profiles;
	/// <summary>
	/// Every profile item ever instantiated; CreateProfile reuses the inactive ones.
	/// </summary>
	private List<GameObject> pools;
	private List<_OverviewItem> overviews;
	/// <summary>
	/// Refreshed from the controller in OverviewDisplay and CheckActiveAll; ActiveAllManager uses
	/// whatever was last stored.
	/// </summary>
	private List<_MineShaft> mineShafts;
	private _MineShaft targetMineShaft;
	private bool elevatorManagerDisplay;
	private bool mineShaftManagerDisplay;
	private bool warehouseManagerDisplay;
	[SerializeField] private _Graphic graphic;
	[SerializeField] private _Elevator elevator;
	[SerializeField] private _Warehouse warehouse;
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
	public static _Manager instance = null;

	private void Awake()
	{
		instance = this;
		cache = new List<Profile>();
		profiles = new List<Profile>();
		pools = new List<GameObject>();
		overviews = new List<_OverviewItem>();
		mineShafts = new List<_MineShaft>();
	}

	/// <summary>
	/// If no entry matches the skill, Array.Find returns a default struct, so the sprite returned
	/// is null.
	/// </summary>
	public Sprite GetSkillSprite(Skill skill, bool enabled)
	{
		SkillSprite sprite = Array.Find(skillSprite, target => target.skill == skill);

		return enabled ? sprite.enabled : sprite.disable;
	}

	public Sprite GetManagerAvatar(Experience experience)
	{
		return Array.Find(managerAvatar, target => target.experience == experience).avatar;
	}

	/// <summary>
	/// Stores the shaft so that HireManager, Assign and Unassign act on it. The shaft's current
	/// manager goes into the assigned list, and the unassigned mine shaft managers go into the
	/// other list. CreateProfile puts each new item first, so the last cached profile ends up at
	/// the top.
	/// </summary>
	public void ManagerPropertiesDisplay(_MineShaft mineShaft)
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

		_Controller.instance.CheckHireManager();
		graphic.ShowPopup(true, _Graphic.Dialog.Manager);
	}

	/// <summary>
	/// Same flow as the shaft overload, for the single serialized elevator, so no target needs
	/// storing.
	/// </summary>
	public void ManagerPropertiesDisplay(_Elevator elevator)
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

		_Controller.instance.CheckHireManager();
		graphic.ShowPopup(true, _Graphic.Dialog.Manager);
	}

	/// <summary>
	/// Same flow as the shaft overload, for the single serialized warehouse.
	/// </summary>
	public void ManagerPropertiesDisplay(_Warehouse warehouse)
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

		_Controller.instance.CheckHireManager();
		graphic.ShowPopup(true, _Graphic.Dialog.Manager);
	}

	/// <summary>
	/// Hires one manager for the displayed position. A paid hire is priced from that position's
	/// hire count. With noJunior the cost stays 0, so the closing SetCash(-cost) charges nothing.
	/// If the position has no manager, the new one is installed straight away; otherwise it lands
	/// in the unassigned list.
	/// </summary>
	public void HireManager(bool noJunior)
	{
		double cost = 0;
		Profile profile = null;

		if (mineShaftManagerDisplay)
		{
			if (!noJunior)
				cost = _System.instance.GetManagerPrice(mineShaftRecruitment, Position.MineShaft);

			// Draws a profile at the given cost. With noJunior it keeps drawing until the
			// experience is not Junior.
			do profile = _System.instance.GetManagerProfile(Position.MineShaft, cost);
			while (noJunior && profile.experience == Experience.Junior);

			// An empty slot is filled at once: the profile is marked assigned, takes the shaft's
			// floor and is shown in the assigned list.
			if (targetMineShaft.Profiles == null)
			{
				profile.assign = true;
				profile.floor = targetMineShaft.Property.floor;
				CreateProfile(assignContent.transform, profile);
				targetMineShaft.Profiles = profile;
				targetMineShaft.ManagerAssign();
			}
			else CreateProfile(unassignContent.transform, profile);

			// Incremented after pricing, so the next quote for this position uses a count one
			// higher.
			mineShaftRecruitment++;
			profiles.Add(profile);
		}

		if (elevatorManagerDisplay)
		{
			if (!noJunior)
				cost = _System.instance.GetManagerPrice(elevatorRecruitment, Position.Elevator);

			do profile = _System.instance.GetManagerProfile(Position.Elevator, cost);
			while (noJunior && profile.experience == Experience.Junior);

			if (elevator.Profiles == null)
			{
				profile.assign = true;
				CreateProfile(assignContent.transform, profile);
				elevator.Profiles = profile;
				elevator.ManagerAssign();
			}
			else CreateProfile(unassignContent.transform, profile);

			elevatorRecruitment++;
			profiles.Add(profile);
		}

		if (warehouseManagerDisplay)
		{
			if (!noJunior)
				cost = _System.instance.GetManagerPrice(warehouseRecruitment, Position.Warehouse);

			do profile = _System.instance.GetManagerProfile(Position.Warehouse, cost);
			while (noJunior && profile.experience == Experience.Junior);

			if (warehouse.Profiles == null)
			{
				profile.assign = true;
				CreateProfile(assignContent.transform, profile);
				warehouse.Profiles = profile;
				warehouse.ManagerAssign();
			}
			else CreateProfile(unassignContent.transform, profile);

			warehouseRecruitment++;
			profiles.Add(profile);
		}

		// The charge is the cost computed in the last flagged block, which is the hire price when
		// one flag is set.
		_Controller.instance.SetCash(-cost);
		_Controller.instance.UpdateIdleCash();
		Sound.instance.Play("Paper");
	}

	/// <summary>
	/// Rewarded-ad hire. On success it hires for free with Juniors excluded. If no ad is ready, or
	/// the reward callback fails, a notification is shown instead.
	/// </summary>
	public void HireManagerNoJunior()
	{
		if (MyAdvertisement.instance.IsReady())
		{
			MyAdvertisement.instance.ShowReward(() =>
			{
				HireManager(true);
				Tracking.instance.AdsRevenue("HireManagerMission");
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
	/// Quotes the next hire. When several flags are set, the last flagged position wins. The button
	/// is enabled only if cash covers the price: cash 500 against a cost of 600 disables it.
	/// </summary>
	public void UpdateHireManager(double cash)
	{
		double cost = 0;

		if (elevatorManagerDisplay)
			cost = _System.instance.GetManagerPrice(elevatorRecruitment, Position.Elevator);

		if (mineShaftManagerDisplay)
			cost = _System.instance.GetManagerPrice(mineShaftRecruitment, Position.MineShaft);

		if (warehouseManagerDisplay)
			cost = _System.instance.GetManagerPrice(warehouseRecruitment, Position.Warehouse);

		hireButton.interactable = cash >= cost;
		hirePriceLabel.text = Utilities.ConvertCash(cost);
	}

	/// <summary>
	/// When the slot is empty, the profile is installed, and for shaft and elevator a skill
	/// callback is attached. When the slot is taken, the item at index 0 of the assigned list
	/// belongs to the current manager, because that list holds the single assigned item. Its
	/// Unassign is called before the new item is created at index 0.
	/// </summary>
	public void Assign(Profile profile, Position position)
	{
		switch (position)
		{
			case Position.MineShaft:
				if (targetMineShaft.Profiles == null)
				{
					profile.floor = targetMineShaft.Property.floor;
					CreateProfile(assignContent.transform, profile);
					// The skill callback is attached only when the slot was empty; replacing a
					// manager keeps whatever callback the new profile already had. It is bound to
					// this shaft, not to targetMineShaft, which is cleared when the popup closes.
					_MineShaft mineShaft = targetMineShaft;
					profile.skillAction = () =>
					{
						mineShaft.ManagerSkill();
					};
					targetMineShaft.Profiles = profile;
					targetMineShaft.ManagerAssign();
					_Controller.instance.UpdateIdleCash();
				}
				else
				{
					profile.floor = targetMineShaft.Property.floor;
					// Removes the existing manager's item first, so GetChild(0) still points at it
					// and not at the new item.
					assignContent.GetChild(0).GetComponent<_ProfileItem>().Unassign();
					CreateProfile(assignContent.transform, profile);
					targetMineShaft.Profiles = profile;
					targetMineShaft.ManagerAssign();
				}

				break;
			case Position.Elevator:
				if (elevator.Profiles == null)
				{
					CreateProfile(assignContent.transform, profile);
					profile.skillAction = () =>
					{
						elevator.ManagerSkill();
					};
					elevator.Profiles = profile;
					elevator.ManagerAssign();
					_Controller.instance.UpdateIdleCash();
				}
				else
				{
					assignContent.GetChild(0).GetComponent<_ProfileItem>().Unassign();
					CreateProfile(assignContent.transform, profile);
					elevator.Profiles = profile;
					elevator.ManagerAssign();
				}

				break;
			case Position.Warehouse:
				if (warehouse.Profiles == null)
				{
					CreateProfile(assignContent.transform, profile);
					warehouse.Profiles = profile;
					warehouse.ManagerAssign();
					_Controller.instance.UpdateIdleCash();
				}
				else
				{
					assignContent.GetChild(0).GetComponent<_ProfileItem>().Unassign();
					CreateProfile(assignContent.transform, profile);
					warehouse.Profiles = profile;
					warehouse.ManagerAssign();
				}

				break;
		}

		_Controller.instance.UpdateIdleCash();
	}

	/// <summary>
	/// Tells the matching position to drop its manager and shows the profile in the unassigned
	/// list. The mine shaft case relies on targetMineShaft, which is set only while a shaft popup
	/// is open.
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
		_Controller.instance.UpdateIdleCash();
	}

	/// <summary>
	/// Fills the confirm popup for the chosen profile. UpgradeCost shows a percentage reduction,
	/// and the other listed skills show a multiplier. A skill not listed leaves the previous
	/// effective text in place.
	/// </summary>
	public void SellConfirm(Profile profile, GameObject profileItem)
	{
		targetSell = profile;
		targetItem = profileItem;
		confirm.duration.text = "Duration: " + Utilities.ConvertTime(targetSell.maintain);

		switch (targetSell.skill)
		{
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
		// Enum.GetName yields the member name, such as "Senior", as the label.
		confirm.experience.text = Enum.GetName(typeof(Experience), targetSell.experience);
		confirm.price.text = Utilities.ConvertCash(targetSell.price);
		confirm.skillIcon.sprite = GetSkillSprite(targetSell.skill, true);
		confirm.skillIcon.SetNativeSize();
		overlay.SetActive(true);
		confirmPopup.SetActive(true);
	}

	/// <summary>
	/// Rewarded-ad sale: on success it sells with factor 1, which is full price.
	/// </summary>
	public void WatchAdsToSellFullPrice()
	{
		if (MyAdvertisement.instance.IsReady())
		{
			MyAdvertisement.instance.ShowReward(() =>
			{
				Sell(1);
				Tracking.instance.AdsRevenue("SellManagerMission");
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
	/// Divides the stored price by factor and rounds. Math.Round rounds halves to even by default,
	/// so price 1005 with factor 2 gives 502.5, which becomes 502. Hiding the item makes it
	/// inactive, so CreateProfile can reuse it.
	/// </summary>
	public void Sell(int factor)
	{
		double price = Math.Round(targetSell.price / factor);
		_Controller.instance.SetCash(price);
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
	/// Reuses the first inactive pooled item, or else instantiates one and adds it to the pool.
	/// SetAsFirstSibling places the item at index 0, which Assign relies on when it reads
	/// GetChild(0).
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
		item.GetComponent<_ProfileItem>().Initialize(profile);
	}

	/// <summary>
	/// Moves every pooled item under profileItemPool and deactivates it, so all items become
	/// reusable for the next popup. targetMineShaft is cleared only when a shaft popup was open.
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

		graphic.ShowPopup(false, _Graphic.Dialog.Manager);
	}

	/// <summary>
	/// Instantiates a new row for the elevator, the warehouse and then each mine shaft, in that
	/// order, and keeps each row's component in overviews. The total counts only mine shaft
	/// extraction: shafts at 10 and 15 show 25 per second, formatted by ConvertCash.
	/// </summary>
	public void OverviewDisplay()
	{
		GameObject row = null;
		double totalExtraction = 0;

		row = Instantiate(overviewItem, overviewContent);
		overviews.Add(row.GetComponent<_OverviewItem>());
		overviews[overviews.Count - 1].Initialize(elevator.Profiles, Position.Elevator, elevator.Property.totalTransportation, elevator.Property.level);

		row = Instantiate(overviewItem, overviewContent);
		overviews.Add(row.GetComponent<_OverviewItem>());
		overviews[overviews.Count - 1].Initialize(warehouse.Profiles, Position.Warehouse, warehouse.Property.totalTransportation, warehouse.Property.level);

		mineShafts = _Controller.instance.MineShafts;

		for (int a = 0; a < mineShafts.Count; a++)
		{
			row = Instantiate(overviewItem, overviewContent);
			overviews.Add(row.GetComponent<_OverviewItem>());
			overviews[overviews.Count - 1].Initialize(mineShafts[a].Profiles, Position.MineShaft, mineShafts[a].Property.totalExtraction, mineShafts[a].Property.level);
			totalExtraction += mineShafts[a].Property.totalExtraction;
		}

		totalExtractionLabel.text = Utilities.ConvertCash(totalExtraction) + "/s";
		CheckActiveAll();
		graphic.ShowPopup(true, _Graphic.Dialog.Overview);
	}

	/// <summary>
	/// A manager is ready when one is present and both cooldownRemaining and maintainRemaining are
	/// zero. The button is enabled if any position has a ready manager.
	/// </summary>
	public void CheckActiveAll()
	{
		int readyCount = 0;

		if (elevator.Profiles != null && elevator.Profiles.cooldownRemaining == 0 && elevator.Profiles.maintainRemaining == 0)
			readyCount++;

		if (warehouse.Profiles != null && warehouse.Profiles.cooldownRemaining == 0 && warehouse.Profiles.maintainRemaining == 0)
			readyCount++;

		mineShafts = _Controller.instance.MineShafts;

		for (int a = 0; a < mineShafts.Count; a++)
		{
			if (mineShafts[a].Profiles != null && mineShafts[a].Profiles.cooldownRemaining == 0 && mineShafts[a].Profiles.maintainRemaining == 0)
				readyCount++;
		}

		activeButton.interactable = readyCount > 0;
	}

	/// <summary>
	/// Disables the button, calls Active on every overview row, and then fires the skill of each
	/// manager that passes the same ready test as CheckActiveAll. Mine shafts come from the list as
	/// last refreshed.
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

	/// <summary>
	/// Empties the row list, so the next OverviewDisplay starts a fresh list for ActiveAllManager
	/// to walk.
	/// </summary>
	public void CloseOverview()
	{
		overviews.Clear();
		graphic.ShowPopup(false, _Graphic.Dialog.Overview);
	}

	/// <summary>
	/// Adds value to the counter and clamps it at zero. The icon is shown while the count is above
	/// zero and hidden at zero: 1 plus -2 gives -1, which is clamped to 0 and hides the icon.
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
	/// Widgets of the sell confirm popup, plus the border sprites and label colors per experience
	/// that SellConfirm applies.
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
	/// Lookup entry used by GetManagerAvatar.
	/// </summary>
	[System.Serializable]
	public struct ManagerAvatar
	{
		public Sprite avatar;
		public Experience experience;
	}

	/// <summary>
	/// Enabled and disabled sprites of one skill, used by GetSkillSprite.
	/// </summary>
	[System.Serializable]
	public struct SkillSprite
	{
		public Skill skill;
		public Sprite enabled;
		public Sprite disable;
	}
}
