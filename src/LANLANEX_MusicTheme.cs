/*
 * Holds one piece of music as parallel lists: layers, each with a clip and fade state, and states,
 * each giving one target volume per layer by index. Activate takes one pooled object per layer
 * from the manager, sets its AudioSource playing and starts the layer at zero internal volume. The
 * manager then sets fade targets on layers and calls LerpToTarget every frame until each one
 * reports done. Deactivate returns the sources to the pool and clears the fade fields.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Container class for per theme audio information.
/// </summary>
[System.Serializable]
[CreateAssetMenu(menuName = "LANLANEX/Sound/Music Theme", fileName = "New Music Theme")]
public class LANLANEX_MusicTheme : ScriptableObject {
    /// <summary>
    /// Reset in OnEnable and OnDisable, so the asset starts each load inactive and Activate gives
    /// it fresh sources.
    /// </summary>
    [HideInInspector]
    public bool isActive = false;
    LANLANEX_MusicManager musicManager;

    /// <summary>
    /// The audible volume of a layer is internalVolume (the fade between states) multiplied by
    /// masterVolume (a separate fade set through UpdateVolume).
    /// </summary>
    [System.Serializable]
    public class LANLANEX_MusicLayer {
        [HideInInspector]
        public AudioSource source;
        [HideInInspector]
        public float targetMasterVolume = 1f;

        [HideInInspector]
        public float startval;
        [HideInInspector]
        public float endval;
        [HideInInspector]
        public float lerpFloat;
        [HideInInspector]
        public float blendTime;
        [HideInInspector]
        public float internalVolume;
        [HideInInspector]
        public float startMasterVolume;
        [HideInInspector]
        public float masterVolumeBlendTime;
        [HideInInspector]
        public float masterVolumeLerpFloat;
        [HideInInspector]
        public float endvalForDelay;
        [HideInInspector]
        public float blendTimeDelay;

        [SerializeField]
        public string layerName;
        [SerializeField]
        public AudioClip layerClip;

        private float masterVolume = 1f;
        [HideInInspector]
        public Text text;

        public LANLANEX_MusicLayer(string name) {
            layerName = name;
        }

        /// <summary>
        /// The fade starts from the layer's current internal volume, so a fade that is interrupted
        /// continues from where it is instead of jumping.
        /// </summary>
        public void SetLerpTarget(float end, float time) {
            // lerpFloat goes back to 0, so the progress of any earlier fade is dropped; the master
            // volume fade is left as it is.
            startval = internalVolume;
            endval = end;
            blendTime = time;
            lerpFloat = 0f;
        }

        /// <summary>
        /// Plays the target stored by SetDelayedLerpTarget, for the second half of a fade that
        /// waits until the old theme is silent.
        /// </summary>
        public void StartDelayedLerp() {
            SetLerpTarget(endvalForDelay, blendTimeDelay);
        }

        /// <summary>
        /// Only stores the target and time; nothing changes until StartDelayedLerp is called.
        /// </summary>
        public void SetDelayedLerpTarget(float end, float time) {
            endvalForDelay = end;
            blendTimeDelay = time;
        }

        /// <summary>
        /// Transitions between start and end
        /// and also sets the master volume
        /// </summary>
        /// <returns>Returns if the layer has reached its target volume or not,
        /// for measuring if the transitioning is done</returns>
        public bool LerpToTarget() {
            // The layer is done when both fades have finished or already sit on their targets;
            // exact values are then set, so any rounding from Lerp is removed.
            if (lerpFloat >= 1 || internalVolume == endval) {
                if (masterVolumeLerpFloat >= 1 || masterVolume == targetMasterVolume) {
                    masterVolume = targetMasterVolume;
                    internalVolume = endval;

                    source.volume = internalVolume * masterVolume;
                    return true;
                }
            }

            if (masterVolumeLerpFloat < 1 && masterVolume != targetMasterVolume) {
                // With a master blend time of zero, progress grows by the frame delta, so that
                // fade lasts about one second.
                masterVolumeLerpFloat += masterVolumeBlendTime == 0 ? Time.unscaledDeltaTime : Time.unscaledDeltaTime / masterVolumeBlendTime;
                masterVolume = Mathf.Lerp(startMasterVolume, targetMasterVolume, masterVolumeLerpFloat);
            }

            // Unscaled time keeps fades running while the game's time scale is 0. For example,
            // blendTime 2 at 60 fps adds about 0.0083 per frame, which is about 120 frames. A
            // blendTime of 0 jumps straight to the target.
            lerpFloat += blendTime == 0 ? 1 : Time.unscaledDeltaTime / blendTime;

            internalVolume = Mathf.Lerp(startval, endval, lerpFloat);
            source.volume = internalVolume * masterVolume;
            if (text) {
                text.text = layerName + ": " + (source.volume * 100).ToString() + "%";
            }

            // If no master fade was ever started, masterVolumeLerpFloat stays 0 and this returns
            // false, but the check at the top reports done on the next call.
            return lerpFloat >= 1 && masterVolumeLerpFloat >= 1;
        }

        /// <summary>
        /// Sets the master volume
        /// </summary>
        public void UpdateVolume(float newVolume, float blendtime = 0f) {
            targetMasterVolume = newVolume;

            // A zero blend time sets the volume at once; otherwise LerpToTarget blends from the
            // current master volume toward the target.
            if (blendtime == 0) {
                masterVolume = newVolume;
                source.volume = internalVolume * masterVolume;
            } else {
                startMasterVolume = masterVolume;
                masterVolumeBlendTime = blendtime;
                masterVolumeLerpFloat = 0f;
            }
            if (text) {
                text.text = layerName + ": " + (source.volume * 100).ToString() + "%";
            }
        }
    }

    [System.Serializable]
    public class LANLANEX_AudioState {
        [SerializeField]
        public string name;
        [SerializeField]
        public List<float> layerStates;
        [SerializeField]
        public float blendTime;

        public LANLANEX_AudioState(string name, int layers) {
            this.name = name;
            this.blendTime = 0.5f;
            // A new state starts every layer at volume 0, with a blend time of half a second.
            this.layerStates = new List<float>(new float[layers]);
        }

        /// <summary>
        /// Keeps layerStates the same length as the theme's layers when a layer is removed;
        /// AddToEnd adds a silent entry for a new layer.
        /// </summary>
        public void RemoveByIndex(int index) {
            layerStates.RemoveAt(index);
        }

        public void AddToEnd() {
            layerStates.Add(0);
        }
    }

    [SerializeField]
    public List<LANLANEX_MusicLayer> layers = new List<LANLANEX_MusicLayer>();

    [SerializeField]
    public List<LANLANEX_AudioState> states = new List<LANLANEX_AudioState>();

    /// <summary>
    /// Searches in order, so with duplicate names the first state wins; -1 means no state has that
    /// name.
    /// </summary>
    public int GetStateId(string name) {
        for (int i = 0; i < states.Count; i++) {
            if (states[i].name == name) {
                return i;
            }
        }

        return -1;
    }

    void OnEnable() {
        isActive = false;
    }
    void OnDisable() {
        isActive = false;
    }

    /// <summary>
    /// Reads only the first layer, so it needs at least one layer with a source set by Activate.
    /// </summary>
    public float GetPlayTime() {
        return layers[0].source.time;
    }
    public void SetPlayTime(float time) {
        foreach (var layer in layers) {
            layer.source.time = time;
        }
    }

    /// <summary>
    /// textrefs is optional; the label for layer i is textrefs[startindex + i], and null entries or
    /// indexes past the end are skipped.
    /// </summary>
    public void Activate(float volume, LANLANEX_MusicManager manager, Text[] textrefs = null, int startindex = 0) {
        isActive = true;
        musicManager = manager;
        musicManager.ToLog("Activating theme " + name);
        for (int i = 0; i < layers.Count; i++) {

            GameObject tempObj = musicManager.objPool.GetOneObject();

            AudioSource tempsource = tempObj.GetComponent<AudioSource>();

            tempObj.name = layers[i].layerName;

            tempsource.clip = layers[i].layerClip;
            tempsource.outputAudioMixerGroup = musicManager.mixerGroup;
            tempsource.Play();

            layers[i].source = tempsource;
            layers[i].internalVolume = 0f;
            // A zero blend time means the master volume is applied at once, so the layer stays
            // silent until a state fade raises internalVolume.
            layers[i].UpdateVolume(volume);

            if (textrefs != null && (startindex + i) < textrefs.Length) {
                if(textrefs[startindex + i]) {
                    layers[i].text = textrefs[startindex + i];
                    layers[i].text.text = layers[i].layerName + ": " + (layers[i].source.volume * 100).ToString() + "%";
                }
            }
        }
    }

    /// <summary>
    /// The manager calls this only once every layer's source has volume 0, so returning the sources
    /// to the pool cuts no sound off.
    /// </summary>
    public void Deactivate() {
        isActive = false;
        musicManager.ToLog("Deactivating theme " + name);
        foreach (var layer in layers) {
            if (layer.source) {
                musicManager.objPool.ReturnObject(layer.source.gameObject);
            }
            layer.lerpFloat = 0f;
            layer.startval = 0f;
            layer.endval = 0f;
            layer.blendTime = 0f;
        }
    }

    /// <summary>
    /// Calls Play on every layer's source together, so the layers stay in step.
    /// </summary>
    public void Restart() {
        foreach (var layer in layers) {
            layer.source.Play();
        }
    }
}
