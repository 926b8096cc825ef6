using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The map of mines: unlock, travel and prestige. One slot per Setting.mine entry and in the same
/// order, because a slot's index is the mine index Controller takes.
/// </summary>
public class WorldMap : MonoBehaviour
{
    #region Structs
    [Serializable]
    public struct MineSlot
    {
        public Text nameLabel;
        public Text stateLabel;
        /// <summary>The unlock price of a locked mine, the next prestige price of an unlocked one.</summary>
        public Text priceLabel;
        public Text multiplierLabel;
        public Button unlockButton;
        public Button enterButton;
        public Button prestigeButton;
    }

    /// <summary>
    /// The confirmation shown before a prestige: what it costs, the super cash it gives and the
    /// multiplier the mine restarts with.
    /// </summary>
    [Serializable]
    public struct PrestigePopup
    {
        public GameObject popup;
        public Text priceLabel;
        public Text superCashLabel;
        public Text multiplierLabel;
        public Button resetButton;
    }
    #endregion

    [SerializeField] private Model model = null;
    [SerializeField] private Setting setting = null;
    [SerializeField] private Graphic graphic = null;
    [SerializeField] private MineSlot[] mines = null;
    [SerializeField] private PrestigePopup prestigePopup;

    private int prestigeMine;

    #region Monobehaviour Events
    private void Awake()
    {
        for (int i = 0; i < mines.Length; i++)
            AddListener(i);

        prestigePopup.resetButton.onClick.AddListener(() => Controller.instance.ResetMine(prestigeMine));
    }
    #endregion

    /// <summary>
    /// index is a parameter of its own for each call, so each closure keeps its own mine.
    /// </summary>
    private void AddListener(int index)
    {
        mines[index].unlockButton.onClick.AddListener(() => Controller.instance.UnlockMine(index));
        mines[index].enterButton.onClick.AddListener(() => Controller.instance.EnterMine(index));
        mines[index].prestigeButton.onClick.AddListener(() => OpenPrestigePopup(index));
    }

    public void OpenWorldMap()
    {
        Display();
        graphic.ShowPopup(true, Graphic.Dialog.WorldMap);
        Sound.instance.Play("Popup");
    }

    /// <summary>
    /// Mines are unlocked in order, because Controller.UnlockMine appends the new mine to the save:
    /// only the first locked mine offers its unlock. The unlock button stays tappable when cash is
    /// short, so the tap answers with Controller's notice.
    /// </summary>
    private void Display()
    {
        Database.Data data = Controller.instance.Data;

        for (int i = 0; i < mines.Length; i++)
        {
            Mineral mineral = (Mineral)i;
            bool unlocked = i < data.mine.Count;
            int resetCount = unlocked ? data.mine[i].resetCount : 0;
            // Past maxReset the prestige price can't be paid, so the button goes.
            bool canPrestige = unlocked && resetCount < setting.mine[i].maxReset;

            mines[i].nameLabel.text = mineral.ToString();
            mines[i].stateLabel.text = i == data.targetMine ? "Playing" : unlocked ? "Unlocked" : "Locked";
            mines[i].multiplierLabel.text = "x" + model.GetMineMultiplier(mineral, resetCount).ToString();

            if (!unlocked)
                mines[i].priceLabel.text = Utilities.ConvertCash(model.GetMineUnlockPrice(mineral));
            else if (canPrestige)
                mines[i].priceLabel.text = Utilities.ConvertCash(model.GetPrestigePrice(mineral, resetCount + 1));
            else
                mines[i].priceLabel.text = "Max";

            mines[i].unlockButton.gameObject.SetActive(i == data.mine.Count);
            mines[i].enterButton.gameObject.SetActive(unlocked);
            mines[i].prestigeButton.gameObject.SetActive(canPrestige);
        }
    }

    public void OpenPrestigePopup(int index)
    {
        Database.Data data = Controller.instance.Data;
        Mineral mineral = (Mineral)index;
        int resetCount = data.mine[index].resetCount;

        prestigeMine = index;
        prestigePopup.priceLabel.text = Utilities.ConvertCash(model.GetPrestigePrice(mineral, resetCount + 1));
        prestigePopup.superCashLabel.text = "+" + model.GetSuperCashBonusOnReset(mineral).ToString();
        prestigePopup.multiplierLabel.text = "x" + model.GetMineMultiplier(mineral, resetCount).ToString()
            + " > x" + model.GetMineMultiplier(mineral, resetCount + 1).ToString();
        prestigePopup.popup.SetActive(true);
        Sound.instance.Play("Popup");
    }

    public void PrestigePopupClose()
    {
        prestigePopup.popup.SetActive(false);
    }

    public void CloseWorldMap()
    {
        graphic.ShowPopup(false, Graphic.Dialog.WorldMap);
    }
}
