/*
 * Plays, fades and stops music and sound effects through three audio sources, with volume settings
 * that persist in PlayerPrefs. clipTypeMap tags each clip name as "music" or "effect". That tag
 * picks the source that plays the clip, the slider that sets its volume, and whether StopMusic or
 * StopEffects silences it. A clip loaded by path is tagged by whether the path contains "music"; a
 * clip played through PlayMusic or PlayEffect takes that method's tag. One-shot effects play on
 * effect, looping effects on effectLoop and music on music, and every volume is the master volume
 * times the type volume.
 */
using System.Collections;
using System.Collections.Generic;
using OrbCreationExtensions;
using UnityEngine;
using UnityEngine.UI;

public class SoundController : MonoBehaviour {

    public static SoundController instance;
    
    public Slider masterVolumeSlider;
    public Slider musicVolumeSlider;
    public Slider effectVolumeSlider;

    public AudioSource music;
    public AudioSource click1;
    public AudioSource effect;
    public AudioSource effectLoop;

    /// <summary>
    /// These defaults apply until a value is saved under the matching PlayerPrefs key.
    /// </summary>
    public float masterVolume = 0.8f;
    public float musicVolume = 1f;
    public float effectVolume = 0.6f;

    /// <summary>
    /// Keyed by clip name, not by clip object, so clips with the same name share one tag, and each
    /// later load or play retags that name.
    /// </summary>
    private Hashtable clipTypeMap = new Hashtable();

    void Awake()
    {
        if (instance == null)
        {
            DontDestroyOnLoad(this);
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(this);
        }
    }

	// Use this for initialization
	void Start () {
        masterVolume = PlayerPrefs.GetFloat("masterVolume", masterVolume);
        musicVolume = PlayerPrefs.GetFloat("musicVolume", musicVolume);
        effectVolume = PlayerPrefs.GetFloat("effectVolume", effectVolume);

        // Playing and then stopping everything tags the two inspector clips as music and effect
        // and leaves nothing sounding.
        PlayMusic(music);
        PlayEffect(click1);
        StopAll();
    }

    public void PlayEffect(AudioSource audioSource)
    {
        if (audioSource.clip == null) return;
        clipTypeMap[audioSource.clip.name] = "effect";

        Play(audioSource.clip, false);
    }

    public void PlayMusic(AudioSource audioSource)
    {
        if (audioSource.clip == null) return;
        clipTypeMap[audioSource.clip.name] = "music";

        Play(audioSource.clip, true, 1f, "music");
    }

    public void PlayMusicIfNoMusic(string soundPath)
    {
        // Only the music source is checked, so a looping effect does not block this.
        if (music.isPlaying) return;

        // The path sets the tag, so a path without "music" in it loops on effectLoop instead of
        // the music source.
        Play(soundPath, true);
    }

    /// <summary>
    /// Dispatches on the type string; any type not listed, null included, plays the sound once.
    /// </summary>
    public void Play(SoundEffect soundEffect)
    {
        if (soundEffect.type == "loop")
        {
            Play(soundEffect.sound, true);
        }
        else if(soundEffect.type == "once")
        {
            Play(soundEffect.sound, false);
        }
        else if (soundEffect.type == "fadein")
        {
            StartCoroutine(FadeIn(soundEffect.sound, false));
        }
        else if(soundEffect.type == "fadeinloop")
        {
            StartCoroutine(FadeIn(soundEffect.sound, true));
        }
        else if(soundEffect.type == "fadeout")
        {
            // A timeMultiplier of 1 lowers the volume by one unit per second and 2 by half that,
            // so fading 0.48 to silence takes about 0.48 s here and 0.96 s for fadeoutlong.
            StartCoroutine(FadeOut(soundEffect.sound, 1.0f));
        }
        else if(soundEffect.type == "fadeoutlong")
        {
            StartCoroutine(FadeOut(soundEffect.sound, 2.0f));
        }
        else if(soundEffect.type == "stop")
        {
            // An empty or null sound stops everything, "music" and "effects" each stop a whole
            // category, and anything else is treated as a clip path.
            if(string.IsNullOrEmpty(soundEffect.sound))
            {
                StopAll();
            }
            else if(soundEffect.sound == "music")
            {
                StopMusic();
            }
            else if(soundEffect.sound == "effects")
            {
                StopEffects();
            }
            else
            {
                Stop(soundEffect.sound);
            }
        }
        else
        {
            Play(soundEffect.sound);
        }
    }

    public void Play(string soundPath, bool loop = false, float overrideVolume = 1f)
    {
        AudioClip audioClip = LoadAudioClip(soundPath);

        if (audioClip == null)
        {
            Debug.LogError("Play: No audio clip named: " + soundPath);
            return;
        }

        // LoadAudioClip has just tagged the clip, so this lookup returns the tag taken from
        // soundPath.
        Play(audioClip, loop, overrideVolume, clipTypeMap.GetString(audioClip.name));
    }

