/*
 * Central audio player reached through Sound.instance. Music and effects each have their own
 * AudioSource, and Play looks up a one-shot clip by asset name in the serialized audios list. Mute
 * flags toggle, are saved in PlayerPrefs and are reported through onMuteMusic and onMuteSound.
 * Start reapplies saved mutes by toggling from the unmuted default. It also serves the settings
 * popup: rating, a one-time subscribe reward and a tap counter.
 */
using UnityEngine;
using System;

public class Sound : MonoBehaviour {
    public static Sound instance = null;

    [Serializable] public struct Audio {
        public float volume;
        public AudioClip clip;
    };

    /// <summary>
    /// Counts Cheat taps for the lifetime of this object.
    /// </summary>
    private int cheatTaps;
    /// <summary>
    /// Both flags start false, meaning unmuted, each session; Start restores the saved state.
    /// </summary>
    private bool muteMusic;
    private bool muteSound;
    [SerializeField] private Audio[] audios;
    [SerializeField] private AudioSource musicSource;
    [SerializeField] private AudioSource soundSource;
    [SerializeField] private Graphic graphic;
    [SerializeField] private Transform settingPopup;

    /// <summary>
    /// Invoked with the new state after every toggle.
    /// </summary>
    public Action<bool> onMuteMusic;
    public Action<bool> onMuteSound;

    private string musicCheck = "MusicCheck";
    private string soundCheck = "SoundCheck";

    // ######################################## //
    public int MusicCheck {
        // 1 means muted and 0, the default, means playing.
        get { return PlayerPrefs.GetInt(musicCheck, 0); }
        set { PlayerPrefs.SetInt(musicCheck, value); }
    }

    // ######################################## //
    public int SoundCheck {
        get { return PlayerPrefs.GetInt(soundCheck, 0); }
        set { PlayerPrefs.SetInt(soundCheck, value); }
    }

    // ######################################## //
    private void Awake() {
        instance = this;
    }

    // ######################################## //
    private void Start() {
        // Toggling from the unmuted default gives muted and writes the same saved value back.
        if(MusicCheck == 1) {
            MuteMusic();
        }
        if(SoundCheck == 1) {
            MuteSound();
        }
        // Once subscribed, the subscribe entry stays hidden in later sessions.
        if(PlayerPrefs.HasKey("Subscribe")) {
            RemoveSubscribe();
        }
    }

    // ######################################## //
    private void OnDestroy() {
        // Clears the static reference so later lookups don't reach a destroyed object.
        instance = null;
    }

    // ######################################## //
    public void MuteMusic() {
        muteMusic = !muteMusic;
        musicSource.mute = muteMusic;
        MusicCheck = muteMusic ? 1 : 0;
        if(onMuteMusic != null) {
            onMuteMusic(muteMusic);
        }
    }

    // ######################################## //
    public void MuteSound() {
        muteSound = !muteSound;
        soundSource.mute = muteSound;
        SoundCheck = muteSound ? 1 : 0;
        if(onMuteSound != null) {
            onMuteSound(muteSound);
        }
    }

    // ######################################## //
    public void Play(string clipName) {
        // Array.Find returns a default Audio with a null clip when no name matches, so an unknown
        // name plays nothing. Every entry needs a clip, because its name is read.
        Audio audio = Array.Find(audios, ((target) => {
            return target.clip.name == clipName;
        }));

        if(audio.clip != null) {
            // PlayOneShot on the shared effects source lets clips overlap, each at its own entry's
            // volume.
            soundSource.PlayOneShot(audio.clip, audio.volume);
        }
    }

    // ######################################## //
    public void Cheat() {
        cheatTaps++;
        // Fires on every fifth tap: 5, 10, 15 and so on.
        if(cheatTaps % 5 == 0) {
            Controller.instance.Cheat();
        }
    }

    // ######################################## //
    public void OpenRate() {
        graphic.ShowPopup(true, Graphic.Dialog.Rating);
    }

    // ######################################## //
    public void Subscribe() {
        // Grants 50 super cash and saves the flag before opening the external page, so the reward
        // and the hidden entry persist.
        Controller.instance.SetSuperCash(50);
        PlayerPrefs.SetInt("Subscribe", 1);
        RemoveSubscribe();
        Application.OpenURL("https://channel.example/subscribe");
    }

    // ######################################## //
    private void RemoveSubscribe() {
        // Resizes the settings popup and hides its child at index 7, so the child order there must
        // not change.
        settingPopup.GetComponent<RectTransform>().sizeDelta = new Vector2(420, 550);
        settingPopup.GetChild(7).gameObject.SetActive(false);
    }
}
