using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sound effects and music by clip name (Resources "Audio/" + name). Effects and music are switched on or off
/// by the PlayerPrefs "sfx_volume" / "music_volume" that the player panel saves (1 = on, the default).
/// Lives on the persistent managers object.
/// </summary>
public class AudioManager : MonoBehaviour
{
    public static AudioManager instance;

    public static bool sfxOn = true;
    static bool musicOn = true;

    public AudioSource musicSource;
    public AudioSource effectSource;

    Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();
    Dictionary<string, AudioSource> loops = new Dictionary<string, AudioSource>();
    string currentMusic = "Menu";
    bool musicLoop = true;

    void Awake()
    {
        instance = this;
        UpdateAudioSettings();
    }

    void Start()
    {
        accendiMusica();
    }

    AudioClip GetClip(string clipName)
    {
        AudioClip clip;
        if (!clips.TryGetValue(clipName, out clip))
        {
            clip = Resources.Load<AudioClip>("Audio/" + clipName);
            clips[clipName] = clip;
        }
        return clip;
    }

    public static void playEffect(string clipName)
    {
        if (instance == null || !sfxOn)
        {
            return;
        }
        AudioClip clip = instance.GetClip(clipName);
        if (clip != null)
        {
            instance.effectSource.PlayOneShot(clip);
        }
    }

    public static void playEffectLoop(string clipName)
    {
        if (instance == null || !sfxOn)
        {
            return;
        }
        AudioSource source;
        if (!instance.loops.TryGetValue(clipName, out source))
        {
            source = instance.gameObject.AddComponent<AudioSource>();
            source.clip = instance.GetClip(clipName);
            source.loop = true;
            instance.loops[clipName] = source;
        }
        if (!source.isPlaying)
        {
            source.Play();
        }
    }

    public static void stopEffectLoop(string clipName)
    {
        AudioSource source;
        if (instance != null && instance.loops.TryGetValue(clipName, out source))
        {
            source.Stop();
        }
    }

    public static void playMusic(string clipName, bool loop)
    {
        if (instance == null)
        {
            return;
        }
        instance.currentMusic = clipName;
        instance.musicLoop = loop;
        if (!musicOn)
        {
            return;
        }
        AudioSource source = instance.musicSource;
        AudioClip clip = instance.GetClip(clipName);
        if (source.clip == clip && source.isPlaying)
        {
            return;
        }
        source.clip = clip;
        source.loop = loop;
        source.Play();
    }

    public static void stopMusic()
    {
        if (instance != null)
        {
            instance.musicSource.Stop();
        }
    }

    /// <summary>
    /// Reads the saved settings: effects off stops the running loops, music off stops the music.
    /// </summary>
    public void UpdateAudioSettings()
    {
        sfxOn = PlayerPrefs.GetInt("sfx_volume", 1) > 0;
        musicOn = PlayerPrefs.GetInt("music_volume", 1) > 0;
        Debug.Log("[AUDIO MANAGER] sfx " + sfxOn + ", music " + musicOn);

        if (!sfxOn)
        {
            foreach (AudioSource source in loops.Values)
            {
                source.Stop();
            }
        }
        if (!musicOn)
        {
            musicSource.Stop();
        }
    }

    /// <summary>
    /// Turns the music on again: the last music asked for (the menu music at start).
    /// </summary>
    public void accendiMusica()
    {
        playMusic(currentMusic, musicLoop);
    }
}
