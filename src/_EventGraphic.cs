/*
 * Writes event game state into Unity UI: main screen cash, idle income and a condition counter,
 * the offline collect and recollect popups, setting toggles, the complete popup, and the upgrade
 * popups for elevator, mine shaft and warehouse, where each setter switches on Position to reach
 * the matching struct of references. ShowPopup opens or closes the shared overlay with one dialog,
 * blocks camera dragging while open and records popupIsShow, which Update reads on Escape. Escape
 * either closes popups through _Events or opens a quit prompt that QuitGame or QuitCancel ends.
 * Awake binds the setting labels to Sound's mute callbacks.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class _EventGraphic : MonoBehaviour
{
	/// <summary>
	/// Scene references for the shared overlay and each dialog; quitPopup is shown only by the
	/// Escape handling in Update, never by ShowPopup.
	/// </summary>
	[Serializable]
	public struct Popup
	{
		public GameObject overlay;

		public GameObject exitPopup;

		public GameObject quitPopup;

		public GameObject boostPopup;

		public GameObject collectPopup;

		public GameObject settingPopup;

		public GameObject managerPopup;

		public GameObject overviewPopup;

		public GameObject elevatorPopup;

		public GameObject completePopup;

		public GameObject mineShaftPopup;

		public GameObject warehousePopup;

		public GameObject recollectPopup;
	}

	/// <summary>
	/// Labels on the main screen, filled by CashDisplay, IdleCashDisplay and ConditionDisplay.
	/// </summary>
	[Serializable]
	public struct MainScreen
	{
		public Text cash;

		public Text idleCash;

		public Text condition;
	}

	/// <summary>
	/// Offline earnings popup; claimButton and doubleButton are swapped by the two DoubleIdleCash
	/// methods.
	/// </summary>
	[Serializable]
	public struct CollectPopup
	{
		public Text offlineCash;

		public Text offlineTime;

		public Text doubleOfflineCash;

		public GameObject claimButton;

		public GameObject doubleButton;
	}

	[Serializable]
	public struct CompletePopup
	{
		public Text bonusPointLabel;

		public Text totalPointLabel;
	}

	[Serializable]
	public struct RecollectPopup
	{
		public Text offlineCash;

		public Text storageCash;
	}

	/// <summary>
	/// musicIcon and soundIcon switch between normalButton and disableButton in the mute display
	/// methods.
	/// </summary>
	[Serializable]
	public struct SettingPopup
	{
		public Text musicLabel;

		public Text soundLabel;

		public Image musicIcon;

		public Image soundIcon;

		public Sprite normalButton;

		public Sprite disableButton;
	}

	/// <summary>
	/// Each current value label has a bonus label showing the gain of the next upgrade; the slide
	/// rects are sized by LevelSlideDisplay and the children of upgradeSteps host upgradeHandle.
	/// </summary>
	[Serializable]
	public struct ElevatorPopup
	{
		[Header("Infomation")]
		public Text level;

		public Text nextBoostAtLevel;

		public RectTransform levelSlideInner;

		public RectTransform levelSlideOuter;

		[Header("Properties")]
		public Text movementSpeed;

		public Text bonusMovementSpeed;

		public Text load;

		public Text bonusLoad;

		public Text loadingSpeed;

		public Text bonusLoadingSpeed;

		public Text totalTransportation;

		public Text bonusTotalTransportation;

		[Header("Features")]
		public Text upgradePrice;

		public Text upgradeLevel;

		public Button upgradeButton;

		public RectTransform upgradeSteps;

		public RectTransform upgradeHandle;
	}

	/// <summary>
	/// Same layout as ElevatorPopup, with the mine shaft values filled by
	/// MineShaftPropertiesDisplay.
	/// </summary>
	[Serializable]
	public struct MineShaftPopup
	{
		[Header("Infomation")]
		public Text level;

		public Text nextBoostAtLevel;

		public RectTransform levelSlideInner;

		public RectTransform levelSlideOuter;

		[Header("Properties")]
		public Text totalExtraction;

		public Text bonusTotalExtraction;

		public Text miners;

		public Text bonusMiners;

		public Text walkingSpeed;

		public Text bonusWalkingSpeed;

		public Text miningSpeed;

		public Text bonusMiningSpeed;

		public Text workerCapacity;

		public Text bonusWorkerCapacity;

		[Header("Features")]
		public Text upgradePrice;

		public Text upgradeLevel;

		public Button upgradeButton;

		public RectTransform upgradeSteps;

		public RectTransform upgradeHandle;
	}

	/// <summary>
	/// Same layout as ElevatorPopup, with the warehouse values filled by
	/// WarehousePropertiesDisplay.
	/// </summary>
	[Serializable]
	public struct WarehousePopup
	{
		[Header("Infomation")]
		public Text level;

		public Text nextBoostAtLevel;

		public RectTransform levelSlideInner;

		public RectTransform levelSlideOuter;

		[Header("Properties")]
		public Text totalTransportation;

		public Text bonusTotalTransportation;

		public Text transporter;

		public Text bonusTransporter;

		public Text walkingSpeed;

		public Text bonusWalkingSpeed;

		public Text loadPerTransporter;

		public Text bonusloadPerTransporter;

		public Text loadingSpeed;

		public Text bonusLoadingSpeed;

		[Header("Features")]
		public Text upgradePrice;

		public Text upgradeLevel;

		public Button upgradeButton;

		public RectTransform upgradeSteps;

		public RectTransform upgradeHandle;
	}

	/// <summary>
	/// Each value selects one Popup field in ShowPopup; quitPopup has no value here.
	/// </summary>
	public enum Dialog
	{
		Exit,
		Boost,
		Setting,
		Manager,
		Collect,
		Elevator,
		Overview,
		Complete,
		Warehouse,
		MineShaft,
		Recollect
	}

	/// <summary>
	/// Its CanDrag is switched off by ShowPopup while a popup is open and back on when popups
	/// close.
	/// </summary>
	[SerializeField]
	private FlyCam flyCam;

	[SerializeField]
	private Popup popup;

	[SerializeField]
	private MainScreen mainScreen;

	[SerializeField]
	private CollectPopup collectPopup;

	[SerializeField]
	private SettingPopup settingPopup;

	[SerializeField]
	private CompletePopup completePopup;

	[SerializeField]
	private ElevatorPopup elevatorPopup;

	[SerializeField]
	private RecollectPopup recollectPopup;

	[SerializeField]
	private MineShaftPopup mineShaftPopup;

	[SerializeField]
	private WarehousePopup warehousePopup;

	/// <summary>
	/// Set when Escape opens the quit prompt and cleared only by QuitCancel, so repeated Escape
	/// presses do not reopen it or replay its sound.
	/// </summary>
	private bool exitIsShow;

	/// <summary>
	/// Last value passed to ShowPopup; Update also clears it after closing popups on Escape.
	/// </summary>
	private bool popupIsShow;

	/// <summary>
	/// Assigns rather than adds the two mute handlers, replacing any earlier ones, and needs
	/// Sound.instance to exist before this Awake runs.
	/// </summary>
	private void Awake()
	{
		Sound.instance.onMuteMusic = new Action<bool>(MusicButtonDisplay);
		Sound.instance.onMuteSound = new Action<bool>(SoundButtonDisplay);
	}

	/// <summary>
	/// The color tag around the total renders only when the Text has rich text enabled.
	/// </summary>
	public void CompleteDisplay(int bonusPoint, int totalPoint)
	{
		this.completePopup.bonusPointLabel.text = bonusPoint.ToString();
		this.completePopup.totalPointLabel.text = "Total Event Points:  <color=#F1FF00FF>" + totalPoint.ToString() + "</color>";
	}

	/// <summary>
	/// Both labels receive the same amount.
	/// </summary>
	public void RecollectDisplay(double leftCash)
	{
		this.recollectPopup.offlineCash.text = Utilities.ConvertCash(leftCash);
		this.recollectPopup.storageCash.text = Utilities.ConvertCash(leftCash);
	}

	/// <summary>
	/// This and DoubleIdleCashRefreshDisplay are opposites, each leaving exactly one of the claim
	/// and double buttons visible.
	/// </summary>
	public void DoubleIdleCashRewardedDisplay()
	{
		this.collectPopup.claimButton.SetActive(value: true);
		this.collectPopup.doubleButton.SetActive(value: false);
	}

	public void DoubleIdleCashRefreshDisplay()
	{
		this.collectPopup.claimButton.SetActive(value: false);
		this.collectPopup.doubleButton.SetActive(value: true);
	}

	/// <summary>
	/// The second label previews the doubled reward: 1500 offline cash puts ConvertCash(3000)
	/// beside it.
	/// </summary>
	public void OfflineCashDisplay(double offlineCash)
	{
		this.collectPopup.offlineCash.text = Utilities.ConvertCash(offlineCash);
		this.collectPopup.doubleOfflineCash.text = Utilities.ConvertCash(offlineCash * 2.0);
	}

	public void OfflineTimeDisplay(int offlineTime)
	{
		this.collectPopup.offlineTime.text = Utilities.ConvertTime(offlineTime);
	}

	/// <summary>
	/// Success only thanks the player and records tracking, granting nothing; a failed or
	/// unavailable ad shows the same notice.
	/// </summary>
	public void SupportUsAds()
	{
		if (MyAdvertisement.instance.IsReady())
		{
			MyAdvertisement.instance.ShowReward(delegate
			{
				Notify.instance.ShowNotification("Thank you for your support!!!");
				Tracking.instance.AdsRevenue("SupportUsAds");
			}, delegate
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

	public void CashDisplay(double cash)
	{
		this.mainScreen.cash.text = Utilities.ConvertCash(cash);
	}

	/// <summary>
	/// The suffix marks the amount as a per-second rate.
	/// </summary>
	public void IdleCashDisplay(double idleCash)
	{
		this.mainScreen.idleCash.text = Utilities.ConvertCash(idleCash) + "/s";
	}

	/// <summary>
	/// Plain counter text: 3 and 5 give "3/5".
	/// </summary>
	public void ConditionDisplay(int left, int right)
	{
		this.mainScreen.condition.text = left + "/" + right;
	}

	/// <summary>
	/// Only the overlay and the chosen dialog change, each SetActive called only when its active
	/// state differs from value. Other open dialogs are left as they are, yet camera dragging and
	/// popupIsShow follow this call's value.
	/// </summary>
	public void ShowPopup(bool value, Dialog dialog)
	{
		if ((value && !this.popup.overlay.activeInHierarchy) || (!value && this.popup.overlay.activeInHierarchy))
		{
			this.popup.overlay.SetActive(value);
		}
		// Each case repeats the overlay's change-only check for its own dialog.
		switch (dialog)
		{
		case Dialog.Exit:
			if ((value && !this.popup.exitPopup.activeInHierarchy) || (!value && this.popup.exitPopup.activeInHierarchy))
			{
				this.popup.exitPopup.SetActive(value);
			}
			break;
		case Dialog.Boost:
			if ((value && !this.popup.boostPopup.activeInHierarchy) || (!value && this.popup.boostPopup.activeInHierarchy))
			{
				this.popup.boostPopup.SetActive(value);
			}
			break;
		case Dialog.Setting:
			if ((value && !this.popup.settingPopup.activeInHierarchy) || (!value && this.popup.settingPopup.activeInHierarchy))
			{
				this.popup.settingPopup.SetActive(value);
			}
			break;
		case Dialog.Manager:
			if ((value && !this.popup.managerPopup.activeInHierarchy) || (!value && this.popup.managerPopup.activeInHierarchy))
			{
				this.popup.managerPopup.SetActive(value);
			}
			break;
		case Dialog.Collect:
			if ((value && !this.popup.collectPopup.activeInHierarchy) || (!value && this.popup.collectPopup.activeInHierarchy))
			{
				this.popup.collectPopup.SetActive(value);
			}
			break;
		case Dialog.Overview:
			if ((value && !this.popup.overviewPopup.activeInHierarchy) || (!value && this.popup.overviewPopup.activeInHierarchy))
			{
				this.popup.overviewPopup.SetActive(value);
			}
			break;
		case Dialog.Elevator:
			if ((value && !this.popup.elevatorPopup.activeInHierarchy) || (!value && this.popup.elevatorPopup.activeInHierarchy))
			{
				this.popup.elevatorPopup.SetActive(value);
			}
			break;
		case Dialog.Complete:
			if ((value && !this.popup.completePopup.activeInHierarchy) || (!value && this.popup.completePopup.activeInHierarchy))
			{
				this.popup.completePopup.SetActive(value);
			}
			break;
		case Dialog.MineShaft:
			if ((value && !this.popup.mineShaftPopup.activeInHierarchy) || (!value && this.popup.mineShaftPopup.activeInHierarchy))
			{
				this.popup.mineShaftPopup.SetActive(value);
			}
			break;
		case Dialog.Warehouse:
			if ((value && !this.popup.warehousePopup.activeInHierarchy) || (!value && this.popup.warehousePopup.activeInHierarchy))
			{
				this.popup.warehousePopup.SetActive(value);
			}
			break;
		case Dialog.Recollect:
			if ((value && !this.popup.recollectPopup.activeInHierarchy) || (!value && this.popup.recollectPopup.activeInHierarchy))
			{
				this.popup.recollectPopup.SetActive(value);
			}
			break;
		}
		this.flyCam.CanDrag = !value;
		this.popupIsShow = value;
	}

	/// <summary>
	/// value true, as passed by Sound's onMuteMusic, shows "MUSIC OFF" with the disabled sprite;
	/// false shows "MUSIC ON" with the normal one.
	/// </summary>
	public void MusicButtonDisplay(bool value)
	{
		settingPopup.musicLabel.text = ((!value) ? ("MUSIC ON") : ("MUSIC OFF"));
		settingPopup.musicIcon.sprite = ((!value) ? settingPopup.normalButton : settingPopup.disableButton);
	}

	/// <summary>
	/// Same mapping as MusicButtonDisplay, for the sound toggle.
	/// </summary>
	public void SoundButtonDisplay(bool value)
	{
		settingPopup.soundLabel.text = ((!value) ? ("SOUND ON") : ("SOUND OFF"));
		settingPopup.soundIcon.sprite = ((!value) ? settingPopup.normalButton : settingPopup.disableButton);
	}

	/// <summary>
	/// Any Position value outside the three cases changes nothing.
	/// </summary>
	public void LevelDisplay(int level, Position position)
	{
		switch (position)
		{
		case Position.Elevator:
			this.elevatorPopup.level.text = "Level " + level;
			break;
		case Position.MineShaft:
			this.mineShaftPopup.level.text = "Level " + level;
			break;
		case Position.Warehouse:
			this.warehousePopup.level.text = "Level " + level;
			break;
		}
	}

	/// <summary>
	/// At max level a fixed text replaces the next level number.
	/// </summary>
	public void NextBoostAtLevelDisplay(int nextLevel, int currentLevel, int maxLevel, Position position)
	{
		switch (position)
		{
		case Position.Elevator:
			this.elevatorPopup.nextBoostAtLevel.text = ((currentLevel == maxLevel) ? "Boost Maximium" : ("Next boost at level " + nextLevel));
			break;
		case Position.MineShaft:
			this.mineShaftPopup.nextBoostAtLevel.text = ((currentLevel == maxLevel) ? "Boost Maximium" : ("Next boost at level " + nextLevel));
			break;
		case Position.Warehouse:
			this.warehousePopup.nextBoostAtLevel.text = ((currentLevel == maxLevel) ? "Boost Maximium" : ("Next boost at level " + nextLevel));
			break;
		}
	}

	/// <summary>
	/// Bars are 300 wide and next equal to int.MaxValue fills both. Otherwise the outer bar is
	/// current's share of the span from last to next and the inner bar previews current plus step:
	/// last 25, next 50, current 30, step 10 gives outer 5/25 × 300 = 60 and inner 15/25 × 300 =
	/// 180. Both are clamped to 36..300, so a bar never drops below 36 and a preview past next
	/// stops at full width.
	/// </summary>
	public void LevelSlideDisplay(int current, int next, int last, int step, Position position)
	{
		switch (position)
		{
		case Position.Elevator:
			if (next == int.MaxValue)
			{
				this.elevatorPopup.levelSlideInner.sizeDelta = new Vector2(300f, this.elevatorPopup.levelSlideInner.sizeDelta.y);
				this.elevatorPopup.levelSlideOuter.sizeDelta = new Vector2(300f, this.elevatorPopup.levelSlideOuter.sizeDelta.y);
				break;
			}
			Vector2 elevatorInner = this.elevatorPopup.levelSlideInner.sizeDelta;
			elevatorInner.x = (float)(current + step - last) / (next - last) * 300f;
			elevatorInner.x = Mathf.Clamp(elevatorInner.x, 36f, 300f);
			this.elevatorPopup.levelSlideInner.sizeDelta = elevatorInner;
			Vector2 elevatorOuter = this.elevatorPopup.levelSlideOuter.sizeDelta;
			elevatorOuter.x = (float)(current - last) / (next - last) * 300f;
			elevatorOuter.x = Mathf.Clamp(elevatorOuter.x, 36f, 300f);
			this.elevatorPopup.levelSlideOuter.sizeDelta = elevatorOuter;
			break;
		case Position.MineShaft:
			if (next == int.MaxValue)
			{
				this.mineShaftPopup.levelSlideInner.sizeDelta = new Vector2(300f, this.mineShaftPopup.levelSlideInner.sizeDelta.y);
				this.mineShaftPopup.levelSlideOuter.sizeDelta = new Vector2(300f, this.mineShaftPopup.levelSlideOuter.sizeDelta.y);
				break;
			}
			Vector2 mineShaftInner = this.mineShaftPopup.levelSlideInner.sizeDelta;
			mineShaftInner.x = (float)(current + step - last) / (next - last) * 300f;
			mineShaftInner.x = Mathf.Clamp(mineShaftInner.x, 36f, 300f);
			this.mineShaftPopup.levelSlideInner.sizeDelta = mineShaftInner;
			Vector2 mineShaftOuter = this.mineShaftPopup.levelSlideOuter.sizeDelta;
			mineShaftOuter.x = (float)(current - last) / (next - last) * 300f;
			mineShaftOuter.x = Mathf.Clamp(mineShaftOuter.x, 36f, 300f);
			this.mineShaftPopup.levelSlideOuter.sizeDelta = mineShaftOuter;
			break;
		case Position.Warehouse:
			if (next == int.MaxValue)
			{
				this.warehousePopup.levelSlideInner.sizeDelta = new Vector2(300f, this.warehousePopup.levelSlideInner.sizeDelta.y);
				this.warehousePopup.levelSlideOuter.sizeDelta = new Vector2(300f, this.warehousePopup.levelSlideOuter.sizeDelta.y);
				break;
			}
			Vector2 warehouseInner = this.warehousePopup.levelSlideInner.sizeDelta;
			warehouseInner.x = (float)(current + step - last) / (next - last) * 300f;
			warehouseInner.x = Mathf.Clamp(warehouseInner.x, 36f, 300f);
			this.warehousePopup.levelSlideInner.sizeDelta = warehouseInner;
			Vector2 warehouseOuter = this.warehousePopup.levelSlideOuter.sizeDelta;
			warehouseOuter.x = (float)(current - last) / (next - last) * 300f;
			warehouseOuter.x = Mathf.Clamp(warehouseOuter.x, 36f, 300f);
			this.warehousePopup.levelSlideOuter.sizeDelta = warehouseOuter;
			break;
		}
	}

	/// <summary>
	/// price arrives already formatted by the caller.
	/// </summary>
	public void UpgradePriceDisplay(string price, Position position)
	{
		switch (position)
		{
		case Position.Elevator:
			this.elevatorPopup.upgradePrice.text = price;
			break;
		case Position.MineShaft:
			this.mineShaftPopup.upgradePrice.text = price;
			break;
		case Position.Warehouse:
			this.warehousePopup.upgradePrice.text = price;
			break;
		}
	}

	/// <summary>
	/// Only interactability changes; the button stays visible.
	/// </summary>
	public void UpgradeButtonDisplay(bool upgrade, Position position)
	{
		switch (position)
		{
		case Position.Elevator:
			this.elevatorPopup.upgradeButton.interactable = upgrade;
			break;
		case Position.MineShaft:
			this.mineShaftPopup.upgradeButton.interactable = upgrade;
			break;
		case Position.Warehouse:
			this.warehousePopup.upgradeButton.interactable = upgrade;
			break;
		}
	}

	/// <summary>
	/// Level 10 shows "x10 Level".
	/// </summary>
	public void UpgradeLevelDisplay(int level, Position position)
	{
		switch (position)
		{
		case Position.Elevator:
			this.elevatorPopup.upgradeLevel.text = "x" + level + " Level";
			break;
		case Position.MineShaft:
			this.mineShaftPopup.upgradeLevel.text = "x" + level + " Level";
			break;
		case Position.Warehouse:
			this.warehousePopup.upgradeLevel.text = "x" + level + " Level";
			break;
		}
	}

	/// <summary>
	/// Maps the step sizes 1, 10 and 50 to children 0, 1 and 2 of upgradeSteps and every other step
	/// to child 3, so upgradeSteps needs at least four children.
	/// </summary>
	public void UpgradeStepDisplay(int step, Position position)
	{
		int siblingIndex = 0;
		switch (step)
		{
		case 1:
			siblingIndex = 0;
			break;
		case 10:
			siblingIndex = 1;
			break;
		case 50:
			siblingIndex = 2;
			break;
		default:
			siblingIndex = 3;
			break;
		}
		switch (position)
		{
		case Position.Elevator:
			// The handle is moved under the chosen child, centered on it, and made its first
			// sibling so it draws behind that child's other elements.
			this.elevatorPopup.upgradeHandle.SetParent(this.elevatorPopup.upgradeSteps.GetChild(siblingIndex));
			this.elevatorPopup.upgradeHandle.localPosition = Vector3.zero;
			this.elevatorPopup.upgradeHandle.SetAsFirstSibling();
			break;
		case Position.MineShaft:
			this.mineShaftPopup.upgradeHandle.SetParent(this.mineShaftPopup.upgradeSteps.GetChild(siblingIndex));
			this.mineShaftPopup.upgradeHandle.localPosition = Vector3.zero;
			this.mineShaftPopup.upgradeHandle.SetAsFirstSibling();
			break;
		case Position.Warehouse:
			this.warehousePopup.upgradeHandle.SetParent(this.warehousePopup.upgradeSteps.GetChild(siblingIndex));
			this.warehousePopup.upgradeHandle.localPosition = Vector3.zero;
			this.warehousePopup.upgradeHandle.SetAsFirstSibling();
			break;
		}
	}

	/// <summary>
	/// Each bonus label is upgrade minus current with a "+" prefix: transporter 3 upgrading to 4
	/// shows "+1". Rates pass through ConvertCash and gain "/s".
	/// </summary>
	public void WarehousePropertiesDisplay(_EventWarehouse.Properties current, _EventWarehouse.Properties upgrade)
	{
		this.warehousePopup.loadingSpeed.text = Utilities.ConvertCash(current.loadingSpeed) + "/s";
		this.warehousePopup.bonusLoadingSpeed.text = "+" + Utilities.ConvertCash(upgrade.loadingSpeed - current.loadingSpeed);
		this.warehousePopup.loadPerTransporter.text = Utilities.ConvertCash(current.loadPerTransporter);
		this.warehousePopup.bonusloadPerTransporter.text = "+" + Utilities.ConvertCash(upgrade.loadPerTransporter - current.loadPerTransporter);
		this.warehousePopup.walkingSpeed.text = current.walkingSpeed.ToString();
		this.warehousePopup.bonusWalkingSpeed.text = "+" + (upgrade.walkingSpeed - current.walkingSpeed);
		this.warehousePopup.transporter.text = current.transporter.ToString();
		this.warehousePopup.bonusTransporter.text = "+" + (upgrade.transporter - current.transporter);
		this.warehousePopup.totalTransportation.text = Utilities.ConvertCash(current.totalTransportation) + "/s";
		this.warehousePopup.bonusTotalTransportation.text = "+" + Utilities.ConvertCash(upgrade.totalTransportation - current.totalTransportation);
	}

	/// <summary>
	/// Overwrites what the other setters last wrote for that position; a later UpgradePriceDisplay
	/// or UpgradeButtonDisplay call for it would undo this.
	/// </summary>
	public void MaxLevel(Position position)
	{
		switch (position)
		{
		case Position.MineShaft:
			this.mineShaftPopup.upgradeButton.interactable = false;
			this.mineShaftPopup.nextBoostAtLevel.text = "Boost Maximium";
			this.mineShaftPopup.upgradeLevel.text = "Max";
			this.mineShaftPopup.upgradePrice.text = 0.ToString();
			break;
		case Position.Elevator:
			this.elevatorPopup.upgradeButton.interactable = false;
			this.elevatorPopup.nextBoostAtLevel.text = "Boost Maximium";
			this.elevatorPopup.upgradeLevel.text = "Max";
			this.elevatorPopup.upgradePrice.text = 0.ToString();
			break;
		case Position.Warehouse:
			this.warehousePopup.upgradeButton.interactable = false;
			this.warehousePopup.nextBoostAtLevel.text = "Boost Maximium";
			this.warehousePopup.upgradeLevel.text = "Max";
			this.warehousePopup.upgradePrice.text = 0.ToString();
			break;
		}
	}

	/// <summary>
	/// The speed gain is rounded to two decimals, so a difference of 0.123 shows "+0.12"; load and
	/// rate values go through ConvertCash.
	/// </summary>
	public void ElevatorPropertiesDisplay(_EventElevator.Properties current, _EventElevator.Properties upgrade)
	{
		this.elevatorPopup.load.text = Utilities.ConvertCash(current.load);
		this.elevatorPopup.bonusLoad.text = "+" + Utilities.ConvertCash(upgrade.load - current.load);
		this.elevatorPopup.movementSpeed.text = current.movementSpeed.ToString();
		this.elevatorPopup.bonusMovementSpeed.text = "+" + System.Math.Round(upgrade.movementSpeed - current.movementSpeed, 2);
		this.elevatorPopup.loadingSpeed.text = Utilities.ConvertCash(current.loadingSpeed) + "/s";
		this.elevatorPopup.bonusLoadingSpeed.text = "+" + Utilities.ConvertCash(upgrade.loadingSpeed - current.loadingSpeed);
		this.elevatorPopup.totalTransportation.text = Utilities.ConvertCash(current.totalTransportation) + "/s";
		this.elevatorPopup.bonusTotalTransportation.text = "+" + Utilities.ConvertCash(upgrade.totalTransportation - current.totalTransportation);
	}

	/// <summary>
	/// miners and walkingSpeed are shown as raw numbers and their gains as plain differences; the
	/// other values go through ConvertCash.
	/// </summary>
	public void MineShaftPropertiesDisplay(_EventMineShaft.Properties current, _EventMineShaft.Properties upgrade)
	{
		this.mineShaftPopup.totalExtraction.text = Utilities.ConvertCash(current.totalExtraction) + "/s";
		this.mineShaftPopup.bonusTotalExtraction.text = "+" + Utilities.ConvertCash(upgrade.totalExtraction - current.totalExtraction);
		this.mineShaftPopup.miners.text = current.miners.ToString();
		this.mineShaftPopup.bonusMiners.text = "+" + (upgrade.miners - current.miners);
		this.mineShaftPopup.walkingSpeed.text = current.walkingSpeed.ToString();
		this.mineShaftPopup.bonusWalkingSpeed.text = "+" + (upgrade.walkingSpeed - current.walkingSpeed);
		this.mineShaftPopup.miningSpeed.text = Utilities.ConvertCash(current.miningSpeed) + "/s";
		this.mineShaftPopup.bonusMiningSpeed.text = "+" + Utilities.ConvertCash(upgrade.miningSpeed - current.miningSpeed);
		this.mineShaftPopup.workerCapacity.text = Utilities.ConvertCash(current.workerCapacity);
		this.mineShaftPopup.bonusWorkerCapacity.text = "+" + Utilities.ConvertCash(upgrade.workerCapacity - current.workerCapacity);
	}

	/// <summary>
	/// Escape closes all popups through _Events when one is open, except while the complete or
	/// collect popup is showing. In that case, or when none is open, it shows the quit prompt once
	/// until QuitCancel.
	/// </summary>
	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			if (this.popupIsShow && !this.popup.completePopup.activeInHierarchy && !this.popup.collectPopup.activeInHierarchy)
			{
				_Events.instance.CloseAllPopup();
				this.flyCam.CanDrag = true;
				this.popupIsShow = false;
			}
			else if (!this.exitIsShow)
			{
				// The quit prompt shares the overlay but is tracked by exitIsShow, so popupIsShow
				// and camera dragging are left unchanged.
				this.exitIsShow = true;
				this.popup.overlay.SetActive(value: true);
				this.popup.quitPopup.SetActive(value: true);
				Sound.instance.Play("Popup");
			}
		}
	}

	/// <summary>
	/// Application.Quit has no effect in the Unity editor.
	/// </summary>
	public void QuitGame()
	{
		Application.Quit();
	}

	/// <summary>
	/// Turns the overlay off unconditionally, including when a popup underneath still uses it, and
	/// leaves popupIsShow as it was.
	/// </summary>
	public void QuitCancel()
	{
		this.exitIsShow = false;
		this.popup.overlay.SetActive(value: false);
		this.popup.quitPopup.SetActive(value: false);
	}
}
