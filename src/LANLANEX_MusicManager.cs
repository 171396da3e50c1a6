using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static LANLANEX_MusicTheme;

/// <summary>
/// The main component for handling music. Needs to be put on the scene once
/// to properly function. It can adapt and play different themes and play
/// them in different states of variation. It handles Layer's volumes and
/// their transitions.
/// </summary>
public class LANLANEX_MusicManager : MonoBehaviour {
    //The themes that have been played, indexed by theme
    private LANLANEX_MusicTheme[] currentThemes = new LANLANEX_MusicTheme[0];
    //The currently active Theme index
    private int currentlyPlayingThemeIndex = -1;
    //The music theme's state index currently active.
    internal int currentState;
    //Translation Dictionary used to quickly turn a name of a theme to its index
    Dictionary<string, int> themeNameToThemeIndexTranslationDict = new Dictionary<string, int>();

    //All of the layers that are currently in the process of transitioning
    private List<LANLANEX_MusicLayer> musicChanges = new List<LANLANEX_MusicLayer>();
    private LANLANEX_MusicTheme empty;
    [SerializeField]
    List<LANLANEX_MusicTheme> listOfThemes;
    public List<LANLANEX_MusicTheme> themes
    {
        get => listOfThemes;
    }

    //The group the music is playing to
    [SerializeField]
    public UnityEngine.Audio.AudioMixerGroup mixerGroup;

    Stack<LANLANEX_MusicLayer> removalStackLayers;
    Stack<LANLANEX_MusicTheme> removalStackThemes;

    //Making sure an AudioSource is transitioning or fading out
    private bool isLerping = false;
    private LANLANEX_MusicTheme themeWaitingForDeactivation;
    List<LANLANEX_MusicTheme> toDeactivate = new List<LANLANEX_MusicTheme>();
    List<LANLANEX_MusicLayer> waitingForDeactivation = new List<LANLANEX_MusicLayer>();
    [HideInInspector]
    public int themeIndexForPause;
    [HideInInspector]
    public int stateIndexForPause;
    [HideInInspector]
    public bool isPaused;
    [HideInInspector]
    public float resumeTime;

    public bool verbose;

    public int PoolSize = 15;
    public SimpleGameObjectPool objPool;
    [HideInInspector]
    public bool vfade;

    [SerializeField]
    GameObject musicObjectParent;

    private void Awake() {
        if (musicObjectParent == null) {
            musicObjectParent = new GameObject("Music Manager Layers");
            musicObjectParent.transform.parent = transform;
        }
        GameObject sourceGameObject = new GameObject("Music Manager: Single Layer");

        sourceGameObject.transform.parent = transform;

        AudioSource source = sourceGameObject.AddComponent<AudioSource>();
        source.volume = 0f;
        source.loop = true;
        source.playOnAwake = false;
        source.priority = 128;

        sourceGameObject.transform.parent = transform;

        removalStackLayers = new Stack<LANLANEX_MusicLayer>();
        removalStackThemes = new Stack<LANLANEX_MusicTheme>();

        objPool = new SimpleGameObjectPool(PoolSize, sourceGameObject, musicObjectParent.transform);

        Destroy(sourceGameObject);
        if (!empty)
        {
            empty = ScriptableObject.CreateInstance<LANLANEX_MusicTheme>();
        }
    }

    //Basically this Update() is responsible for all of the sounds this
    //manager is subsequently playing. It fades out not needed AudioSources
    //and fades On needed ones.
    private void Update() {
        if (isLerping) {
            UpdateLerp();
        }
    }

    /// <summary>
    /// Runs each frame while isLerping. Layers that report their target reached are collected in a
    /// stack and removed after the loop, because removing from musicChanges while enumerating it
    /// would throw.
    /// </summary>
    void UpdateLerp() {
        foreach (var item in musicChanges) {
            if (item.LerpToTarget()) {
                removalStackLayers.Push(item);
            }
        }
        CleanUpMusicChanges();

        // A theme queued for deactivation is only released once every layer's volume is exactly
        // zero, so its pooled sources are never returned while still audible.
        foreach (var item in toDeactivate) {
            if (item.layers.All(x => x.source.volume == 0f)) {
                item.Deactivate();
                removalStackThemes.Push(item);
            }
        }
        CleanUpDeactivations();

        // Full-fade switch: the waiting theme starts only after all queued themes have been
        // deactivated. Its delayed targets become live here and its layers join musicChanges.
        if (!toDeactivate.Any() && themeWaitingForDeactivation) {
            currentlyPlayingThemeIndex = themeNameToThemeIndexTranslationDict[themeWaitingForDeactivation.name];
            // The waiting theme may have been deactivated during the fade-out, for example when a
            // state change re-enters the same theme, so it is activated again to get fresh pooled
            // sources.
            if (!themeWaitingForDeactivation.isActive) {
                themeWaitingForDeactivation.Activate(1f, this);
            }

            foreach (var t in currentThemes[currentlyPlayingThemeIndex].layers) {
                t.StartDelayedLerp();
            }

            // Restart calls Play on every layer, so the incoming theme begins from the top after
            // the silence.
            themeWaitingForDeactivation.Restart();
            musicChanges.AddRange(waitingForDeactivation);
            themeWaitingForDeactivation = null;
            waitingForDeactivation.Clear();
        }

        // Lerping stops only when no layer transitions remain. A pending full-fade theme is
        // started by the block above before this check can clear the flag.
        if (!musicChanges.Any()) {
            isLerping = false;
        }
    }