    private void Play(AudioClip clip, bool loop = false, float overrideVolume = 1f, string type = "effect")
    {
        if (clip == null) return;

        // With master 0.8 and effect 0.6, an effect plays at 0.48, and overrideVolume scales that
        // further.
        float volume = GetTypeVolume(clip) * overrideVolume;

        // A type other than effect or music plays nothing.
        if (type == "effect")
        {
            if (loop)
            {
                // A request for the looping effect that is already playing is ignored, so it does
                // not restart.
                if (effectLoop.isPlaying && effectLoop.clip == clip) return;
                
                effectLoop.clip = clip;
                effectLoop.loop = loop;
                effectLoop.volume = volume;
                effectLoop.Play();
            }
            else
            {
                effect.PlayOneShot(clip, volume);
            }
        }
        else if(type == "music")
        {
            if (loop)
            {
                // Clips are compared by name, so asking for the current track again leaves it
                // playing without a restart.
                if (music.isPlaying && music.clip.name == clip.name) return;

                music.clip = clip;
                music.loop = loop;
                music.volume = volume;
                music.Play();
            }
            else
            {
                Debug.Log("Play Music Once");
                // PlayOneShot plays over the looped track without replacing the source's clip.
                music.PlayOneShot(clip, volume);
            }
        }
    }

    private AudioSource GetAudioSource(string audioType, bool loop)
    {
        if (audioType == "effect")
        {
            if (loop) return effectLoop;
            return effect;
        }
        else if (audioType == "music")
        {
            return music;
        }

        return null;
    }

    private AudioClip LoadAudioClip(string soundPath)
    {
        AudioClip audioClip = ResourceController.instance.LoadSound(soundPath);
        if (audioClip == null)
        {
            return null;
        }
        // The check ignores case: "Music/theme" is tagged music, while "Melodic/playgame" is
        // tagged effect.
        if (soundPath.ToLower().Contains("music")) clipTypeMap[audioClip.name] = "music";
        else clipTypeMap[audioClip.name] = "effect";

        return audioClip;
    }

    public bool IsPlaying(AudioClip audioClip)
    {
        // Scans every active AudioSource in the loaded scenes, not only this controller's sources.
        AudioSource[] allAudioSources = FindObjectsOfType<AudioSource>();
        foreach (AudioSource audioSource in allAudioSources)
        {
            if (audioSource.clip == audioClip && audioSource.isPlaying) return true;
        }

        return false;
    }

    public void Stop(string sound)
    {
        // Only the empty string selects StopAll here; null goes on to the clip lookup.
        if(sound == string.Empty)
        {
            StopAll();
            return;
        }
        else if(sound == "music")
        {
            StopMusic();
            return;
        }
        else if(sound == "effects")
        {
            StopEffects();
            return;
        }

        AudioClip audioClip = ResourceController.instance.LoadSound(sound);

        AudioSource[] allAudioSources = FindObjectsOfType<AudioSource>();
        foreach (AudioSource audioSource in allAudioSources)
        {
            // Each source is matched by its assigned clip, and only the first match is stopped.
            if (audioSource.clip == audioClip)
            {
                audioSource.Stop();
                return;
            }
        }

        Debug.Log("Stop: No audio source active named: " + sound);
        return;
    }

    public void StopAll()
    {
        AudioSource[] allAudioSources = FindObjectsOfType<AudioSource>();
        foreach (AudioSource audioSource in allAudioSources)
        {
            audioSource.Stop();
        }
    }

    public void StopMusic()
    {
        AudioSource[] allAudioSources = FindObjectsOfType<AudioSource>();
        foreach (AudioSource audioSource in allAudioSources)
        {
            // Sources with no assigned clip are skipped; every source whose clip is tagged music
            // is stopped.
            if (audioSource.clip == null) continue;

            if (clipTypeMap.GetString(audioSource.clip.name) == "music")
            {
                audioSource.Stop();
            }
        }
    }

    public void StopEffects()
    {
        AudioSource[] allAudioSources = FindObjectsOfType<AudioSource>();
        foreach (AudioSource audioSource in allAudioSources)
        {
            if (audioSource.clip == null) continue;

            if (clipTypeMap.GetString(audioSource.clip.name) == "effect")
            {
                audioSource.Stop();
            }
        }
    }

    public void OnChangeMasterVolume(float value)
    {
        Debug.Log("OnChangeMasterVolume: " + value);
        masterVolume = value;
        // Saved right away so the value survives a restart.
        PlayerPrefs.SetFloat("masterVolume", value);
        PlayerPrefs.Save();

        AudioSource[] allAudioSources = FindObjectsOfType<AudioSource>();
        foreach(AudioSource audioSource in allAudioSources)
        {
            // Only playing sources are updated; each gets the combined volume for its tag, or 1 if
            // its clip has no tag.
            if (audioSource.isPlaying)
                audioSource.volume = GetTypeVolume(audioSource.clip);
        }
    }

