using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Worker skins: each kind of worker wears one of its unlocked skins, and the skin multiplies what
/// that worker carries.
/// </summary>
public class Collectible : MonoBehaviour
{
    public static Collectible instance = null;

    public enum SkinTYPE
    {
        Miner,
        Assistant,
        Transporter
    }

    /// <summary>
    /// The skins saved with the game: the one worn per kind, and the effect of each unlocked skin
    /// (the first is the plain skin, effect 1).
    /// </summary>
    [Serializable]
    public struct Properties
    {
        public int minerSkin;
        public int assistantSkin;
        public int transporterSkin;
        public List<float> minerUnlockSkin;
        public List<float> assistantUnlockSkin;
        public List<float> transporterUnlockSkin;

        public void Initialize()
        {
            minerSkin = assistantSkin = transporterSkin = 0;
            minerUnlockSkin = new List<float> { 1 };
            assistantUnlockSkin = new List<float> { 1 };
            transporterUnlockSkin = new List<float> { 1 };
        }
    }

    private Properties properties;
    private string notification = "Build the prestige tower to unlock.";

    /// <summary>
    /// One slot button per skin of each kind, in unlock order: slot 0 is the plain skin. Each slot
    /// has its effect label as child 0 and the worn mark as child 1.
    /// </summary>
    [SerializeField] private Graphic graphic = null;
    [SerializeField] private Button[] minerSkins = null;
    [SerializeField] private Button[] assistantSkins = null;
    [SerializeField] private Button[] transporterSkins = null;

    /// <summary>Raised with the new skin when the miner skin changes.</summary>
    public Action<int> changeMinerSkin;

    private void Awake()
    {
        instance = this;

        // Listeners are added once here; Initialize and UnlockSkin only redraw the slots.
        for (int i = 0; i < minerSkins.Length; i++)
            AddListener(minerSkins[i], SkinTYPE.Miner, i);
        for (int i = 0; i < assistantSkins.Length; i++)
            AddListener(assistantSkins[i], SkinTYPE.Assistant, i);
        for (int i = 0; i < transporterSkins.Length; i++)
            AddListener(transporterSkins[i], SkinTYPE.Transporter, i);
    }

    public Properties Property
    {
        get { return properties; }
        set { properties = value; }
    }

    /// <summary>
    /// Draws every slot from Property: an unlocked skin shows its multiplier and can be worn, a
    /// locked one answers a tap with the notice.
    /// </summary>
    public void Initialize()
    {
        Display(minerSkins, properties.minerUnlockSkin, properties.minerSkin);
        Display(assistantSkins, properties.assistantUnlockSkin, properties.assistantSkin);
        Display(transporterSkins, properties.transporterUnlockSkin, properties.transporterSkin);
    }

    private void Display(Button[] slots, List<float> skins, int skin)
    {
        for (int i = 0; i < slots.Length; i++)
        {
            slots[i].transform.GetChild(0).GetComponent<Text>().text = i < skins.Count ? "x" + skins[i].ToString() : "?";
            slots[i].transform.GetChild(1).gameObject.SetActive(i == skin);
        }
    }

    private void AddListener(Button button, SkinTYPE type, int index)
    {
        button.onClick.AddListener(delegate
        {
            if (index >= GetUnlockSkin(type).Count)
            {
                Notify.instance.ShowNotification(notification);
                Sound.instance.Play("Notification");
                return;
            }

            ChangeSkin(type, index);
        });
    }

    private List<float> GetUnlockSkin(SkinTYPE type)
    {
        switch (type)
        {
            case SkinTYPE.Assistant: return properties.assistantUnlockSkin;
            case SkinTYPE.Transporter: return properties.transporterUnlockSkin;
            default: return properties.minerUnlockSkin;
        }
    }

    /// <summary>
    /// Wears a skin. Miners cache their skin's effect, so a miner skin change is raised for every
    /// miner to read it again.
    /// </summary>
    private void ChangeSkin(SkinTYPE type, int skin)
    {
        switch (type)
        {
            case SkinTYPE.Assistant: properties.assistantSkin = skin; break;
            case SkinTYPE.Transporter: properties.transporterSkin = skin; break;
            default: properties.minerSkin = skin; break;
        }

        Initialize();

        if (type == SkinTYPE.Miner && changeMinerSkin != null)
            changeMinerSkin(skin);
    }

    public void OpenCollectible()
    {
        Initialize();
        graphic.ShowPopup(true, Graphic.Dialog.Collectible);
        Sound.instance.Play("Popup");
    }

    public float GetSkinEffective(SkinTYPE type)
    {
        List<float> skins;
        int skin;

        switch (type)
        {
            case SkinTYPE.Assistant:
                skins = properties.assistantUnlockSkin;
                skin = properties.assistantSkin;
                break;
            case SkinTYPE.Transporter:
                skins = properties.transporterUnlockSkin;
                skin = properties.transporterSkin;
                break;
            default:
                skins = properties.minerUnlockSkin;
                skin = properties.minerSkin;
                break;
        }

        return skins != null && skin >= 0 && skin < skins.Count ? skins[skin] : 1;
    }

    /// <summary>
    /// A skin granted by the prestige tower is worn at once, so the floor's effect applies without
    /// a visit to the collection.
    /// </summary>
    public void UnlockSkin(SkinTYPE type, float effective)
    {
        List<float> skins = GetUnlockSkin(type);
        skins.Add(effective);
        ChangeSkin(type, skins.Count - 1);
    }

    public void CloseCollectible()
    {
        graphic.ShowPopup(false, Graphic.Dialog.Collectible);
    }
}
