/*
 * Runs the prestige tower: a vertical list of floors, one per skill tree entry, where each
 * UpgradeSkillTree call earns the next entry's effect and the player then builds that floor to
 * reveal it. Two counters in Properties carry the state. UpgradeSkillTree raises currentSkill and
 * applies the effect at once, while Build, or ForceBuild on close, brings lastSkill up to match
 * and fills the floor's image. Initialize must run after Properties is set, because it labels
 * every floor, draws the built ones and, when a floor is pending, opens the popup scrolled to it
 * with scrolling locked. OpenPrestigeTower plays an opening clip and shows the popup only when the
 * clip ends, and ClosePrestigeTower hides it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class SkillBuilder : MonoBehaviour {

    /// <summary>
    /// Set in Awake so other scripts can reach the builder; whichever instance wakes last is the
    /// one stored.
    /// </summary>
    public static SkillBuilder instance = null;
    /// <summary>
    /// Filled in Awake with the Animation on each floor, in the same order as floors, so
    /// OpenAnimate can play the default clip by index.
    /// </summary>
    private Animation[] animations;

    /// <summary>
    /// Scratch value reused across the Initialize loop; the switch overwrites it for each entry
    /// before it is read.
    /// </summary>
    private string labelPrefix = string.Empty;

    /// <summary>
    /// Name of the clip on openAnimate; its length sets the delay before the tower popup appears.
    /// </summary>
    private string animateClip = "Open Prestige Tower";
    private string buildingPreview = "Building Preview";
    private string buildingDefault = "Building Default";

    private string boostIncomeBonus = "Boost Income Bonus +";
    private string productionAllMine = "Production All Mine + ";
    private string boostIncomeDuration = "Boost Income Duration + ";
    private string managerBoostDuration = "Manager Boost Duration +";
    private string mineShaftTotalExtraction = "Mine Shaft Total Extraction x";
    private string elevatorTotalTransportation = "Elevator Total Transportation x";
    private string warehouseTotalTransportation = "Warehouse Total Transportation x";
    private string maximumBoostIncomeDuration = "Maximium Boost Income Duration + ";
    /// <summary>
    /// Shown when an unbuilt floor is tapped.
    /// </summary>
    private string notification = "Prestige more in any mine to unlock.";

    private Properties properties;
    /// <summary>
    /// Cached in Awake from the open clip's length and reused by every OpenAnimate run.
    /// </summary>
    private WaitForSeconds waitForSeconds;
    private RectTransform worldRectTransform;
    /// <summary>
    /// Set while the tower popup is up, either through OpenPrestigeTower or when Initialize finds a
    /// pending floor. It blocks a second open and tells ClosePrestigeTower whether a pending build
    /// must be forced.
    /// </summary>
    private bool openPrestigeTower = false;

    [SerializeField] private float shakeTime;
    [SerializeField] private float shakeAmount;
    /// <summary>
    /// Total scroll distance, spread evenly across all floors; see the position formula in
    /// Initialize.
    /// </summary>
    [SerializeField] private float contentOffset;
    [SerializeField] private Graphic graphic;
    [SerializeField] private WorldMap worldMap;
    [SerializeField] private Text prestigeLabel;
    [SerializeField] private Button buildButton;
    [SerializeField] private Animation openAnimate;
    [SerializeField] private RectTransform content;
    [SerializeField] private Transform scrollView;
    [SerializeField] private ScrollRect scrollRect;
    [SerializeField] private GameObject closeButton;
    [SerializeField] private GameObject buildFXNormal;
    [SerializeField] private GameObject buildFXSpecial;
    /// <summary>
    /// Parallel to skillTree: floors[i] shows skillTree[i]. Each floor needs an Image, a Button, an
    /// Animation, a Text on its first child, and a second child that stays shown while the floor is
    /// unbuilt.
    /// </summary>
    [SerializeField] private GameObject[] floors;
    [SerializeField] private SkillTree[] skillTree;

    [System.Serializable]
    public struct Properties {
        /// <summary>
        /// Number of floors built and drawn filled; it stays at or below currentSkill.
        /// </summary>
        public int lastSkill;
        /// <summary>
        /// Number of entries earned, from 0 to skillTree.Length; the entry at currentSkill - 1 is
        /// the most recent one.
        /// </summary>
        public int currentSkill;
        public float adsBoostTime;
        public float adsBoostBonus;
        public float managerBoostTime;
        public float productionAllMine;
        public float maximumAdsBoostTime;
    };

    public enum SkillTYPE {
        MinerSkin,
        AdsBoostTime,
        AdsBoostBonus,
        AssistantSkin,
        TransporterSkin,
        ManagerBoostTime,
        ProductionAllMine,
        MaximumAdsBoostTime,
    };

    [System.Serializable]
    public struct SkillTree {
        public SkillTYPE skillTYPE;
        /// <summary>
        /// Amount the entry adds to its stat, or for skin types the value passed to
        /// Collectible.UnlockSkin.
        /// </summary>
        public float effective;
    };

    public Properties Property {
        get { return properties; }
        set { properties = value; }
    }

    // ######################################## //
    private void Awake() {
        instance = this;

        animations = new Animation[floors.Length];
        for(int i = 0; i < animations.Length; i++) {
            animations[i] = floors[i].GetComponent<Animation>();
        }
        // The clip named animateClip must exist on openAnimate for its length to be read here.
        waitForSeconds = new WaitForSeconds(openAnimate.GetClip(animateClip).length);
        worldRectTransform = openAnimate.gameObject.GetComponent<RectTransform>();
    }

    // ######################################## //
    public void Initialize() {
        // Nothing is pending when the two counters match, so the close button shows and building
        // is off. Otherwise the player must build before leaving.
        closeButton.SetActive(properties.currentSkill == properties.lastSkill);
        buildButton.interactable = !(properties.currentSkill == properties.lastSkill);
        // For example, 3 floors built out of 10 entries reads "3/10".
        prestigeLabel.text = properties.lastSkill + "/" + skillTree.Length.ToString();

        for(int i = 0; i < skillTree.Length; i++) {
            switch(skillTree[i].skillTYPE) {
                case SkillTYPE.MinerSkin: labelPrefix = mineShaftTotalExtraction; break;
                case SkillTYPE.AdsBoostTime: labelPrefix = boostIncomeDuration; break;
                case SkillTYPE.AdsBoostBonus: labelPrefix = boostIncomeBonus; break;
                case SkillTYPE.ProductionAllMine: labelPrefix = productionAllMine; break;
                case SkillTYPE.AssistantSkin: labelPrefix = elevatorTotalTransportation; break;
                case SkillTYPE.ManagerBoostTime: labelPrefix = managerBoostDuration; break;
                case SkillTYPE.TransporterSkin: labelPrefix = warehouseTotalTransportation; break;
                case SkillTYPE.MaximumAdsBoostTime: labelPrefix = maximumBoostIncomeDuration; break;
            }

            // Skin entries get a multiplier label with no percent sign, and the other types get a
            // trailing "%". For example, an AdsBoostBonus entry with effective 25 reads "Boost
            // Income Bonus +25%".
            if(skillTree[i].skillTYPE == SkillTYPE.MinerSkin || skillTree[i].skillTYPE == SkillTYPE.AssistantSkin || skillTree[i].skillTYPE == SkillTYPE.TransporterSkin) {
                floors[i].transform.GetChild(0).GetComponent<Text>().text = (labelPrefix + skillTree[i].effective.ToString());
            } else {
                floors[i].transform.GetChild(0).GetComponent<Text>().text = (labelPrefix + skillTree[i].effective.ToString() + "%");
            }

            // Floors below lastSkill are drawn full, and floors from lastSkill upward start empty
            // with their second child shown. For example, with lastSkill 3, floors 0–2 are filled
            // and floors 3 and up are empty.
            floors[i].GetComponent<Image>().fillAmount = properties.lastSkill > i ? 1 : 0;
            floors[i].transform.GetChild(1).gameObject.SetActive(properties.lastSkill <= i);

            // The index is passed as a parameter so each listener keeps its own floor number
            // instead of sharing the loop variable.
            AddListener(floors[i].GetComponent<Button>(), i);
        }

        // With a floor earned but not built, the popup opens straight away, scrolled to the built
        // height. For example, with contentOffset 1000, 10 entries and lastSkill 3: y = -1000 / 10
        // * 3 = -300.
        if(properties.currentSkill != properties.lastSkill) {
            content.anchoredPosition = new Vector2(content.anchoredPosition.x, -contentOffset / skillTree.Length * properties.lastSkill);
            graphic.ShowPopup(true, Graphic.Dialog.SkillBuilder);
            // Scrolling stays off until BuildAnimate or ForceBuild turns it back on.
            scrollRect.enabled = false;
            openPrestigeTower = true;
        }
    }

    // ######################################## //
    private void AddListener(Button button, int index) {
        button.onClick.AddListener(delegate {
            // Taps on built floors do nothing.
            if(index < properties.lastSkill) {
                return;
            }

            // Unbuilt floors play their preview clip and tell the player that more prestige is
            // needed.
            floors[index].GetComponent<Animation>().Play(buildingPreview);
            Notify.instance.ShowNotification(notification);
            Sound.instance.Play("Notification");
        });
    }

    // ######################################## //
    public void UpgradeSkillTree() {
        // A prestige past the last floor grants nothing more.
        if(properties.currentSkill == skillTree.Length) {
            return;
        }

        // Incrementing first makes currentSkill - 1 below point at the newly earned entry. For
        // example, from 2 the counter becomes 3 and skillTree[2] is applied. Stat effects add to
        // the stored totals and skins go to Collectible. lastSkill is left alone, so the floor
        // stays pending until it is built.
        properties.currentSkill++;

        switch(skillTree[properties.currentSkill - 1].skillTYPE) {
            case SkillTYPE.AdsBoostTime: properties.adsBoostTime += skillTree[properties.currentSkill - 1].effective; break;
            case SkillTYPE.AdsBoostBonus: properties.adsBoostBonus += skillTree[properties.currentSkill - 1].effective; break;
            case SkillTYPE.ManagerBoostTime: properties.managerBoostTime += skillTree[properties.currentSkill - 1].effective; break;
            case SkillTYPE.ProductionAllMine: properties.productionAllMine += skillTree[properties.currentSkill - 1].effective; break;
            case SkillTYPE.MaximumAdsBoostTime: properties.maximumAdsBoostTime += skillTree[properties.currentSkill - 1].effective; break;
            case SkillTYPE.MinerSkin: Collectible.instance.UnlockSkin(Collectible.SkinTYPE.Miner, skillTree[properties.currentSkill - 1].effective); break;
            case SkillTYPE.AssistantSkin: Collectible.instance.UnlockSkin(Collectible.SkinTYPE.Assistant, skillTree[properties.currentSkill - 1].effective); break;
            case SkillTYPE.TransporterSkin: Collectible.instance.UnlockSkin(Collectible.SkinTYPE.Transporter, skillTree[properties.currentSkill - 1].effective); break;
        }
    }

    // ######################################## //
    public void Build() {
        // Brings lastSkill up to every earned floor at once; the animation below only draws the
        // top one.
        properties.lastSkill = properties.currentSkill;
        prestigeLabel.text = properties.lastSkill + "/" + skillTree.Length.ToString();
        buildButton.interactable = false;
        StartCoroutine(BuildAnimate());
    }

    // ######################################## //
    private IEnumerator BuildAnimate() {
        // lastSkill - 1 is the top built floor, so this needs lastSkill of at least 1, which means
        // at least one upgrade before Build.
        floors[properties.lastSkill - 1].transform.GetChild(1).gameObject.SetActive(false);

        SkillTYPE target = skillTree[properties.lastSkill - 1].skillTYPE;
        // Skin floors get the special effect and stat floors the normal one.
        if(target == SkillTYPE.MinerSkin || target == SkillTYPE.AssistantSkin || target == SkillTYPE.TransporterSkin) {
            Instantiate(buildFXSpecial, floors[properties.lastSkill - 1].transform.position, Quaternion.identity);
        } else {
            Instantiate(buildFXNormal, floors[properties.lastSkill - 1].transform.position, Quaternion.identity);
        }

        Image image = floors[properties.lastSkill - 1].GetComponent<Image>();
        // A local wait that shadows the cached clip-length field. Adding 0.05 every 0.05 s fills
        // an empty image in about 20 steps, roughly one second.
        WaitForSeconds waitForSeconds = new WaitForSeconds(0.05f);
        while(image.fillAmount < 1) {
            image.fillAmount += 0.05f;
            yield return waitForSeconds;
        }

        // Only once the fill completes can the player close the popup or scroll.
        closeButton.SetActive(true);
        scrollRect.enabled = true;
    }

    // ######################################## //
    public void OpenPrestigeTower() {
        // Stops a second open while the clip or the popup is already running.
        if(openPrestigeTower) {
            return;
        }

        openPrestigeTower = true;
        openAnimate.Play(animateClip);
        StartCoroutine(OpenAnimate());
    }

    // ######################################## //
    private IEnumerator OpenAnimate() {
        // Waits for the open clip's length, cached in Awake, so the popup appears when the clip
        // ends.
        yield return waitForSeconds;
        content.anchoredPosition = new Vector2(content.anchoredPosition.x, -contentOffset / skillTree.Length * properties.lastSkill);
        worldMap.CloseWorldMap();
        graphic.ShowPopup(true, Graphic.Dialog.SkillBuilder);
        // Unbuilt floors, from index lastSkill upward, are reset to their default clip.
        for(int i = 0; i < animations.Length; i++) {
            if(i >= properties.lastSkill) {
                animations[i].Play(buildingDefault);
            }
        }
        Sound.instance.Play("Popup");
    }

    // ######################################## //
    public void ClosePrestigeTower() {
        // Leaving with a floor earned but not built completes the build instantly.
        if(openPrestigeTower && properties.lastSkill != properties.currentSkill) {
            ForceBuild();
        }

        openPrestigeTower = false;
        // Resets the scale and position of the RectTransform that the open clip plays on.
        worldRectTransform.localScale = Vector3.one;
        worldRectTransform.anchoredPosition = Vector2.zero;
        graphic.ShowPopup(false, Graphic.Dialog.SkillBuilder);
    }

    // ######################################## //
    private void ForceBuild() {
        // Fills the first unbuilt floor, at index lastSkill, before lastSkill jumps to
        // currentSkill. The index stays in range because lastSkill is below currentSkill here, and
        // currentSkill is at most skillTree.Length.
        floors[properties.lastSkill].GetComponent<Image>().fillAmount = 1;
        floors[properties.lastSkill].transform.GetChild(1).gameObject.SetActive(false);
        prestigeLabel.text = properties.currentSkill + "/" + skillTree.Length.ToString();
        properties.lastSkill = properties.currentSkill;

        buildButton.interactable = false;
        closeButton.SetActive(true);
        scrollRect.enabled = true;
    }

    // ######################################## //
    public void ScrollViewShake() {
        StartCoroutine(Shake());
    }

    // ######################################## //
    private IEnumerator Shake() {
        // For shakeTime seconds of frame time, each frame moves the scroll view by a random offset
        // of at most shakeAmount. It then puts the view back where it was when the shake began.
        float timer = shakeTime;
        Vector3 shakePosition = Vector3.zero;
        Vector3 savePosition = scrollView.position;

        while(timer > 0) {
            // Only the x and y of the sphere sample are used, so z is left unchanged.
            shakePosition = Random.insideUnitSphere * shakeAmount;
            scrollView.position = savePosition + new Vector3(shakePosition.x, shakePosition.y, 0);
            timer -= Time.deltaTime;
            yield return null;
        }

        scrollView.position = savePosition;
    }
}