    public void OnChangeMusicVolume(float value)
    {
        musicVolume = value;
        PlayerPrefs.SetFloat("musicVolume", value);
        PlayerPrefs.Save();

        AudioSource[] allAudioSources = FindObjectsOfType<AudioSource>();
        foreach (AudioSource audioSource in allAudioSources)
        {
            if (audioSource.isPlaying)
                audioSource.volume = GetTypeVolume(audioSource.clip);
        }
    }

    public void OnChangeEffectVolume(float value)
    {
        effectVolume = value;
        PlayerPrefs.SetFloat("effectVolume", value);
        PlayerPrefs.Save();

        AudioSource[] allAudioSources = FindObjectsOfType<AudioSource>();
        foreach (AudioSource audioSource in allAudioSources)
        {
            if (audioSource.isPlaying)
                audioSource.volume = GetTypeVolume(audioSource.clip);
        }
    }

    private float GetTypeVolume(AudioClip clip)
    {
        // An untagged clip plays at full volume and ignores the master slider.
        float targetVolume = 1f;
        if (clipTypeMap.GetString(clip.name) == "music")
        {
            // For example, master 0.5 and music 0.8 give 0.4.
            targetVolume = masterVolume * musicVolume;
        }
        else if (clipTypeMap.GetString(clip.name) == "effect")
        {
            targetVolume = masterVolume * effectVolume;
        }

        return targetVolume;
    }

    public IEnumerator FadeIn(string soundPath, bool loop = false, float maxVol = 1.0f)
    {
        AudioClip audioClip = LoadAudioClip(soundPath);

        if(audioClip == null)
        {
            Debug.Log("Play: No audio clip named: " + soundPath);
            yield break;
        }

        // The passed maxVol is replaced by the clip's current type volume, so the fade target
        // follows the sliders.
        maxVol = GetTypeVolume(audioClip);

        string type = clipTypeMap.GetString(audioClip.name);

        AudioSource audio = GetAudioSource(type, loop);

        while (audio.isPlaying) yield return null; //wait until was not playing

        // Reached only after the chosen source has stopped playing.
        audio.clip = audioClip;
        // Starts from silence when the source is louder than the target (0.9 against 0.48, say);
        // otherwise it fades up from its current volume, such as 0.2.
        audio.volume = audio.volume > maxVol ? 0 : audio.volume;
        audio.Play();

        audio.loop = loop;

        yield return StartCoroutine(ChangeVolume(audio, maxVol));
    }

    public IEnumerator FadeOut(string soundPath, float timeMultiplier, float targetVolume = 0.0f)
    {
        AudioClip audioClip = ResourceController.instance.LoadSound(soundPath);

        if (audioClip == null)
        {
            Debug.Log("Play: No audio clip named: " + soundPath);
            yield break;
        }

        AudioSource localAudio = null;
        AudioSource[] allAudioSources = FindObjectsOfType<AudioSource>();
        // Takes the first source in the scene whose assigned clip is the loaded one; if none is
        // found, the fade is skipped.
        foreach (AudioSource audioSource in allAudioSources)
        {
            if (audioSource.clip == audioClip)
            {
                localAudio = audioSource;
                break;
            }
        }

        if (localAudio == null) yield break;

        yield return StartCoroutine(ChangeVolume(localAudio, targetVolume, timeMultiplier));

        // After the fade the source is stopped, and loop is cleared so a later Play on it does not
        // repeat.
        localAudio.volume = targetVolume;
        localAudio.Stop();
        localAudio.loop = false;
    }

    public IEnumerator ChangeVolume(AudioSource audio, float targetVolume, float timeMultiplier = 1f)
    {
        float volume = audio.volume;
        // The direction is chosen once, from the starting volume.
        if (targetVolume < volume)
        {
            while (volume > targetVolume)
            {
                // Each frame moves the volume by deltaTime divided by timeMultiplier; going from 0
                // to 0.48 at 60 frames per second with multiplier 1 takes about 29 steps of
                // 0.0167.
                volume -= Time.deltaTime / timeMultiplier;
                audio.volume = volume;
                yield return new WaitForEndOfFrame();
            }
        }
        else
        {
            while (volume < targetVolume)
            {
                volume += Time.deltaTime / timeMultiplier;
                audio.volume = volume;
                yield return new WaitForEndOfFrame();
            }
        }

        // The last step can overshoot, so the exact target is set once the loop ends.
        audio.volume = targetVolume;
    }
}