    private void CleanUpMusicChanges() {
        while (removalStackLayers.Count > 0) {
            musicChanges.Remove(removalStackLayers.Pop());
        }
    }

    private void CleanUpDeactivations() {
        while (removalStackThemes.Count > 0) {
            toDeactivate.Remove(removalStackThemes.Pop());
        }
    }

    /// <summary>
    /// Call this function to pause the music.
    /// It fades out all layers, and saves the theme, state & playtime,
    /// which can be resumed with .Play()
    /// </summary>
    /// <param name="blendTime">The amount of seconds the pause will take</param>
    public void Pause(float blendTime = 0f) {
        // A second Pause would overwrite the saved theme, state and time with the empty theme's
        // values. With no theme played yet there is nothing to pause.
        if (isPaused || GetCurrentTheme() == null) {
            return;
        }

        isPaused = true;
        themeIndexForPause = currentlyPlayingThemeIndex;
        stateIndexForPause = currentState;
        // The blend time is added to the resume position. For example, pausing at 30s with a 2s
        // blend resumes at 32s, where the music had reached when it fell silent.
        resumeTime = currentThemes[currentlyPlayingThemeIndex].GetPlayTime() + blendTime;
        // Switching to the internal empty theme fades out every current layer through the normal
        // theme-change path.
        ChangeTheme(empty, 0, blendTime);
    }

    /// <summary>
    /// Call this function to resume playing the music
    /// after it has been paused with .Pause()
    /// It resumes the theme, state & playtime
    /// </summary>
    /// <param name="blendTime">The amount of seconds the resuming will take</param>
    public void Play(float blendTime) {
        if (!isPaused) {
            return;
        }

        isPaused = false;
        // The time is set after ChangeTheme because ChangeTheme may activate the theme and start
        // its sources from zero.
        ChangeTheme(currentThemes[themeIndexForPause], stateIndexForPause, blendTime);
        currentThemes[themeIndexForPause].SetPlayTime(resumeTime);
        resumeTime = 0f;
        isLerping = true;
    }

    /// <summary>
    /// Call this function to change a current theme to another,
    /// with an optional blendtime. Long blendTimes will give
    /// very smooth transitions,
    /// while short ones can result jarring but quick changes.
    /// Do not use this for switching the current State, instead
    /// use ChangeState().
    /// </summary>
    /// <param name="themename">The theme you want to play</param>
    /// <param name="statename"></param>
    /// <param name="blendTime">The amount of seconds the fading-ish of layers costs</param>
    public void ChangeTheme(string themename, string statename, float blendTime = -1f) {
        LANLANEX_MusicTheme foundMusic = FindMusic(themename);
        if (foundMusic == null) {
            Debug.LogError("Could not find music theme: " + themename);
            return;
        }

        // GetStateId returns -1 when no state has that name. Only an index of 0 or more is passed
        // on.
        int state = foundMusic.GetStateId(statename);

        if (state > -1) {
            ChangeTheme(foundMusic, state, blendTime);
            return;
        }

        Debug.LogError("Could not find music state: " + statename + " for theme " + themename);
        return;
    }

    /// <summary>
    /// Call this function to change a ambiance theme to another,
    /// with an optional blendtime. Long blendTimes will give
    /// very smooth transitions,
    /// while short ones can result jarring but quick changes.
    /// Do not use this for switching the current State, instead
    /// use ChangeState().
    /// </summary>
    /// <param name="themename">The theme you want to play</param>
    /// <param name="statename"></param>
    /// <param name="blendTime">The amount of seconds the fading-ish of layers costs</param>
    public void ChangeAmbianceTheme(string themename, string statename, float blendTime = -1f) {
        LANLANEX_MusicTheme foundMusic = FindMusic(themename);
        if (foundMusic == null) {
            Debug.LogError("Could not find music theme: " + themename);
            return;
        }

        int state = foundMusic.GetStateId(statename);

        if (state > -1) {
            ChangeTheme(foundMusic, state, blendTime);
            return;
        }

        Debug.LogError("Could not find music state: " + statename + " for theme " + themename);
        return;
    }


