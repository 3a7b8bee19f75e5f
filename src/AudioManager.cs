/*
 * Plays the game's music and three sound effects from one object, and keeps the sound and music
 * settings in PlayerPrefs. loadResources has to run first: it adds the two AudioSources and loads
 * the clips, and until then the music and effect sources are null. Music moves through Play, Pause
 * and UnPause, with musicPaused telling the next play whether to resume or start over. Every
 * effect goes through PlayEffect, which checks the sound setting at each call. The settings are
 * static, stored as 1 or 0, and a missing key counts as on.
 */
using UnityEngine;

public class AudioManager : Singleton<AudioManager> {

    private const string SoundKey = "Sound";
    private const string MusicKey = "Music";

    private AudioSource musicSource;
    private AudioSource effectsSource;
    private AudioClip lineLandClip;
    private AudioClip lineRemoveClip;
    private AudioClip lineSwipeClip;
    /// <summary>
    /// Set only when PauseGameMusic actually paused playing music, and cleared by the next play or
    /// stop; it makes PlayGameMusic resume instead of starting over.
    /// </summary>
    private bool musicPaused = false;

    public bool Initialized { get; private set; }

    public void loadResources() {
        musicSource = gameObject.AddComponent<AudioSource>();
        musicSource.clip = Resources.Load<AudioClip>("Sounds/GameMusic");

        effectsSource = gameObject.AddComponent<AudioSource>();
        lineLandClip = Resources.Load<AudioClip>("Sounds/LineLand");
        lineRemoveClip = Resources.Load<AudioClip>("Sounds/LineRemove");
        lineSwipeClip = Resources.Load<AudioClip>("Sounds/LineSwipe");

        Initialized = true;
    }

    // Goes on from where PauseGameMusic left it.
    public void PlayGameMusic() {
        if (!HasMusic() || musicSource.isPlaying) {
            return;
        }
        if (musicPaused) {
            musicSource.UnPause();
        } else {
            musicSource.Play();
        }
        musicPaused = false;
    }

    public void PauseGameMusic() {
        if (musicSource.isPlaying) {
            musicSource.Pause();
            musicPaused = true;
        }
    }

    public void StopGameMusic() {
        musicSource.Stop();
        musicPaused = false;
    }

    public void RePlayGameMusic() {
        // Stopping first clears the paused flag, so the music starts again from the beginning.
        StopGameMusic();
        PlayGameMusic();
    }

    public void PlayLineLand() {
        PlayEffect(lineLandClip);
    }

    public void PlayLineRemove() {
        PlayEffect(lineRemoveClip);
    }

    public void PlayLineSwipe() {
        PlayEffect(lineSwipeClip);
    }

    private void PlayEffect(AudioClip clip) {
        if (HasSound()) {
            effectsSource.PlayOneShot(clip);
        }
    }

    public static bool HasSound() {
        return PlayerPrefs.GetInt(SoundKey, 1) == 1;
    }

    public static void SetSound(bool on) {
        PlayerPrefs.SetInt(SoundKey, on ? 1 : 0);
        PlayerPrefs.Save();
    }

    private static bool HasMusic() {
        return PlayerPrefs.GetInt(MusicKey, 1) == 1;
    }

    public static void SetMusic(bool on) {
        PlayerPrefs.SetInt(MusicKey, on ? 1 : 0);
        PlayerPrefs.Save();
    }
}
