/*
 * Serves as the view layer for the game's UI. Other code pushes numbers and states into it, and it
 * formats them into Unity UI Text, Image, Button and RectTransform references that are wired in
 * the Inspector through the nested serializable structs. ShowPopup is the central switch: it opens
 * or closes one dialog GameObject, keeps the shared overlay in step, logs opens through Tracking,
 * can trigger a full-screen ad on some closes, and turns camera dragging off or on. The
 * popupIsShow and exitIsShow flags are the shared state that Update reads to decide what the
 * Escape key does. The elevator, mine shaft and warehouse screens share one pattern, where a
 * Position value picks which popup struct receives level, price, progress bar, step selector and
 * property values.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class Graphic : MonoBehaviour
{
    /// <summary>
    /// ShowPopup and Update both write CanDrag. It is cleared while a popup is open, so drags on
    /// the popup do not also move the camera.
    /// </summary>
    [SerializeField] private FlyCam flyCam;
    /// <summary>
    /// Holds the GameObjects that ShowPopup and the exit logic toggle. The overlay is shared by
    /// most dialogs and by the exit prompt.
    /// </summary>
    [SerializeField] private Popup popup;
    [SerializeField] private WorldMap worldMap;
    [SerializeField] private ShopPopup shopPopup;
    [SerializeField] private MainScreen mainScreen;
    [SerializeField] private CollectPopup collectPopup;
    [SerializeField] private SettingPopup settingPopup;
    [SerializeField] private ElevatorPopup elevatorPopup;
    [SerializeField] private MineShaftPopup mineShaftPopup;
    [SerializeField] private WarehousePopup warehousePopup;
    [SerializeField] private PiggyBankPopup piggyBankPopup;
    [SerializeField] private RecollectPopup recollectPopup;

    /// <summary>
    /// forceAdsCount is not read or written by any method in this class.
    /// </summary>
    private int forceAdsCount;
    /// <summary>
    /// Set when Escape opens the exit prompt. It is cleared only by QuitCancel. While it is true,
    /// Escape does nothing unless a popup is flagged as shown.
    /// </summary>
    private bool exitIsShow;
    /// <summary>
    /// Written by ShowPopup, by the PopupIsShow setter and by Update. Update reads it to decide
    /// whether Escape closes popups or opens the exit prompt.
    /// </summary>
    private bool popupIsShow;

    #region System
    /// <summary>
    /// Registers the two settings redraw methods as Sound's mute callbacks, so a mute change
    /// anywhere updates the settings labels and icons. It assumes Sound.instance already exists
    /// when this Start runs. Assignment replaces any earlier callback rather than adding to it.
    /// </summary>
    private void Start() {
        Sound.instance.onMuteMusic = MusicButtonDisplay;
        Sound.instance.onMuteSound = SoundButtonDisplay;
    }
    #endregion
    #region Function
    /// <summary>
    /// Offers a rewarded video with no in-game reward. The first callback runs on success and
    /// thanks the player and logs ad revenue. The second runs on failure. The not-ready branch
    /// gives the same message and sound as the failure callback, so the player sees one result for
    /// both cases.
    /// </summary>
    public void SupportUsAds()
    {
        if (MyAdvertisement.instance.IsReady()) {
            MyAdvertisement.instance.ShowReward(() => {
                Notify.instance.ShowNotification("Thank you for your support!!!");
                Tracking.instance.AdsRevenue("SupportUsAds");
            }, () => {
                Notify.instance.ShowNotification("No video rewarded.");
                Sound.instance.Play("Notification");
            });
        } else {
            Notify.instance.ShowNotification("No video rewarded.");
            Sound.instance.Play("Notification");
        }
    }

    /// <summary>
    /// Writes the same formatted amount to both recollect labels. For example, 1500 goes through
    /// ConvertCash once per label and so appears identically in the offline and storage fields.
    /// </summary>
    public void RecollectDisplay(double leftCash) {
        recollectPopup.offlineCash.text = Utilities.ConvertCash(leftCash);
        recollectPopup.storageCash.text = Utilities.ConvertCash(leftCash);
    }

    /// <summary>
    /// Write-only access so other code can clear or set the flag that Update checks, without
    /// ShowPopup's side effects on the overlay, the camera or tracking.
    /// </summary>
    public bool PopupIsShow { set { popupIsShow = value; } }
    #endregion
    #region Screen
    /// <summary>
    /// Passes each stat's target value first and its current value second to the UpgradeEffect on
    /// that stat's label. Every label used here must carry an UpgradeEffect component, or
    /// GetComponent returns null and the call fails.
    /// </summary>
    public void UpgradeMineShaftEffect(MineShaft.Properties current, MineShaft.Properties target) {
        mineShaftPopup.totalExtraction.GetComponent<UpgradeEffect>().Refresh(target.totalExtraction, current.totalExtraction);
        mineShaftPopup.miners.GetComponent<UpgradeEffect>().Refresh(target.miners, current.miners);
        mineShaftPopup.walkingSpeed.GetComponent<UpgradeEffect>().Refresh(target.walkingSpeed, current.walkingSpeed);
        mineShaftPopup.miningSpeed.GetComponent<UpgradeEffect>().Refresh(target.miningSpeed, current.miningSpeed);
        mineShaftPopup.workerCapacity.GetComponent<UpgradeEffect>().Refresh(target.workerCapacity, current.workerCapacity);
    }

    /// <summary>
    /// Follows the same target-then-current argument order as the mine shaft version, for the five
    /// warehouse stats.
    /// </summary>
    public void UpgradeWarehouseEffect(Warehouse.Properties current, Warehouse.Properties target) {
        warehousePopup.totalTransportation.GetComponent<UpgradeEffect>().Refresh(target.totalTransportation, current.totalTransportation);
        warehousePopup.transporter.GetComponent<UpgradeEffect>().Refresh(target.transporter, current.transporter);
        warehousePopup.walkingSpeed.GetComponent<UpgradeEffect>().Refresh(target.walkingSpeed, current.walkingSpeed);
        warehousePopup.loadingSpeed.GetComponent<UpgradeEffect>().Refresh(target.loadingSpeed, current.loadingSpeed);
        warehousePopup.loadPerTransporter.GetComponent<UpgradeEffect>().Refresh(target.loadPerTransporter, current.loadPerTransporter);
    }

    /// <summary>
    /// The elevator has four animated stats. The other two buildings have five.
    /// </summary>
    public void UpgradeElevatorEffect(Elevator.Properties current, Elevator.Properties target) {
        elevatorPopup.totalTransportation.GetComponent<UpgradeEffect>().Refresh(target.totalTransportation, current.totalTransportation);
        elevatorPopup.loadingSpeed.GetComponent<UpgradeEffect>().Refresh(target.loadingSpeed, current.loadingSpeed);
        elevatorPopup.movementSpeed.GetComponent<UpgradeEffect>().Refresh(target.movementSpeed, current.movementSpeed);
        elevatorPopup.load.GetComponent<UpgradeEffect>().Refresh(target.load, current.load);
    }

    /// <summary>
    /// The second label shows five times the cash rather than two times. For example, 200 is shown
    /// as the formatted value of 1000.
    /// </summary>
    public void CashPiggyBankDisplay(double cash) {
        piggyBankPopup.cashLabel.text = Utilities.ConvertCash(cash);
        piggyBankPopup.doubleCashLabel.text = Utilities.ConvertCash(cash * 5f);
    }

    /// <summary>
    /// Formats once and writes the same string to the main screen, the shop and the world map, so
    /// all three stay in sync after each call.
    /// </summary>
    public void CashDisplay(double cash) {
        var gameCash = Utilities.ConvertCash(cash);
        mainScreen.cash.text = gameCash;
        shopPopup.cash.text = gameCash;
        worldMap.cash.text = gameCash;
    }

    /// <summary>
    /// Adds a per-second suffix to the formatted idle income, so 25 becomes the converted value of
    /// 25 followed by "/s".
    /// </summary>
    public void IdleCashDisplay(double idleCash) {
        mainScreen.idleCash.text = Utilities.ConvertCash(idleCash) + "/s";
    }

    /// <summary>
    /// Super cash is an integer and is shown raw, without ConvertCash's formatting.
    /// </summary>
    public void SuperCashDisplay(int superCash) {
        shopPopup.superCash.text = superCash.ToString();
        mainScreen.superCash.text = superCash.ToString();
    }

    /// <summary>
    /// The doubled label is computed here from the same input. For example, 300 offline cash shows
    /// 300 and 600 after formatting.
    /// </summary>
    public void OfflineCashDisplay(double offlineCash) {
        collectPopup.offlineCash.text = Utilities.ConvertCash(offlineCash);
        collectPopup.doubleOfflineCash.text = Utilities.ConvertCash(offlineCash * 2f);
    }

    /// <summary>
    /// Converts the offline duration through Utilities.ConvertTime. The unit of the integer is
    /// whatever that helper expects.
    /// </summary>
    public void OfflineTimeDisplay(int offlineTime) {
        collectPopup.offlineTime.text =  Utilities.ConvertTime(offlineTime);
    }

    /// <summary>
    /// Swaps which collect button is visible once the doubling reward has been granted: claim
    /// appears and double is hidden.
    /// </summary>
    public void DoubleIdleCashRewardedDisplay() {
        collectPopup.claimButton.SetActive(true);
        collectPopup.doubleButton.SetActive(false);
    }

    /// <summary>
    /// Restores the default collect layout, with double visible and claim hidden. This is the
    /// inverse of DoubleIdleCashRewardedDisplay.
    /// </summary>
    public void DoubleIdleCashRefreshDisplay() {
        collectPopup.claimButton.SetActive(false);
        collectPopup.doubleButton.SetActive(true);
    }

    /// <summary>
    /// Opens (value true) or closes (value false) one dialog. Every branch first checks the current
    /// activeInHierarchy state, so a repeated open or close is a no-op that also skips tracking and
    /// ads. The overlay is shared. Shop, WorldMap, SkillBuilder and Collectible never touch it, so
    /// they can open on top of or without the dim layer. Closing any other dialog hides the overlay
    /// even if another overlay-using dialog is still open.
    /// </summary>
    public void ShowPopup(bool value, Dialog dialog) {
        if ((value && !popup.overlay.activeInHierarchy && dialog != Dialog.Shop && dialog != Dialog.WorldMap && dialog != Dialog.SkillBuilder && dialog != Dialog.Collectible) || 
            (!value && popup.overlay.activeInHierarchy && dialog != Dialog.Shop && dialog != Dialog.WorldMap && dialog != Dialog.SkillBuilder && dialog != Dialog.Collectible))
            popup.overlay.SetActive(value);
        // Each case toggles only its own GameObject, so opening one dialog does not close another.
        // Callers must close dialogs explicitly, or Update's Escape path closes them through
        // Controller.
        switch (dialog) {
            case Dialog.Shop:
                if ((value && !popup.shopPopup.activeInHierarchy) || (!value && popup.shopPopup.activeInHierarchy)) { 
                    popup.shopPopup.SetActive(value);
                    // An open is reported to Tracking with the dialog name and the FirstOpen flag
                    // from Database. Closes are never tracked.
                    if (value) Tracking.instance.SeasionAction("Shop", Database.instance.FirstOpen());
                }
                break;
            case Dialog.WorldMap:
                if ((value && !popup.worldMap.activeInHierarchy) || (!value && popup.worldMap.activeInHierarchy)) { 
                    popup.worldMap.SetActive(value);
                    if (value) Tracking.instance.SeasionAction("WorldMap", Database.instance.FirstOpen());
                }
                break;
            case Dialog.Boost:
                if ((value && !popup.boostPopup.activeInHierarchy) || (!value && popup.boostPopup.activeInHierarchy)) {
                    popup.boostPopup.SetActive(value);
                    if (value) Tracking.instance.SeasionAction("Boost", Database.instance.FirstOpen());
                }
                break;
            case Dialog.Gacha:
                if ((value && !popup.gachaPopup.activeInHierarchy) || (!value && popup.gachaPopup.activeInHierarchy)) {
                    popup.gachaPopup.SetActive(value); 
                    if (value) Tracking.instance.SeasionAction("Gacha", Database.instance.FirstOpen());
                }
                break;
            case Dialog.Social:
                if ((value && !popup.socialPopup.activeInHierarchy) || (!value && popup.socialPopup.activeInHierarchy)) {
                    popup.socialPopup.SetActive(value);
                    if (value) Tracking.instance.SeasionAction("Social", Database.instance.FirstOpen());
                }
                break;
            case Dialog.Rating:
                if ((value && !popup.ratingPopup.activeInHierarchy) || (!value && popup.ratingPopup.activeInHierarchy)) {
                    popup.ratingPopup.SetActive(value);
                    if (value) Tracking.instance.SeasionAction("Rating", Database.instance.FirstOpen());
                }
                break;
            case Dialog.Collect:
                if ((value && !popup.collectPopup.activeInHierarchy) || (!value && popup.collectPopup.activeInHierarchy)) {
                    popup.collectPopup.SetActive(value);
                    if (value) Tracking.instance.SeasionAction("Collect", Database.instance.FirstOpen());
                }
                break;
            case Dialog.Setting:
                if ((value && !popup.settingPopup.activeInHierarchy) || (!value && popup.settingPopup.activeInHierarchy)) {
                    popup.settingPopup.SetActive(value);
                    if (value) Tracking.instance.SeasionAction("Setting", Database.instance.FirstOpen());
                }
                break;
            case Dialog.Manager:
                if ((value && !popup.managerPopup.activeInHierarchy) || (!value && popup.managerPopup.activeInHierarchy)) {
                    popup.managerPopup.SetActive(value);
                    if (value) Tracking.instance.SeasionAction("Manager", Database.instance.FirstOpen());
                }
                break;
            case Dialog.Overview:
                if ((value && !popup.overviewPopup.activeInHierarchy) || (!value && popup.overviewPopup.activeInHierarchy)) {
                    popup.overviewPopup.SetActive(value);
                    // Closing Overview, and likewise Inventory below, requests a full-screen ad of
                    // type ClickButton before the open-tracking check. FullAdsManager decides
                    // whether an ad actually shows.
                    if (!value) ForceAds(TypeAds.ClickButton);
                    if (value) Tracking.instance.SeasionAction("Overview", Database.instance.FirstOpen());
                }
                break;
            case Dialog.Elevator:
                if ((value && !popup.elevatorPopup.activeInHierarchy) || (!value && popup.elevatorPopup.activeInHierarchy)) {
                    popup.elevatorPopup.SetActive(value);
                    if (value) Tracking.instance.SeasionAction("Elevator", Database.instance.FirstOpen());
                }
                break;
            case Dialog.MoreGame:
                if ((value && !popup.moreGamePopup.activeInHierarchy) || (!value && popup.moreGamePopup.activeInHierarchy)) {
                    popup.moreGamePopup.SetActive(value);
                    if (value) Tracking.instance.SeasionAction("MoreGame", Database.instance.FirstOpen());
                }
                break;
            case Dialog.MineShaft:
                if ((value && !popup.mineShaftPopup.activeInHierarchy) || (!value && popup.mineShaftPopup.activeInHierarchy)) {
                    popup.mineShaftPopup.SetActive(value);
                    if (value) Tracking.instance.SeasionAction("MineShaft", Database.instance.FirstOpen());
                }
                break;
            case Dialog.Warehouse:
                if ((value && !popup.warehousePopup.activeInHierarchy) || (!value && popup.warehousePopup.activeInHierarchy)) {
                    popup.warehousePopup.SetActive(value);
                    if (value) Tracking.instance.SeasionAction("Warehouse", Database.instance.FirstOpen());
                }
                break;
            case Dialog.Inventory:
                if ((value && !popup.inventoryPopup.activeInHierarchy) || (!value && popup.inventoryPopup.activeInHierarchy)) {
                    popup.inventoryPopup.SetActive(value);
                    if (!value) ForceAds(TypeAds.ClickButton);
                    if (value) Tracking.instance.SeasionAction("Inventory", Database.instance.FirstOpen());
                }
                break;
            case Dialog.DailyGift:
                if ((value && !popup.dailyGiftPopup.activeInHierarchy) || (!value && popup.dailyGiftPopup.activeInHierarchy)) {
                    popup.dailyGiftPopup.SetActive(value);
                    if (value) Tracking.instance.SeasionAction("DailyGift", Database.instance.FirstOpen());
                }
                break;
            case Dialog.PiggyBank:
                if ((value && !popup.piggyBankPopup.activeInHierarchy) || (!value && popup.piggyBankPopup.activeInHierarchy)) {
                    popup.piggyBankPopup.SetActive(value);
                    if (value) Tracking.instance.SeasionAction("PiggyBank", Database.instance.FirstOpen());
                }
                break;
            case Dialog.Collectible:
                if ((value && !popup.collectiblePopup.activeInHierarchy) || (!value && popup.collectiblePopup.activeInHierarchy)) {
                    popup.collectiblePopup.SetActive(value);
                    // The tracking name here is "Collectibles", plural, which differs from the
                    // enum member name. Analytics keyed on this string must match it as written.
                    if (value) Tracking.instance.SeasionAction("Collectibles", Database.instance.FirstOpen());
                }
                break;
            case Dialog.SkillBuilder:
                if ((value && !popup.skillBuilderPopup.activeInHierarchy) || (!value && popup.skillBuilderPopup.activeInHierarchy)) {
                    popup.skillBuilderPopup.SetActive(value);
                    if (value) Tracking.instance.SeasionAction("SkillBuilder", Database.instance.FirstOpen());
                }
                break;
            case Dialog.DailyMission:
                if ((value && !popup.dailyMissionPopup.activeInHierarchy) || (!value && popup.dailyMissionPopup.activeInHierarchy)) {
                    popup.dailyMissionPopup.SetActive(value);
                    if (value) Tracking.instance.SeasionAction("DailyMission", Database.instance.FirstOpen());
                }
                break;
            case Dialog.Recollect:
                if ((value && !popup.recollectPopup.activeInHierarchy) || (!value && popup.recollectPopup.activeInHierarchy)) {
                    popup.recollectPopup.SetActive(value);
                    if (value) Tracking.instance.SeasionAction("Recollect", Database.instance.FirstOpen());
                }
                break;
            // The pack dialogs are toggled without any tracking call. They still use the shared
            // overlay, because they are not in the excluded list above.
            case Dialog.StarterPack:
                if ((value && !popup.starterPack.activeInHierarchy) || (!value && popup.starterPack.activeInHierarchy))
                    popup.starterPack.SetActive(value);
                break;
            case Dialog.ExpertPack1:
                if ((value && !popup.expertPack1.activeInHierarchy) || (!value && popup.expertPack1.activeInHierarchy))
                    popup.expertPack1.SetActive(value);
                break;
            case Dialog.ExpertPack2:
                if ((value && !popup.expertPack2.activeInHierarchy) || (!value && popup.expertPack2.activeInHierarchy))
                    popup.expertPack2.SetActive(value);
                break;
            case Dialog.OfflinePack:
                if ((value && !popup.offlinePack.activeInHierarchy) || (!value && popup.offlinePack.activeInHierarchy))
                    popup.offlinePack.SetActive(value);
                break;            
            case Dialog.OnOfflinePack:
                if ((value && !popup.onOfflinePack.activeInHierarchy) || (!value && popup.onOfflinePack.activeInHierarchy))
                    popup.onOfflinePack.SetActive(value);
                break;
            case Dialog.HotDealPack:
                if ((value && !popup.hotDealPack.activeInHierarchy) || (!value && popup.hotDealPack.activeInHierarchy))
                    popup.hotDealPack.SetActive(value);
                break;
        }
        // Closing the shop while the inventory popup is still open keeps camera dragging disabled,
        // because inventory is still on screen. Every other call sets CanDrag to the opposite of
        // value.
        if (dialog == Dialog.Shop && popup.inventoryPopup.activeInHierarchy && !value)
            flyCam.CanDrag = false;
        else flyCam.CanDrag = !value;
        // Records only the latest call's state. After opening A and then closing B, the flag is
        // false even though A is still visible.
        popupIsShow = value;
    }

    /// <summary>
    /// Wraps the ad manager so the close branches in ShowPopup share one call site.
    /// </summary>
    private void ForceAds(TypeAds typeAds)
    {
        FullAdsManager.instance.ShowFullAds(typeAds);
    }

    /// <summary>
    /// value is the mute state passed by Sound. true means muted, which shows "MUSIC OFF" with the
    /// disabled sprite. false shows "MUSIC ON" with the normal sprite.
    /// </summary>
    public void MusicButtonDisplay(bool value)
    {
        settingPopup.musicLabel.text = (!value) ? "MUSIC ON" : "MUSIC OFF";
        settingPopup.musicIcon.sprite = (!value) ? settingPopup.normalButton : settingPopup.disableButton;
    }

    /// <summary>
    /// Mirrors MusicButtonDisplay for sound effects, using the same two shared sprites.
    /// </summary>
    public void SoundButtonDisplay(bool value)
    {
        settingPopup.soundLabel.text = (!value) ? "SOUND ON" : "SOUND OFF";
        settingPopup.soundIcon.sprite = (!value) ? settingPopup.normalButton : settingPopup.disableButton;
    }

    /// <summary>
    /// Scrolls the shop content so the given booth sits near the top, keeping the current x. The
    /// content y becomes the negated booth y plus 120. For example, a booth at y -500 gives a
    /// content y of 620.
    /// </summary>
    public void SetShopBoothPosition(RectTransform rect)
    {
        shopPopup.content.anchoredPosition = new Vector2(shopPopup.content.anchoredPosition.x, -(rect.anchoredPosition.y - 120f));
    }

    /// <summary>
    /// Only the three building positions are handled. Any other Position value leaves every label
    /// unchanged.
    /// </summary>
    public void LevelDisplay(int level, Position position)
    {
        switch (position) {
            case Position.Elevator: 
                elevatorPopup.level.text = "Level " + level; break;
            case Position.MineShaft: 
                mineShaftPopup.level.text = "Level " + level; break;
            case Position.Warehouse: 
                warehousePopup.level.text = "Level " + level; break;
        }
    }

    /// <summary>
    /// int.MaxValue is the sentinel for no further boost, which shows the maximum text instead of a
    /// level number. The same check is repeated for each building.
    /// </summary>
    public void NextBoostAtLevelDisplay(int level, Position position)
    {
        switch (position) {
            case Position.Elevator:
                elevatorPopup.nextBoostAtLevel.text = (level == int.MaxValue) ? "Boost Maximium" : "Next boost at level " + level;
                break;
            case Position.MineShaft:
                mineShaftPopup.nextBoostAtLevel.text = (level == int.MaxValue) ? "Boost Maximium" : "Next boost at level " + level;
                break;
            case Position.Warehouse:
                warehousePopup.nextBoostAtLevel.text = (level == int.MaxValue) ? "Boost Maximium" : "Next boost at level " + level;
                break;
        }
    }

    /// <summary>
    /// Draws two bars 300 units wide. The outer bar shows progress from the last boost level to the
    /// next one. The inner bar previews progress after buying step more levels. Both widths are
    /// clamped to between 36 and 300, so a tiny fraction still shows a stub and an overshoot never
    /// exceeds full width. When next is int.MaxValue, both bars are drawn full.
    /// </summary>
    public void LevelSlideDisplay(int current, int next, int last, int step, Position position) {
        switch (position) {
            case Position.Elevator:
                if (next == int.MaxValue) {
                    elevatorPopup.levelSlideInner.sizeDelta = new Vector2(300f, elevatorPopup.levelSlideInner.sizeDelta.y);
                    elevatorPopup.levelSlideOuter.sizeDelta = new Vector2(300f, elevatorPopup.levelSlideOuter.sizeDelta.y);
                } else {
                    var innerSlide = elevatorPopup.levelSlideInner.sizeDelta;
                    // Worked example: current 15, last 10, next 25, step 10 gives
                    // (15+10-10)/15*300 = 300. Outer gives (15-10)/15*300 = 100. The float cast
                    // keeps the division from truncating to 0.
                    innerSlide.x = ((float)(current + step - last) / (next - last)) * 300f;
                    // The clamp keeps even zero progress visible as a 36-unit stub and caps a
                    // preview that passes the next boost level at full width.
                    innerSlide.x = Mathf.Clamp(innerSlide.x, 36f, 300f);
                    elevatorPopup.levelSlideInner.sizeDelta = innerSlide;
                    var outerSlide = elevatorPopup.levelSlideOuter.sizeDelta;
                    // The outer width uses the current level alone, so the gap between the outer
                    // and inner bars is what the selected step buys.
                    outerSlide.x = ((float)(current - last) / (next - last)) * 300f;
                    outerSlide.x = Mathf.Clamp(outerSlide.x, 36f, 300f);
                    elevatorPopup.levelSlideOuter.sizeDelta = outerSlide;
                } break;
            case Position.MineShaft:
                if (next == int.MaxValue) {
                    mineShaftPopup.levelSlideInner.sizeDelta = new Vector2(300f, mineShaftPopup.levelSlideInner.sizeDelta.y);
                    mineShaftPopup.levelSlideOuter.sizeDelta = new Vector2(300f, mineShaftPopup.levelSlideOuter.sizeDelta.y);
                } else {
                    var innerSlide = mineShaftPopup.levelSlideInner.sizeDelta;
                    innerSlide.x = ((float)(current + step - last) / (next - last)) * 300f;
                    innerSlide.x = Mathf.Clamp(innerSlide.x, 36f, 300f);
                    mineShaftPopup.levelSlideInner.sizeDelta = innerSlide;
                    var outerSlide = mineShaftPopup.levelSlideOuter.sizeDelta;
                    outerSlide.x = ((float)(current - last) / (next - last)) * 300f;
                    outerSlide.x = Mathf.Clamp(outerSlide.x, 36f, 300f);
                    mineShaftPopup.levelSlideOuter.sizeDelta = outerSlide;
                } break;
            case Position.Warehouse:
                if (next == int.MaxValue) {
                    warehousePopup.levelSlideInner.sizeDelta = new Vector2(300f, warehousePopup.levelSlideInner.sizeDelta.y);
                    warehousePopup.levelSlideOuter.sizeDelta = new Vector2(300f, warehousePopup.levelSlideOuter.sizeDelta.y);
                } else {
                    var innerSlide = warehousePopup.levelSlideInner.sizeDelta;
                    innerSlide.x = ((float)(current + step - last) / (next - last)) * 300f;
                    innerSlide.x = Mathf.Clamp(innerSlide.x, 36f, 300f);
                    warehousePopup.levelSlideInner.sizeDelta = innerSlide;
                    var outerSlide = warehousePopup.levelSlideOuter.sizeDelta;
                    outerSlide.x = ((float)(current - last) / (next - last)) * 300f;
                    outerSlide.x = Mathf.Clamp(outerSlide.x, 36f, 300f);
                    warehousePopup.levelSlideOuter.sizeDelta = outerSlide;
                } break;
        }
    }

    /// <summary>
    /// The price arrives already formatted as a string, so the caller decides the number format.
    /// </summary>
    public void UpgradePriceDisplay(string price, Position position)
    {
        switch (position) {
            case Position.Elevator: 
                elevatorPopup.upgradePrice.text = price; break;
            case Position.MineShaft: 
                mineShaftPopup.upgradePrice.text = price; break;
            case Position.Warehouse: 
                warehousePopup.upgradePrice.text = price; break;
        }
    }

    /// <summary>
    /// Only toggles interactable. The button stays visible but greyed when upgrade is false.
    /// </summary>
    public void UpgradeButtonDisplay(bool upgrade, Position position)
    {
        switch (position) {
            case Position.Elevator: 
                elevatorPopup.upgradeButton.interactable = upgrade; break;
            case Position.MineShaft: 
                mineShaftPopup.upgradeButton.interactable = upgrade; break;
            case Position.Warehouse: 
                warehousePopup.upgradeButton.interactable = upgrade; break;
        }
    }

    /// <summary>
    /// Shows how many levels one purchase adds. For example, 10 becomes "x10 Level".
    /// </summary>
    public void UpgradeLevelDisplay(int level, Position position)
    {
        switch (position) {
            case Position.Elevator: 
                elevatorPopup.upgradeLevel.text = "x" + level.ToString() + " Level"; break;
            case Position.MineShaft: 
                mineShaftPopup.upgradeLevel.text = "x" + level.ToString() + " Level"; break;
            case Position.Warehouse: 
                warehousePopup.upgradeLevel.text = "x" + level.ToString() + " Level"; break;
        }
    }

    /// <summary>
    /// Maps the multiplier to a slot index: 1 gives 0, 10 gives 1, 50 gives 2, and any other value,
    /// such as a max option, gives 3. upgradeSteps must therefore have at least four children.
    /// </summary>
    public void UpgradeStepDisplay(int step, Position position)
    {
        int index = 0;
        switch (step) {
            case 1: index = 0; break;
            case 10: index = 1; break;
            case 50: index = 2; break;
            default: index = 3; break;
        }
        switch (position) {
            case Position.Elevator: 
                // Moving the handle under the chosen slot and zeroing its local position centres
                // it there. SetAsFirstSibling puts it first among that slot's children, so the
                // uGUI render order draws it behind the slot's other children.
                elevatorPopup.upgradeHandle.SetParent(elevatorPopup.upgradeSteps.GetChild(index));
                elevatorPopup.upgradeHandle.localPosition = Vector3.zero;
                elevatorPopup.upgradeHandle.SetAsFirstSibling();
                break;
            case Position.MineShaft: 
                mineShaftPopup.upgradeHandle.SetParent(mineShaftPopup.upgradeSteps.GetChild(index)); 
                mineShaftPopup.upgradeHandle.localPosition = Vector3.zero;
                mineShaftPopup.upgradeHandle.SetAsFirstSibling();
                break;
            case Position.Warehouse: 
                warehousePopup.upgradeHandle.SetParent(warehousePopup.upgradeSteps.GetChild(index));
                warehousePopup.upgradeHandle.localPosition = Vector3.zero;
                warehousePopup.upgradeHandle.SetAsFirstSibling();
                break;
        }
    }

    /// <summary>
    /// The label is hidden when the bonus is 0, but its text is still set, so "+0" is stored while
    /// hidden. Position order here differs from the other switches, which has no effect on
    /// behaviour.
    /// </summary>
    public void BonusSuperCashDisplay(int value, Position position) {
        switch (position) {
            case Position.Elevator:
                elevatorPopup.superCashBonusLabel.gameObject.SetActive(value != 0);
                elevatorPopup.superCashBonusLabel.text = "+" + value.ToString();
                break;
            case Position.Warehouse:
                warehousePopup.superCashBonusLabel.gameObject.SetActive(value != 0);
                warehousePopup.superCashBonusLabel.text = "+" + value.ToString();
                break;
            case Position.MineShaft:
                mineShaftPopup.superCashBonusLabel.gameObject.SetActive(value != 0);
                mineShaftPopup.superCashBonusLabel.text = "+" + value.ToString();
                break;
        }
    }
    #endregion
    #region Properties
    /// <summary>
    /// The transporter skin multiplier scales the load and speed figures. Bonuses are the upgrade
    /// value minus the current value, both scaled. For example, with a multiplier of 1.5 and
    /// loading speed going from 10 to 12, the labels show 15/s and +3. Walking speed and
    /// transporter count are shown unscaled and unformatted.
    /// </summary>
    public void WarehousePropertyDisplay(Warehouse.Properties current, Warehouse.Properties upgrade) {
        var effective = Collectible.instance.GetSkinEffective(Collectible.SkinTYPE.Transporter);
        warehousePopup.loadingSpeed.text = Utilities.ConvertCash(current.loadingSpeed * effective) + "/s";
        warehousePopup.bonusLoadingSpeed.text = "+" + Utilities.ConvertCash(upgrade.loadingSpeed * effective - current.loadingSpeed * effective);
        warehousePopup.loadPerTransporter.text = Utilities.ConvertCash(current.loadPerTransporter * effective);
        warehousePopup.bonusloadPerTransporter.text = "+" + Utilities.ConvertCash(upgrade.loadPerTransporter * effective - current.loadPerTransporter * effective);
        warehousePopup.walkingSpeed.text = current.walkingSpeed.ToString();
        warehousePopup.bonusWalkingSpeed.text = "+" + (upgrade.walkingSpeed - current.walkingSpeed).ToString();
        warehousePopup.transporter.text = current.transporter.ToString();
        warehousePopup.bonusTransporter.text = "+" + (upgrade.transporter - current.transporter).ToString();
        warehousePopup.totalTransportation.text = Utilities.ConvertCash(current.totalTransportation * effective) + "/s";
        warehousePopup.bonusTotalTransportation.text = "+" + Utilities.ConvertCash(upgrade.totalTransportation * effective - current.totalTransportation * effective);
    }

    /// <summary>
    /// Uses the assistant skin multiplier. Movement speed is not scaled, and its bonus is rounded
    /// to two decimals, so a step from 1.1 to 1.25 shows +0.15 rather than a long binary fraction.
    /// </summary>
    public void ElevatorPropertyDisplay(Elevator.Properties current, Elevator.Properties upgrade) {
        var effective = Collectible.instance.GetSkinEffective(Collectible.SkinTYPE.Assistant);
        elevatorPopup.load.text = Utilities.ConvertCash(current.load * effective);
        elevatorPopup.bonusLoad.text = "+" + Utilities.ConvertCash(upgrade.load * effective - current.load * effective);
        elevatorPopup.movementSpeed.text = current.movementSpeed.ToString();
        elevatorPopup.bonusMovementSpeed.text = "+" + Math.Round(upgrade.movementSpeed - current.movementSpeed, 2).ToString();
        elevatorPopup.loadingSpeed.text = Utilities.ConvertCash(current.loadingSpeed * effective) + "/s";
        elevatorPopup.bonusLoadingSpeed.text = "+" + Utilities.ConvertCash(upgrade.loadingSpeed * effective - current.loadingSpeed * effective);
        elevatorPopup.totalTransportation.text = Utilities.ConvertCash(current.totalTransportation * effective) + "/s";
        elevatorPopup.bonusTotalTransportation.text = "+" + Utilities.ConvertCash(upgrade.totalTransportation * effective - current.totalTransportation * effective);
    }

    /// <summary>
    /// Uses the miner skin multiplier for extraction, mining speed and capacity. The miner count
    /// and walking speed are shown as raw differences, for example 3 to 4 miners shows +1.
    /// </summary>
    public void MineShaftPropertyDisplay(MineShaft.Properties current, MineShaft.Properties upgrade) {
        var effective = Collectible.instance.GetSkinEffective(Collectible.SkinTYPE.Miner);
        mineShaftPopup.totalExtraction.text = Utilities.ConvertCash(current.totalExtraction * effective) + "/s";
        mineShaftPopup.bonusTotalExtraction.text = "+" + Utilities.ConvertCash(upgrade.totalExtraction * effective - current.totalExtraction * effective);
        mineShaftPopup.miners.text = current.miners.ToString();
        mineShaftPopup.bonusMiners.text = "+" + (upgrade.miners - current.miners).ToString();
        mineShaftPopup.walkingSpeed.text = current.walkingSpeed.ToString();
        mineShaftPopup.bonusWalkingSpeed.text = "+" + (upgrade.walkingSpeed - current.walkingSpeed).ToString();
        mineShaftPopup.miningSpeed.text = Utilities.ConvertCash(current.miningSpeed * effective) + "/s";
        mineShaftPopup.bonusMiningSpeed.text = "+" + Utilities.ConvertCash(upgrade.miningSpeed * effective - current.miningSpeed * effective);
        mineShaftPopup.workerCapacity.text = Utilities.ConvertCash(current.workerCapacity * effective);
        mineShaftPopup.bonusWorkerCapacity.text = "+" + Utilities.ConvertCash(upgrade.workerCapacity * effective - current.workerCapacity * effective);
    }
    #endregion
    #region Exit
    /// <summary>
    /// On Escape there are three outcomes, checked in order. First, if a popup is flagged as shown
    /// and the collect popup is not active, it closes all popups through Controller and restores
    /// dragging. Second, otherwise, if the exit prompt is not already up, an open Confirm dialog is
    /// closed, or if none is open the exit prompt is shown. Third, while the exit prompt is up,
    /// Escape is ignored. With the collect popup open, Escape falls through to the exit-prompt
    /// branch instead of closing popups.
    /// </summary>
    private void Update() {
        if (Input.GetKeyDown(KeyCode.Escape)) {
            if (popupIsShow && !popup.collectPopup.activeInHierarchy) {
                Controller.instance.CloseAllPopup();
                // Controller closes the popups, but this class also resets its own drag and flag
                // state here, because that close does not pass through ShowPopup's bookkeeping in
                // this method.
                flyCam.CanDrag = true;
                popupIsShow = false;
            } else if (!exitIsShow) {
                if (!Confirm.instance.isShowing) {
                    // Set before showing, so repeated Escape presses cannot stack prompts or
                    // replay the sound.
                    exitIsShow = true;
                    popup.overlay.SetActive(true);
                    popup.exitPopup.SetActive(true);
                    Sound.instance.Play("Popup");
                } else {
                    Confirm.instance.CloseConfirm();
                }
            }
        }
    }

    /// <summary>
    /// Application.Quit has no effect in the Unity editor and exits the player on device builds.
    /// </summary>
    public void QuitGame()
    {
        Application.Quit();
    }

    /// <summary>
    /// Opens a store page through Application.OpenURL. The market scheme is handled by a store app
    /// on Android.
    /// </summary>
    public void InstallMoreGame()
    {
        Application.OpenURL("market://details?id=com.example.moregames");
    }

    /// <summary>
    /// Undoes the exit prompt and clears exitIsShow. It hides the shared overlay unconditionally,
    /// including when a dialog underneath was using it.
    /// </summary>
    public void QuitCancel()
    {
        exitIsShow = false;
        popup.overlay.SetActive(false);
        popup.exitPopup.SetActive(false);
    }
    #endregion

    #region SubClass
    /// <summary>
    /// Labels and buttons of the offline-earnings dialog. claimButton and doubleButton are swapped
    /// by the two DoubleIdleCash methods.
    /// </summary>
    [Serializable] public struct CollectPopup
    {
        public Text offlineCash;
        public Text offlineTime;
        public Text doubleOfflineCash;
        public GameObject claimButton;
        public GameObject doubleButton;
    }

    /// <summary>
    /// Members are matched by name in ShowPopup's switch. Shop, WorldMap, SkillBuilder and
    /// Collectible are the ones that bypass the shared overlay.
    /// </summary>
    public enum Dialog
    {
        Shop,
        Boost,
        Gacha,
        Rating,
        Social,
        Setting,
        Collect,
        Manager,
        MoreGame,
        WorldMap,
        Elevator,
        Overview,
        Warehouse,
        MineShaft,
        Inventory,
        DailyGift,
        PiggyBank,
        Recollect,
        Collectible,
        SkillBuilder,
        DailyMission,
        ExpertPack1,
        ExpertPack2,
        StarterPack,
        OfflinePack,
        OnOfflinePack,
        HotDealPack
    }

    /// <summary>
    /// Inspector references for the elevator screen, grouped by the Header attributes into
    /// information, properties and upgrade controls. upgradeSteps needs at least four child slots
    /// for UpgradeStepDisplay.
    /// </summary>
    [Serializable] public struct ElevatorPopup
    {
        [Header("Infomation")]
        public Text level;
        public Text nextBoostAtLevel;
        public RectTransform levelSlideInner;
        public RectTransform levelSlideOuter;
        public Text superCashBonusLabel;
        public Image assistantIcon;
        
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
    /// Main HUD labels. boostTime is not written by any method in this class.
    /// </summary>
    [Serializable] public struct MainScreen
    {
        public Text cash;
        public Text idleCash;
        public Text superCash;
        public Text boostTime;
    }

    /// <summary>
    /// Same layout as the elevator struct, with five stats. Each property label must also carry an
    /// UpgradeEffect for UpgradeMineShaftEffect.
    /// </summary>
    [Serializable] public struct MineShaftPopup
    {
        [Header("Infomation")]
        public Text level;
        public Text nextBoostAtLevel;
        public RectTransform levelSlideInner;
        public RectTransform levelSlideOuter;
        public Text superCashBonusLabel;
        public Image minerIcon;
        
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
    /// doubleCashLabel receives five times the cash from CashPiggyBankDisplay.
    /// </summary>
    [Serializable] public struct PiggyBankPopup
    {
        public Text cashLabel;
        public Text doubleCashLabel;
    }
    
    /// <summary>
    /// Plain GameObject handles toggled by SetActive. overlay and exitPopup are driven outside the
    /// ShowPopup switch as well.
    /// </summary>
    [Serializable] public struct Popup
    {
        public GameObject overlay;
        public GameObject worldMap;
        public GameObject exitPopup;
        public GameObject shopPopup;
        public GameObject gachaPopup;
        public GameObject boostPopup;
        public GameObject socialPopup;
        public GameObject ratingPopup;
        public GameObject collectPopup;
        public GameObject settingPopup;
        public GameObject managerPopup;
        public GameObject moreGamePopup;
        public GameObject overviewPopup;
        public GameObject elevatorPopup;
        public GameObject mineShaftPopup;
        public GameObject warehousePopup;
        public GameObject inventoryPopup;
        public GameObject dailyGiftPopup;
        public GameObject piggyBankPopup;
        public GameObject recollectPopup;
        public GameObject collectiblePopup;
        public GameObject skillBuilderPopup;
        public GameObject dailyMissionPopup;
        public GameObject expertPack1;
        public GameObject expertPack2;
        public GameObject starterPack;
        public GameObject offlinePack;
        public GameObject onOfflinePack;
        public GameObject hotDealPack;
    }

    /// <summary>
    /// Both labels receive the same value from RecollectDisplay.
    /// </summary>
    [Serializable] public struct RecollectPopup {
        public Text offlineCash;
        public Text storageCash;
    }

    /// <summary>
    /// Holds both sprite states, so the mute redraws can swap icons without loading assets.
    /// </summary>
    [Serializable] public struct SettingPopup
    {
        public Text musicLabel;
        public Text soundLabel;
        public Image musicIcon;
        public Image soundIcon;
        public Sprite normalButton;
        public Sprite disableButton;
    }

    /// <summary>
    /// content is the scroll content that SetShopBoothPosition repositions.
    /// </summary>
    [Serializable] public struct ShopPopup
    {
        public Text cash;
        public Text superCash;
        public RectTransform content;
    }

    /// <summary>
    /// Warehouse screen references. bonusloadPerTransporter keeps its lowercase spelling, and
    /// Inspector wiring must use that name.
    /// </summary>
    [Serializable] public struct WarehousePopup
    {
        [Header("Infomation")]
        public Text level;
        public Text nextBoostAtLevel;
        public RectTransform levelSlideInner;
        public RectTransform levelSlideOuter;
        public Text superCashBonusLabel;
        public Image transporterIcon;
        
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
    /// Only the cash label is driven from here. It is updated together with the main screen and
    /// shop by CashDisplay.
    /// </summary>
    [Serializable] public struct WorldMap {
        public Text cash;
    }
    #endregion
}
