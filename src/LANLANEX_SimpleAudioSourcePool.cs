/*
 * Plays audio clips on AudioSources taken from a SimpleGameObjectPool that Awake builds, so Awake
 * must run before any play call. Each one-shot takes its own source, plays after an optional delay
 * and goes back to the pool after a wait as long as the clip. Each looping clip keeps one cue in
 * cueDictionary. Play and stop requests for that clip share the cue's isStopping flag and the
 * delayCue list, so a later request can cancel an earlier delayed one. currentSounds holds every
 * source taken out, and the static Fade helpers step a source's volume toward a target.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;


public class LANLANEX_SimpleAudioSourcePool : MonoBehaviour
{
    [SerializeField] private int m_PoolSize = 5;
    [SerializeField] private GameObject audioPoolPrefab;

    private SimpleGameObjectPool audioSourcePool;
    /// <summary>
    /// Holds one cue per clip, so a clip has at most one looping source; an entry is removed only
    /// when a stop runs to the end.
    /// </summary>
    private Dictionary<AudioClip, LANLANEX_AudioSourceCue> cueDictionary = new Dictionary<AudioClip, LANLANEX_AudioSourceCue>();
    private List<AudioSource> currentSounds = new List<AudioSource>();
    /// <summary>
    /// Holds clips whose delayed loop start is still waiting; StopLoop removes them so the waiting
    /// play returns without starting.
    /// </summary>
    private List<AudioClip> delayCue = new List<AudioClip>();

    /// <summary>
    /// Stops every tracked source with this clip, loops included; a stopped one-shot stays tracked
    /// until its own timer returns it.
    /// </summary>
    internal void StopOneShot(AudioClip clip)
    {
        foreach (AudioSource currentSound in currentSounds)
        {
            if (currentSound.clip == clip)
            {
                currentSound.Stop();
            }
        }
    }

    private void Awake()
    {
        audioSourcePool = new SimpleGameObjectPool(m_PoolSize, audioPoolPrefab, transform);
    }

    public void PlayOneShot(AudioClip ac, float volume = 1f, float delay = 0f, Transform position = null)
    {
        // The task is not awaited, so the caller returns at once while the delay and playback go
        // on.
        PlayOneShotAsync(ac, volume, delay, position);
    }

    internal async Task PlayOneShotAsync(AudioClip clip, float volumeScale = 1f, float delay = 0f, Transform position = null)
    {
        AudioSource playSource = audioSourcePool.GetOneObject().GetComponent<AudioSource>();
        currentSounds.Add(playSource);

        if (position != null)
        {
            playSource.gameObject.transform.position = position.position;
        }

        // With a position the sound is fully 3D at that point; without one it is 2D.
        playSource.spatialBlend = position == null ? 0.0f : 1.0f;
        playSource.volume = volumeScale;
        playSource.pitch = 1f;
        playSource.loop = false;
        playSource.clip = clip;

        // Tracked from the request, so IsPlaying counts a delayed one-shot before it sounds.
        if (delay > 0)
        {
            await Task.Delay(System.TimeSpan.FromSeconds(delay));
        }
        playSource.Play();

        // Not awaited; the timer starts at Play, so with delay 1 and a 2.5 s clip the source
        // returns about 3.5 s after the request.
        PlayOneShotFinishTask(playSource);
    }

    private async Task PlayOneShotFinishTask(AudioSource playSource)
    {
        // Waits the clip length in real seconds, with pitch already set to 1; a source stopped
        // early still waits the full length.
        await Task.Delay(System.TimeSpan.FromSeconds(playSource.clip.length));
        audioSourcePool.ReturnObject(playSource.gameObject);
        currentSounds.Remove(playSource);
    }

    public void PlayLoop(AudioClip clip, float delay = 0f, float fadeTime = 0f, float volume = 1f)
    {
        PlayLoopingSound(clip, delay, fadeTime, volume);
    }

    public void StopLoop(AudioClip clip, float delay = 0f, float fadeTime = 0f)
    {
        // Clearing the pending entry makes a PlayLoopingSound that is still in its delay return
        // without playing.
        if (delayCue.Contains(clip))
        {
            delayCue.RemoveAll(c => c == clip);
        }

        StopLoopingSound(clip, delay, fadeTime);
    }

    public void SetLoopingSoundVolume(AudioClip clip, float volume, bool smooth = true, float smoothspeed = 0.1f)
    {
        if (cueDictionary.TryGetValue(clip, out var cue))
        {
            if (cue.source != null)
            {
                // With smooth on, each call moves only that fraction of the way: from 1.0 toward
                // 0.0 with 0.1 the volume becomes 0.9, so repeated calls are needed to reach the
                // target.
                cue.source.volume = smooth ? Mathf.Lerp(cue.source.volume, volume, smoothspeed) : volume;
            }
        }
    }

    private async Task PlayLoopingSound(AudioClip clip, float delay = 0f, float fadeDuration = 0f, float volume = 1.0f)
    {
        if (!cueDictionary.TryGetValue(clip, out LANLANEX_AudioSourceCue soundCue))
        {
            soundCue                  = new LANLANEX_AudioSourceCue();
            soundCue.clip             = clip;
            soundCue.source           = audioSourcePool.GetOneObject().GetComponent<AudioSource>();
            this.currentSounds.Add(soundCue.source);
            soundCue.source.clip   = soundCue.clip;
            cueDictionary[clip] = soundCue;
        }

        // Clearing isStopping makes a stop that is waiting in its delay or fade-out give up and
        // keep the source.
        soundCue.clip       = clip;
        soundCue.isStopping = false;

        if (delay > 0)
        {
            delayCue.Add(clip);

            await Task.Delay(System.TimeSpan.FromSeconds(delay));

            // StopLoop removed the clip during the wait, so this start is dropped while the cue
            // stays in the dictionary.
            if (!delayCue.Contains(clip))
            {
                return;
            }
        }

        // A repeat request for a clip already sounding neither restarts it nor changes its volume.
        if (soundCue.IsPlaying())
        {
            return;
        }

        soundCue.source.loop = true;

        if (fadeDuration > 0)
        {
            // Starting at zero sets the step that Fade computes: for volume 0.8 over 1 s that is
            // ten steps of 0.08.
            soundCue.source.volume = 0f;
            await FadeIn(soundCue, fadeDuration, targetVolume: volume);
        }
        else
        {
            soundCue.source.volume = volume;
            soundCue.source.Play();
        }
    }

    private async Task StopLoopingSound(AudioClip clip, float delay = 0f, float fadeDuration = 0f)
    {
        if (!cueDictionary.TryGetValue(clip, out LANLANEX_AudioSourceCue soundCue))
        {
            return;
        }

        if (soundCue == null)
        {
            return;
        }

        // Set before the delay so that a play request arriving during it can clear the flag and
        // cancel this stop.
        soundCue.isStopping = true;

        if (delay > 0)
        {
            await Task.Delay(System.TimeSpan.FromSeconds(delay));
        }

        if (!soundCue.isStopping)
        {
            return;
        }

        if (!soundCue.IsPlaying())
        {
            return;
        }

        // FadeOut leaves the volume at 0, so this value is what a cancelled stop restores.
        float volumeBeforeFade = soundCue.source.volume;
        if (fadeDuration > 0)
        {
            await FadeOut(soundCue, fadeDuration);
        }
        else
        {
            soundCue.source.Stop();
        }

        // Checked again because a play request may arrive while the fade-out runs. The source then
        // stays pooled out and in the dictionary, and plays on at its volume from before the fade.
        if (!soundCue.isStopping)
        {
            soundCue.source.volume = volumeBeforeFade;
            return;
        }

        // Only a completed stop returns the source and forgets the cue, so the next PlayLoop for
        // this clip takes a new source.
        audioSourcePool.ReturnObject(soundCue.source.gameObject);
        currentSounds.Remove(soundCue.source);
        cueDictionary.Remove(clip);
    }

    internal bool IsPlaying(AudioClip clip)
    {
        // Matches any tracked source with this clip, so a delayed one-shot, or one stopped by
        // StopOneShot, reports true until it is returned.
        foreach (AudioSource currentSound in currentSounds)
        {
            if (currentSound.clip == clip)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Fades the current cue out, invokes the callback, then fades the next cue to full volume,
    /// each over the whole duration, so a duration of 1 s takes 2 s; nextSource must be non-null.
    /// </summary>
    public static async void Fading(LANLANEX_AudioSourceCue currentSource, LANLANEX_AudioSourceCue nextSource, float duration = 1.0f,
                                    UnityEngine.Events.UnityAction callback = null)
    {
        if (currentSource != null)
        {
            await Fade(currentSource.source, duration, targetVolume: 0f);
        }

        callback?.Invoke();
        await Fade(nextSource.source, duration, targetVolume: 1f);
    }

    public static async Task FadeIn(LANLANEX_AudioSourceCue currentSource, float duration, UnityEngine.Events.UnityAction callback = null,
                                    float targetVolume = 1.0f)
    {
        if (currentSource != null)
        {
            await Fade(currentSource.source, duration, targetVolume: targetVolume);
        }

        callback?.Invoke();
    }

    public static async Task FadeOut(LANLANEX_AudioSourceCue currentSource, float duration, UnityEngine.Events.UnityAction callback = null)
    {
        if (currentSource != null)
        {
            await Fade(currentSource.source, duration, targetVolume: 0f);
        }

        callback?.Invoke();
    }

    public static async Task Fade(AudioSource source, float duration, float targetVolume, int volumeChangesPerSecond = 10)
    {
        // Makes ten changes per second by default: a 0.5 s fade gives 5 steps 100 ms apart; a fade
        // under 0.1 s gets one step and jumps straight to the target.
        int   fadeSteps     = Mathf.Max(1, (int) (volumeChangesPerSecond * duration));
        int   fadeStepDelay = (int) (duration * 1000) / fadeSteps;
        // The step comes from the volume at the start, so a fade from 1 to 0 in 5 steps moves 0.2
        // each time.
        float fadeStepSize  = (targetVolume - source.volume) / fadeSteps;

        // Starting playback here is what actually starts a loop that PlayLoopingSound fades in.
        if (!source.isPlaying)
        {
            source.Play();
        }

        // Runs fadeSteps-1 changes, each followed by a wait, e.g. 400 ms in all for a 0.5 s fade,
        // before the final assignment sets the exact target.
        for (int i = 1; i < fadeSteps; i++)
        {
            // Unity's null check turns true once the source's object is destroyed, which ends the
            // fade early.
            if (source == null)
            {
                break;
            }

            source.volume += fadeStepSize;

            await Task.Delay(fadeStepDelay);
        }

        if (source != null)
        {
            source.volume = targetVolume;
        }
    }
}
