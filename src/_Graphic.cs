/*
 * Drives the game's UI canvas: it opens and closes modal dialogs behind a shared overlay, and
 * writes cash, level, upgrade and property values into Text, Image, Button and RectTransform
 * references wired in the Inspector through the serializable structs. Callers pass a Position to
 * pick the elevator, mine shaft or warehouse panel, and each display method writes only to that
 * panel. ShowPopup and the Escape handler in Update share popupIsShow and flyCam.CanDrag, so
 * camera dragging is blocked while a dialog is open. The quit confirmation is tracked apart from
 * that by exitIsShow and is cleared only by QuitCancel.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Methods here only read or write UI; game values arrive already computed as arguments. Amounts
/// such as cash and rates are formatted by Utilities.ConvertCash, while levels and plain counts use
/// ToString.
/// </summary>
public class _Graphic : MonoBehaviour
{
    /// <summary>
    /// Root objects of each dialog. overlay is the shared backdrop set by every ShowPopup call, and
    /// quitPopup is driven only by Update and QuitCancel, never through the Dialog enum.
    /// </summary>
    [Serializable]
    public struct Popup
    {
        public GameObject overlay;

        public GameObject exitPopup;

        public GameObject quitPopup;

        public GameObject boostPopup;

        public GameObject settingPopup;

        public GameObject managerPopup;

        public GameObject overviewPopup;

        public GameObject elevatorPopup;

        public GameObject completePopup;

        public GameObject mineShaftPopup;

        public GameObject warehousePopup;
    }

    [Serializable]
    public struct MainScreen
    {
        public Text cash;

        public Text idleCash;

        public Text condition;
    }

    /// <summary>
    /// normalButton and disableButton are the two sprites that the mute display methods swap onto
    /// musicIcon and soundIcon.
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
    /// levelSlideInner and levelSlideOuter are bars whose widths LevelSlideDisplay sets on a
    /// 300-unit scale. upgradeSteps must have at least four children, because UpgradeStepDisplay
    /// reparents upgradeHandle under child 0 to 3.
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
    /// Same layout contract as ElevatorPopup; the property texts are filled by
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
    /// Same layout contract as ElevatorPopup. walkingSpeed, transporter and loadPerTransporter
    /// receive the warehouse's conveyorSpeed, box and loadPerBox values.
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
    /// Filled by CompleteDisplay; rewardButton is shown or hidden rather than disabled.
    /// </summary>
    [Serializable]
    public struct CompletePopup
    {
        public Text cashLabel;

        public Text superCashLabel;

        public GameObject rewardButton;
    }

    /// <summary>
    /// Selects which dialog ShowPopup toggles. Each member maps to one Popup field, and no member
    /// refers to quitPopup.
    /// </summary>
    public enum Dialog
    {
        Exit,
        Boost,
        Setting,
        Manager,
        Elevator,
        Overview,
        Complete,
        Warehouse,
        MineShaft,
    }

    [SerializeField]
    private _Graphic.Popup popup;

    [SerializeField]
    private _Graphic.MainScreen mainScreen;

    [SerializeField]
    private _Graphic.SettingPopup settingPopup;

    [SerializeField]
    private _Graphic.ElevatorPopup elevatorPopup;

    [SerializeField]
    private _Graphic.CompletePopup completePopup;

    [SerializeField]
    private _Graphic.MineShaftPopup mineShaftPopup;

    [SerializeField]
    private _Graphic.WarehousePopup warehousePopup;

    [SerializeField]
    private FlyCam flyCam;

    /// <summary>
    /// True while the quit confirmation is up. It stops a repeated Escape from opening it again and
    /// is reset only by QuitCancel.
    /// </summary>
    private bool exitIsShow;

    /// <summary>
    /// Holds the value of the last ShowPopup call and is cleared by the Escape handler. It decides
    /// whether Escape closes dialogs or asks to quit.
    /// </summary>
    private bool popupIsShow;

    private void Awake()
    {
        // Assignment replaces any handler already stored on Sound. Sound.instance must exist
        // before this Awake runs, or the lines throw.
        Sound.instance.onMuteMusic = MusicButtonDisplay;
        Sound.instance.onMuteSound = SoundButtonDisplay;
    }

    public void SupportUsAds()
    {
        if (MyAdvertisement.instance.IsReady())
        {
            // The first callback thanks the player and records ad revenue. The second shows the
            // same notice and sound as the not-ready branch below.
            MyAdvertisement.instance.ShowReward(() => {
                Notify.instance.ShowNotification("Thank you for your support!!!");
                Tracking.instance.AdsRevenue("SupportUsAds");
            }, () => {
                Notify.instance.ShowNotification("No video rewarded.");
                Sound.instance.Play("Notification");
            });
        }
        else
        {
            // With no ad ready, nothing is shown and the same fallback notice plays at once.
            Notify.instance.ShowNotification("No video rewarded.");
            Sound.instance.Play("Notification");
        }
    }

    /// <summary>
    /// cash goes through ConvertCash, while superCash is printed as a plain integer. reward only
    /// shows or hides the reward button.
    /// </summary>
    public void CompleteDisplay(double cash, int superCash, bool reward)
    {
        completePopup.cashLabel.text = Utilities.ConvertCash(cash);
        completePopup.superCashLabel.text = superCash.ToString();
        completePopup.rewardButton.SetActive(reward);
    }

    public void CashDisplay(double cash)
    {
        mainScreen.cash.text = Utilities.ConvertCash(cash);
    }

    public void IdleCashDisplay(double idleCash)
    {
        // Example: an idle rate formatted as "1.5K" would read "1.5K/s".
        mainScreen.idleCash.text = Utilities.ConvertCash(idleCash) + "/s";
    }

    /// <summary>
    /// Example: left 3 and right 10 give "3/10".
    /// </summary>
    public void ConditionDisplay(int left, int right)
    {
        mainScreen.condition.text = left.ToString() + "/" + right.ToString();
    }

    public void ShowPopup(bool value, Dialog dialog)
    {
        // The SetActive call is skipped when the overlay already matches. Passing false hides the
        // shared overlay even if another dialog is still active.
        if ((value && !popup.overlay.activeInHierarchy) || (!value && popup.overlay.activeInHierarchy))
        {
            popup.overlay.SetActive(value);
        }

        // Only the dialog named by the argument changes, so opening one does not close another.
        switch (dialog)
        {
            case Dialog.Exit:
                {
                    if ((value && !popup.exitPopup.activeInHierarchy) || (!value && popup.exitPopup.activeInHierarchy))
                    {
                        popup.exitPopup.SetActive(value);
                    }

                    break;
                }
            case Dialog.Boost:
                {
                    if ((value && !popup.boostPopup.activeInHierarchy) || (!value && popup.boostPopup.activeInHierarchy))
                    {
                        popup.boostPopup.SetActive(value);
                    }

                    break;
                }

            case Dialog.Setting:
                {
                    if ((value && !popup.settingPopup.activeInHierarchy) || (!value && popup.settingPopup.activeInHierarchy))
                    {
                        popup.settingPopup.SetActive(value);
                    }

                    break;
                }

            case Dialog.Manager:
                {
                    if ((value && !popup.managerPopup.activeInHierarchy) || (!value && popup.managerPopup.activeInHierarchy))
                    {
                        popup.managerPopup.SetActive(value);
                    }

                    break;
                }

            case Dialog.Overview:
                {
                    if ((value && !popup.overviewPopup.activeInHierarchy) || (!value && popup.overviewPopup.activeInHierarchy))
                    {
                        popup.overviewPopup.SetActive(value);
                    }

                    break;
                }

            case Dialog.Elevator:
                {
                    if ((value && !popup.elevatorPopup.activeInHierarchy) || (!value && popup.elevatorPopup.activeInHierarchy))
                    {
                        popup.elevatorPopup.SetActive(value);
                    }

                    break;
                }

            case Dialog.Complete:
                {
                    if ((value && !popup.completePopup.activeInHierarchy) || (!value && popup.completePopup.activeInHierarchy))
                    {
                        popup.completePopup.SetActive(value);
                    }

                    break;
                }

            case Dialog.MineShaft:
                {
                    if ((value && !popup.mineShaftPopup.activeInHierarchy) || (!value && popup.mineShaftPopup.activeInHierarchy))
                    {
                        popup.mineShaftPopup.SetActive(value);
                    }

                    break;
                }

            case Dialog.Warehouse:
                {
                    if ((value && !popup.warehousePopup.activeInHierarchy) || (!value && popup.warehousePopup.activeInHierarchy))
                    {
                        popup.warehousePopup.SetActive(value);
                    }

                    break;
                }
        }

        // Camera dragging follows the last call: showing any dialog blocks it, and hiding any
        // dialog turns it back on.
        flyCam.CanDrag = !value;
        popupIsShow = value;
    }

    public void MusicButtonDisplay(bool value)
    {
        // When value is true the label reads "MUSIC OFF" with the disabled sprite. When it is
        // false the label reads "MUSIC ON" with the normal sprite.
        settingPopup.musicLabel.text = (!value) ? "MUSIC ON" : "MUSIC OFF";
        settingPopup.musicIcon.sprite = (!value) ? settingPopup.normalButton : settingPopup.disableButton;
    }

    public void SoundButtonDisplay(bool value)
    {
        // Same mapping as MusicButtonDisplay, applied to the sound label and icon.
        settingPopup.soundLabel.text = (!value) ? "SOUND ON" : "SOUND OFF";
        settingPopup.soundIcon.sprite = (!value) ? settingPopup.normalButton : settingPopup.disableButton;
    }

    /// <summary>
    /// Writes "Level N" into the chosen panel. Any Position other than the three handled values
    /// changes nothing, as in the other position switches below.
    /// </summary>
    public void LevelDisplay(int level, Position position)
    {
        switch (position)
        {
            case Position.Elevator:
                {
                    elevatorPopup.level.text = "Level " + level.ToString();

                    break;
                }

            case Position.MineShaft:
                {
                    mineShaftPopup.level.text = "Level " + level.ToString();

                    break;
                }

            case Position.Warehouse:
                {
                    warehousePopup.level.text = "Level " + level.ToString();

                    break;
                }
        }
    }

    public void NextBoostAtLevelDisplay(int nextLevel, int currentLevel, int maxLevel, Position position)
    {
        switch (position)
        {
            case Position.Elevator:
                {
                    // The maximum text appears only when currentLevel equals maxLevel exactly.
                    // Otherwise nextLevel is shown.
                    elevatorPopup.nextBoostAtLevel.text = (currentLevel == maxLevel) ? "Boost Maximium" : "Next boost at level " + nextLevel.ToString();

                    break;
                }

            case Position.MineShaft:
                {
                    mineShaftPopup.nextBoostAtLevel.text = (currentLevel == maxLevel) ? "Boost Maximium" : "Next boost at level " + nextLevel.ToString();

                    break;
                }

            case Position.Warehouse:
                {
                    warehousePopup.nextBoostAtLevel.text = (currentLevel == maxLevel) ? "Boost Maximium" : "Next boost at level " + nextLevel.ToString();

                    break;
                }
        }
    }

    /// <summary>
    /// Both bars show progress from the last boost level to the next on a 300-wide scale. The outer
    /// bar uses the current level, and the inner bar the level after adding step. Example: last 10,
    /// next 25, current 16, step 5 give inner (21-10)/15*300 = 220 and outer (16-10)/15*300 = 120.
    /// </summary>
    public void LevelSlideDisplay(int current, int next, int last, int step, Position position)
    {
        switch (position)
        {
            case Position.Elevator:
                {
                    // int.MaxValue for next is treated as "no further boost", and both bars are
                    // drawn full at 300.
                    if (next == int.MaxValue)
                    {
                        elevatorPopup.levelSlideInner.sizeDelta = new Vector2(300, elevatorPopup.levelSlideInner.sizeDelta.y);
                        elevatorPopup.levelSlideOuter.sizeDelta = new Vector2(300, elevatorPopup.levelSlideOuter.sizeDelta.y);
                    }
                    else
                    {
                        var innerSlide = elevatorPopup.levelSlideInner.sizeDelta;
                        innerSlide.x = ((float)(current + step - last) / (next - last)) * 300;
                        // The clamp keeps each bar at least 36 wide, even at zero progress, and
                        // caps it at 300 when current plus step passes next.
                        innerSlide.x = Mathf.Clamp(innerSlide.x, 36, 300);
                        elevatorPopup.levelSlideInner.sizeDelta = innerSlide;

                        var outerSlide = elevatorPopup.levelSlideOuter.sizeDelta;
                        outerSlide.x = ((float)(current - last) / (next - last)) * 300;
                        outerSlide.x = Mathf.Clamp(outerSlide.x, 36, 300);
                        elevatorPopup.levelSlideOuter.sizeDelta = outerSlide;
                    }

                    break;
                }

            case Position.MineShaft:
                {
                    if (next == int.MaxValue)
                    {
                        mineShaftPopup.levelSlideInner.sizeDelta = new Vector2(300, mineShaftPopup.levelSlideInner.sizeDelta.y);
                        mineShaftPopup.levelSlideOuter.sizeDelta = new Vector2(300, mineShaftPopup.levelSlideOuter.sizeDelta.y);
                    }
                    else
                    {
                        var innerSlide = mineShaftPopup.levelSlideInner.sizeDelta;
                        innerSlide.x = ((float)(current + step - last) / (next - last)) * 300;
                        innerSlide.x = Mathf.Clamp(innerSlide.x, 36, 300);
                        mineShaftPopup.levelSlideInner.sizeDelta = innerSlide;

                        var outerSlide = mineShaftPopup.levelSlideOuter.sizeDelta;
                        outerSlide.x = ((float)(current - last) / (next - last)) * 300;
                        outerSlide.x = Mathf.Clamp(outerSlide.x, 36, 300);
                        mineShaftPopup.levelSlideOuter.sizeDelta = outerSlide;
                    }

                    break;
                }

            case Position.Warehouse:
                {
                    if (next == int.MaxValue)
                    {
                        warehousePopup.levelSlideInner.sizeDelta = new Vector2(300, warehousePopup.levelSlideInner.sizeDelta.y);
                        warehousePopup.levelSlideOuter.sizeDelta = new Vector2(300, warehousePopup.levelSlideOuter.sizeDelta.y);
                    }
                    else
                    {
                        var innerSlide = warehousePopup.levelSlideInner.sizeDelta;
                        innerSlide.x = ((float)(current + step - last) / (next - last)) * 300;
                        innerSlide.x = Mathf.Clamp(innerSlide.x, 36, 300);
                        warehousePopup.levelSlideInner.sizeDelta = innerSlide;

                        var outerSlide = warehousePopup.levelSlideOuter.sizeDelta;
                        outerSlide.x = ((float)(current - last) / (next - last)) * 300;
                        outerSlide.x = Mathf.Clamp(outerSlide.x, 36, 300);
                        warehousePopup.levelSlideOuter.sizeDelta = outerSlide;
                    }

                    break;
                }
        }
    }

    /// <summary>
    /// price arrives already formatted and is written as given.
    /// </summary>
    public void UpgradePriceDisplay(string price, Position position)
    {
        switch (position)
        {
            case Position.Elevator:
                {
                    elevatorPopup.upgradePrice.text = price;

                    break;
                }

            case Position.MineShaft:
                {
                    mineShaftPopup.upgradePrice.text = price;

                    break;
                }

            case Position.Warehouse:
                {
                    warehousePopup.upgradePrice.text = price;

                    break;
                }
        }
    }

    /// <summary>
    /// Only interactable changes, so the button stays visible when upgrading is not possible.
    /// </summary>
    public void UpgradeButtonDisplay(bool upgrade, Position position)
    {
        switch (position)
        {
            case Position.Elevator:
                {
                    elevatorPopup.upgradeButton.interactable = upgrade;

                    break;
                }

            case Position.MineShaft:
                {
                    mineShaftPopup.upgradeButton.interactable = upgrade;

                    break;
                }

            case Position.Warehouse:
                {
                    warehousePopup.upgradeButton.interactable = upgrade;

                    break;
                }
        }
    }

    public void UpgradeLevelDisplay(int level, Position position)
    {
        switch (position)
        {
            case Position.Elevator:
                {
                    // Example: level 10 gives "x10 Level".
                    elevatorPopup.upgradeLevel.text = "x" + level.ToString() + " Level";

                    break;
                }

            case Position.MineShaft:
                {
                    mineShaftPopup.upgradeLevel.text = "x" + level.ToString() + " Level";

                    break;
                }

            case Position.Warehouse:
                {
                    warehousePopup.upgradeLevel.text = "x" + level.ToString() + " Level";

                    break;
                }
        }
    }

    /// <summary>
    /// Moves the handle onto the step option that matches the current upgrade step amount in the
    /// chosen panel.
    /// </summary>
    public void UpgradeStepDisplay(int step, Position position)
    {
        var index = 0;

        // Steps 1, 10 and 50 map to children 0, 1 and 2.
        switch (step)
        {
            case 1:
                {
                    index = 0;

                    break;
                }

            case 10:
                {
                    index = 1;

                    break;
                }
            case 50:
                {
                    index = 2;

                    break;
                }

            // Any other step, for example 100 or 0, maps to child 3.
            default:
                {
                    index = 3;

                    break;
                }
        }

        switch (position)
        {
            case Position.Elevator:
                {
                    // Reparenting to the chosen child, then zeroing localPosition, centres the
                    // handle on that option.
                    elevatorPopup.upgradeHandle.SetParent(elevatorPopup.upgradeSteps.GetChild(index));
                    elevatorPopup.upgradeHandle.localPosition = Vector3.zero;
                    // As the first sibling the handle is drawn before the option's own children,
                    // so it sits behind them.
                    elevatorPopup.upgradeHandle.SetAsFirstSibling();

                    break;
                }

            case Position.MineShaft:
                {
                    mineShaftPopup.upgradeHandle.SetParent(mineShaftPopup.upgradeSteps.GetChild(index));
                    mineShaftPopup.upgradeHandle.localPosition = Vector3.zero;
                    mineShaftPopup.upgradeHandle.SetAsFirstSibling();

                    break;
                }

            case Position.Warehouse:
                {
                    warehousePopup.upgradeHandle.SetParent(warehousePopup.upgradeSteps.GetChild(index));
                    warehousePopup.upgradeHandle.localPosition = Vector3.zero;
                    warehousePopup.upgradeHandle.SetAsFirstSibling();

                    break;
                }
        }
    }

    /// <summary>
    /// Each bonus text is the upgrade value minus the current value, prefixed with "+". Example:
    /// box 3 now and 4 after upgrade shows "3" and "+1".
    /// </summary>
    public void WarehousePropertiesDisplay(_Warehouse.Properties current, _Warehouse.Properties upgrade)
    {
        warehousePopup.loadingSpeed.text = Utilities.ConvertCash(current.loadingSpeed) + "/s";
        warehousePopup.bonusLoadingSpeed.text = "+" + Utilities.ConvertCash(upgrade.loadingSpeed - current.loadingSpeed);

        warehousePopup.loadPerTransporter.text = Utilities.ConvertCash(current.loadPerBox);
        warehousePopup.bonusloadPerTransporter.text = "+" + Utilities.ConvertCash(upgrade.loadPerBox - current.loadPerBox);

        warehousePopup.walkingSpeed.text = current.conveyorSpeed.ToString();
        // conveyorSpeed and box are printed with ToString, not ConvertCash.
        warehousePopup.bonusWalkingSpeed.text = "+" + (upgrade.conveyorSpeed - current.conveyorSpeed);

        warehousePopup.transporter.text = current.box.ToString();
        warehousePopup.bonusTransporter.text = "+" + (upgrade.box - current.box);

        warehousePopup.totalTransportation.text = Utilities.ConvertCash(current.totalTransportation) + "/s";
        warehousePopup.bonusTotalTransportation.text = "+" + Utilities.ConvertCash(upgrade.totalTransportation - current.totalTransportation);
    }

    /// <summary>
    /// Puts a panel into its final state: the button is disabled, the boost and level texts show
    /// the maximum marker, and the price reads "0". Later calls to the other display methods for
    /// the same position overwrite these texts.
    /// </summary>
    public void MaxLevel(Position position)
    {
        switch (position)
        {
            case Position.MineShaft:
                {
                    mineShaftPopup.upgradeButton.interactable = false;
                    mineShaftPopup.nextBoostAtLevel.text = "Boost Maximium";
                    mineShaftPopup.upgradeLevel.text = "Max";
                    mineShaftPopup.upgradePrice.text = 0.ToString();

                    break;
                }

            case Position.Elevator:
                {
                    elevatorPopup.upgradeButton.interactable = false;
                    elevatorPopup.nextBoostAtLevel.text = "Boost Maximium";
                    elevatorPopup.upgradeLevel.text = "Max";
                    elevatorPopup.upgradePrice.text = 0.ToString();

                    break;
                }

            case Position.Warehouse:
                {
                    warehousePopup.upgradeButton.interactable = false;
                    warehousePopup.nextBoostAtLevel.text = "Boost Maximium";
                    warehousePopup.upgradeLevel.text = "Max";
                    warehousePopup.upgradePrice.text = 0.ToString();

                    break;
                }
        }
    }

    public void ElevatorPropertiesDisplay(_Elevator.Properties current, _Elevator.Properties upgrade)
    {
        elevatorPopup.load.text = Utilities.ConvertCash(current.load);
        // Bonuses are differences between the upgraded and current properties, as in the warehouse
        // display.
        elevatorPopup.bonusLoad.text = "+" + Utilities.ConvertCash(upgrade.load - current.load);

        elevatorPopup.movementSpeed.text = current.movementSpeed.ToString();
        // Only the movement speed bonus is rounded to 2 decimals. Example: 1.2 now and 1.35 after
        // upgrade shows "+0.15", while the current value prints unrounded.
        elevatorPopup.bonusMovementSpeed.text = "+" + Math.Round(upgrade.movementSpeed - current.movementSpeed, 2).ToString();

        elevatorPopup.loadingSpeed.text = Utilities.ConvertCash(current.loadingSpeed) + "/s";
        elevatorPopup.bonusLoadingSpeed.text = "+" + Utilities.ConvertCash(upgrade.loadingSpeed - current.loadingSpeed);

        elevatorPopup.totalTransportation.text = Utilities.ConvertCash(current.totalTransportation) + "/s";
        elevatorPopup.bonusTotalTransportation.text = "+" + Utilities.ConvertCash(upgrade.totalTransportation - current.totalTransportation);
    }

    /// <summary>
    /// Same pattern as the other property displays. miners and walkingSpeed are printed raw, and
    /// the rest go through ConvertCash.
    /// </summary>
    public void MineShaftPropertiesDisplay(_MineShaft.Properties current, _MineShaft.Properties upgrade)
    {
        mineShaftPopup.totalExtraction.text = Utilities.ConvertCash(current.totalExtraction) + "/s";
        mineShaftPopup.bonusTotalExtraction.text = "+" + Utilities.ConvertCash(upgrade.totalExtraction - current.totalExtraction);

        mineShaftPopup.miners.text = current.miners.ToString();
        mineShaftPopup.bonusMiners.text = "+" + (upgrade.miners - current.miners);

        mineShaftPopup.walkingSpeed.text = current.walkingSpeed.ToString();
        mineShaftPopup.bonusWalkingSpeed.text = "+" + (upgrade.walkingSpeed - current.walkingSpeed);

        mineShaftPopup.miningSpeed.text = Utilities.ConvertCash(current.miningSpeed) + "/s";
        mineShaftPopup.bonusMiningSpeed.text = "+" + Utilities.ConvertCash(upgrade.miningSpeed - current.miningSpeed);

        mineShaftPopup.workerCapacity.text = Utilities.ConvertCash(current.workerCapacity);
        mineShaftPopup.bonusWorkerCapacity.text = "+" + Utilities.ConvertCash(upgrade.workerCapacity - current.workerCapacity);
    }

    /// <summary>
    /// Escape first closes open dialogs. Only when none is flagged open, or the complete popup is
    /// active, does it open the quit confirmation.
    /// </summary>
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // The complete popup is exempt, so Escape while it shows goes on to the quit branch
            // instead of closing it.
            if (popupIsShow && !popup.completePopup.activeInHierarchy)
            {
                // The flag and drag state are reset here because this path does not go through
                // ShowPopup.
                _Controller.instance.CloseAllPopup();
                flyCam.CanDrag = true;
                popupIsShow = false;
            }
            else if (!exitIsShow)
            {
                // The overlay and quit popup are turned on directly. flyCam.CanDrag is left
                // unchanged, and a further Escape does nothing until QuitCancel runs.
                exitIsShow = true;
                popup.overlay.SetActive(true);
                popup.quitPopup.SetActive(true);
            }
        }
    }

    public void QuitGame()
    {
        // Application.Quit has no effect inside the Unity Editor.
        Application.Quit();
    }

    public void QuitCancel()
    {
        // Clearing exitIsShow lets the next Escape open the confirmation again. The overlay is
        // hidden even if another dialog is still active.
        exitIsShow = false;
        popup.overlay.SetActive(false);
        popup.quitPopup.SetActive(false);
    }
}
