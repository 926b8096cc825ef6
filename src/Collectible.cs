using System;
using System.Collections.Generic;
using UnityEngine;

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

    /// <summary>Raised with the new skin when the miner skin changes.</summary>
    public Action<int> changeMinerSkin;

    private void Awake()
    {
        instance = this;
    }

    public Properties Property
    {
        get { return properties; }
        set { properties = value; }
    }

    public void Initialize()
    {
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

    public void UnlockSkin(SkinTYPE type, float effective)
    {
    }

    public void CloseCollectible()
    {
    }
}