    /// <summary>
    /// blendTime -1 means use the target state's own blendTime. With vFade the old theme fades out
    /// over half the blend and the new theme fades in over the other half, after the old one is
    /// silent.
    /// </summary>
    public void ChangeTheme(LANLANEX_MusicTheme newTheme, int state = 0, float blendTime = -1f, bool vFade = false) {
        if (GetCurrentTheme() == newTheme && currentState == state) {
            //Not changing anything
            return;
        }

        // Both the name lookup and the reference comparison route a same-theme request to
        // ChangeState, so a theme is never turned down and activated against itself.
        if (themeNameToThemeIndexTranslationDict.ContainsKey(newTheme.name) && currentlyPlayingThemeIndex == themeNameToThemeIndexTranslationDict[newTheme.name]
            || newTheme == null || GetCurrentTheme() == newTheme) {         //Same theme but different state, just treat it as a ChangeState()
            ChangeState(state, blendTime == -1 ? newTheme.states[state].blendTime : blendTime);
            return;
        }

        // A newer request cancels a pending full-fade entry, so a stale theme does not start once
        // the fade-out finishes.
        if (waitingForDeactivation.Any()) {
            waitingForDeactivation.Clear();
            themeWaitingForDeactivation = null;
        }

        LANLANEX_MusicTheme temp;
        // Activate new Theme
        int themeIndex = 0;
        if (themeNameToThemeIndexTranslationDict.ContainsKey(newTheme.name)) {
            themeIndex = themeNameToThemeIndexTranslationDict[newTheme.name];
            if (!currentThemes[themeIndex].isActive) {
                currentThemes[themeIndex].Activate(1f, this);
            }
        } else {
            // A theme seen for the first time is appended, and its index is recorded by name.
            // Indices are never reused or removed, so a saved pause index stays valid.
            System.Array.Resize(ref currentThemes, currentThemes.Length + 1);
            themeIndex = currentThemes.Length - 1;
            currentThemes[themeIndex] = newTheme;
            themeNameToThemeIndexTranslationDict.Add(newTheme.name, themeIndex);

            if (!currentThemes[themeIndex].isActive) {
                currentThemes[themeIndex].Activate(1f, this);
            }
        }

        // Example: a state blendTime of 2 with vFade gives 1 second to fade out and 1 second to
        // fade in.
        float blend = blendTime == -1 ? currentThemes[themeIndex].states[state].blendTime : blendTime;
        //Turn down current Theme if one is active
        blend = vFade ? blend / 2 : blend;

        if (currentlyPlayingThemeIndex != -1) {
            temp = currentThemes[currentlyPlayingThemeIndex];
            ToLog("Turning down" + temp.name);
            // A layer already in musicChanges is moved to the end, so it appears only once and is
            // stepped once per frame.
            foreach (LANLANEX_MusicLayer layer in temp.layers) {
                layer.SetLerpTarget(0f, blend);

                // remove from pending changes if needed and add to front of the queue
                if (musicChanges.Any(item => item == layer)) {
                    musicChanges.Remove(layer);
                }
                musicChanges.Add(layer);
            }
            if (toDeactivate.Contains(temp)) {
                toDeactivate.Remove(temp);
            }
            // Listing the old theme here makes UpdateLerp return its sources to the pool once they
            // reach zero volume.
            toDeactivate.Add(temp);
        }

        currentlyPlayingThemeIndex = themeIndex;
        temp = currentThemes[currentlyPlayingThemeIndex];

        currentState = state;

        // With vFade the targets are stored but not started. UpdateLerp applies them once
        // toDeactivate is empty.
        if (vFade) {
            themeWaitingForDeactivation = temp;
            for (int i = 0; i < temp.layers.Count; i++) {
                temp.layers[i].SetDelayedLerpTarget(temp.states[state].layerStates[i], blend);
                
                // remove from pending changes if needed and add to front of the queue
                if (waitingForDeactivation.Any(item => item == temp.layers[i])) {
                    waitingForDeactivation.Remove(temp.layers[i]);
                }
                waitingForDeactivation.Add(temp.layers[i]);
            }
            isLerping = true;
        } else {
            // Re-entering a theme that is still fading out removes it from deactivation, so its
            // sources are not pooled while it fades back in.
            if (toDeactivate.Contains(temp)) {
                toDeactivate.Remove(temp);
            }
            for (int i = 0; i < temp.layers.Count; i++) {
                temp.layers[i].SetLerpTarget(temp.states[state].layerStates[i], blend);

                // remove from pending changes if needed and add to front of the queue
                if (musicChanges.Any(item => item == temp.layers[i])) {
                    musicChanges.Remove(temp.layers[i]);
                }
                musicChanges.Add(temp.layers[i]);
            }
            isLerping = true;
        }
    }

