/*
 * Links the music and sound sliders to the audio mixer and to PlayerPrefs. Load restores saved
 * values, with 0.8 when none is saved. Slider changes save at once and toggle a warning below 0.5
 * sound volume.
 */
using UnityEngine;
using UnityEngine.UI;

public class OptionsScreen : MonoBehaviour
{
    private float musicVolume = 1;
    private float soundVolume = 1;

    [SerializeField] Slider m_SliderMusic;
    [SerializeField] Slider m_SliderSounds;

    [SerializeField] AudioClip m_SoundsExampleSound;

    [SerializeField] GameObject m_TextFieldLowSoundWarning;

    public void Load()
    {
        musicVolume = PlayerPrefs.GetFloat("musicVolume", 0.8f);
        soundVolume = PlayerPrefs.GetFloat("soundVolume", 0.8f);

        m_SliderMusic.value = musicVolume;
        m_SliderSounds.value = soundVolume;

        // Master volume is reset to full on every Load; only music and sound levels are saved.
        LANLANEX_AudioMixer.MasterVolume = 1f;
        LANLANEX_AudioMixer.SoundVolume = soundVolume;
        LANLANEX_AudioMixer.MusicVolume = musicVolume;
    }

    // Start is called before the first frame update
    void Start()
    {
        // Load runs before the listeners are added, so setting the sliders here neither saves
        // values nor plays the sample.
        Load();
        m_TextFieldLowSoundWarning.SetActive(soundVolume < 0.5f);

        m_SliderSounds.onValueChanged.AddListener((float f) => { UpdateValues(); });
        // The sound slider gets a second listener that plays a sample of the new level.
        m_SliderSounds.onValueChanged.AddListener((float f) => { PlayExampleSound(); });
        m_SliderMusic.onValueChanged.AddListener((float f) => { UpdateValues(); });
    }


    void PlayExampleSound()
    {
        // Skipped while the sample is still playing, so dragging the slider does not stack copies.
        if (!Singleton<LANLANEX_GlobalReferencer>.instance.GetAudioSourcePool().IsPlaying(m_SoundsExampleSound))
            Singleton<LANLANEX_GlobalReferencer>.instance.GetAudioSourcePool().PlayOneShot(m_SoundsExampleSound);
    }

    void UpdateValues()
    {
        musicVolume = m_SliderMusic.value ;
        soundVolume = m_SliderSounds.value ;

        LANLANEX_AudioMixer.SoundVolume = soundVolume;
        LANLANEX_AudioMixer.MusicVolume = musicVolume;

        PlayerPrefs.SetFloat("musicVolume", musicVolume);
        PlayerPrefs.SetFloat("soundVolume", soundVolume);

        m_TextFieldLowSoundWarning.SetActive(soundVolume < 0.5f);
    }


}