    /// <summary>
    /// Call this function to change the current State of theme's Length. This will make the
    /// Manager turn on or off the different Theme's Layers to achieve the desired effect.
    /// For example, when going from peace to war, it could fade in drums and a second guitar
    /// and fade out the softer chords.
    /// Calling ChangeState() without ChangeTheme() beforehand will result in nothing happening.
    /// </summary>
    /// <param name="newState">The index of the state the current theme gets changed into.
    /// For indexing, look up the order of the states in the Manager.</param>
    /// <param name="blendTime">The amount of seconds for the fade</param>
    public void ChangeState(int newState, float blendTime = -1f, bool vFade = false) {
        ToLog(vFade.ToString());
        // This method assumes currentlyPlayingThemeIndex is valid whenever currentThemes is
        // non-empty.
        if (currentThemes.Length == 0 || currentThemes[currentlyPlayingThemeIndex] == null || !currentThemes[currentlyPlayingThemeIndex].isActive) {
            ToLog("No Theme active.");
            return;
        }
        if (currentThemes[currentlyPlayingThemeIndex].states.Count <= newState || newState < 0) {
            ToLog(string.Format("Current theme doesn't have a state with index {0}", newState));
            return;
        }

        // A full-fade state change goes through ChangeTheme. The same-theme check there sends it
        // back here without vFade.
        if (vFade) {
            ChangeTheme(currentThemes[currentlyPlayingThemeIndex], newState, blendTime, true);
            return;
        }

        if (currentState == newState) {
            ToLog("Staying in State " + currentThemes[currentlyPlayingThemeIndex].states[newState].name);
            return;
        }

        if (waitingForDeactivation.Any()) {
            waitingForDeactivation.Clear();
            themeWaitingForDeactivation = null;
        }

        ToLog("Changing to State " + currentThemes[currentlyPlayingThemeIndex].states[newState].name + " from " + currentThemes[currentlyPlayingThemeIndex].states[currentState].name);

        LANLANEX_MusicTheme temp = currentThemes[currentlyPlayingThemeIndex];

        // layerStates is indexed in parallel with layers, so each state must have exactly one
        // entry per layer.
        for (int i = 0; i < temp.layers.Count; i++) {
            temp.layers[i].SetLerpTarget(temp.states[newState].layerStates[i], blendTime == -1 ? temp.states[newState].blendTime : blendTime);

            // remove from pending changes if needed and add to front of the queue
            if (musicChanges.Any(item => item == temp.layers[i])) {
                musicChanges.Remove(temp.layers[i]);
            }
            musicChanges.Add(temp.layers[i]);
        }
        currentState = newState;
        isLerping = true;
    }

    public LANLANEX_MusicTheme GetCurrentTheme() {
        if (currentThemes.Length > 0 && currentlyPlayingThemeIndex >= 0)
            return currentThemes[currentlyPlayingThemeIndex];
        else
            return null;
    }

    public LANLANEX_AudioState GetCurrentState() {
        if (currentThemes.Length > 0 && (currentlyPlayingThemeIndex >= 0) && (currentThemes[currentlyPlayingThemeIndex].states.Count > currentState))
            return currentThemes[currentlyPlayingThemeIndex].states[currentState];
        else
            return null;
    }

    /// <summary>
    /// Callback function for the EventSystem to change the theme.
    /// </summary>
    /// <param name="newTheme"></param>
    public void ChangeThemeButton(LANLANEX_MusicTheme newTheme) {
        // vfade is set through VFadeOn, which lets UI toggles choose the switch style.
        ChangeTheme(newTheme, 0, -1f, vfade);
    }

    /// <summary>
    /// Callback function for the EventSystem to change the state.
    /// </summary>
    /// <param name="newState"></param>
    public void ChangeStateButton(int newState) {
        ChangeState(newState, -1f, vfade);
    }

    private LANLANEX_MusicTheme FindMusic(string themeName) {
        return listOfThemes.FirstOrDefault(theme => theme.name == themeName);
    }

    public void getTimings() {
        foreach (var item in currentThemes[currentlyPlayingThemeIndex].layers) {
            ToLog(item.source.time.ToString());
        }
        ToLog("To Deactivate" + toDeactivate.Count);
        ToLog("Waiting Theme" + themeWaitingForDeactivation?.name);
    }

    public void VFadeOn(bool value) {
        vfade = value;
    }

    public void ToLog(string loggingMessage) {
        if (verbose) {
            Debug.Log(loggingMessage);
        }
    }

}
