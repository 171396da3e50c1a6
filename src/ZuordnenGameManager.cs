using System;
using System.Collections.Generic;
using Doozy.Engine.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = System.Random;


public class ZuordnenGameManager : MonoBehaviour
{
    [Serializable]
    public struct ZuordnenMode
    {
#if UNITY_EDITOR
        [Header("In welchem Raum soll das Spiel spielen")]
#endif
        [SerializeField] public CylevexGameManager.CylevexRaeume raum;

#if UNITY_EDITOR
        [Header("In welche Kameraposition soll sich die Kamera bewegen")]
#endif
        [SerializeField] public Transform kameraPosition;

#if UNITY_EDITOR
        [Header("Instrumente zum zuordnen")]
#endif
        [SerializeField] public List<InstrumentDragTarget> instrumente;
        [SerializeField] public KartenZuordnung tutorial;
    }

#if UNITY_EDITOR
    [SerializeField, Header("Instrumentenlisten. Vorerst nur 1.")]
#else
    [SerializeField]
#endif
    private List<ZuordnenMode> m_SpielDefinitionen = new List<ZuordnenMode>();
    
    [SerializeField]
    private TextExplodeAnimator m_TxtScore;

    [Serializable]
    public struct KartenZuordnung
    {
        public InstrumentDragTarget target;
        public Sprite sprite;
        public AudioClip audio;
        public string title;
    }

    [SerializeField] private float RoundTime = 90;
    private List<KartenZuordnung> aufgabenStack = new List<KartenZuordnung>();
    private Color comboSparkleColor = Color.white;
    internal InstrumentDragTarget draggingInstrument;

    [SerializeField] private KarteDragSource m_DragKarte;
    [SerializeField] private GameObject m_AfeenHalteKarte;
    [SerializeField] private Animator m_AffenAnimator;
    [SerializeField] private Sprite m_KlangbeispielSprite;
    [SerializeField] private Sprite m_KlangbeispielSpriteAkustik;
    [SerializeField] private Sprite m_InstrumentnameSprite;

    [SerializeField] private ParticleSystem m_MusicalNotesParticles;
    [SerializeField] private ParticleSystem m_StarsParticles;
    [SerializeField] private ParticleSystem m_ConfettiParticles;
    [SerializeField] private ParticleSystem m_DustParticles; 
    [SerializeField] private ParticleSystem m_StartGlitterParticles; 

    
    [SerializeField] private WorldSpaceCameraZoomer m_WorldSpaceZoomer;
    [SerializeField] private Camera m_WorldSpaceCamera;

    [SerializeField] private Transform m_BackgroundLeftmost;
    [SerializeField] private Transform m_BackgroundRight;

    [SerializeField] private Slider m_TimeLeftSlider;
    [SerializeField] private Image m_UIBackground;

    [SerializeField] private Color m_BackgroundColorDark;
    [SerializeField] private Color m_BackgroundColorLight;
    [SerializeField] private GameObject m_AkustikraumHilfeButton;

    [Header("Time slider")]
    [SerializeField] private Color m_TimeSliderDefaultColor;
    [SerializeField] private Color m_TimeSliderColorRed;
    [SerializeField] private AnimationCurve m_TimeSliderAnimationCurve;
    [SerializeField] private AudioClip m_TimeOverAudio;

    [SerializeField] private Image m_TimeSliderColor;
    [SerializeField] private Transform m_TimeSliderExplode;
    [SerializeField] private AnimationCurve m_SliderGrowCurve;

    [Header("Punkte display")]
    [SerializeField] private GameObject m_PointsDisplayPrefab;
    [SerializeField] private Transform m_PointsDisplayParent;
    private SimpleGameObjectPool m_PointsDisplayPool;

    [Header("Sounds")]
    [SerializeField]
    private AudioClip m_AudioError;
    [SerializeField]
    private AudioClip m_ButtonTap;
    [SerializeField]
    private LANLANEX_SoundList m_AffeNormal;
    [SerializeField]
    private LANLANEX_SoundList m_AffeAufgeregt;

    private readonly Random random = new Random();
    private AudioClip currentKlangbeispiel;
    private int score = 0;
    private ZuordnenMode currentGame;
    private int aufgabe = 0;
    private float TimeThisRound;
    private Vector2 resolution;
    public bool GameRunning = true;
    public bool GameStarted = false;
    private bool audioPlayed;
    internal void StartGame()
    {
        GameStarted = true;
        m_StartGlitterParticles.Stop();
    }

    public void RegisterBackButton()
    {
        //attach back button action to global close popup
        Singleton<CylevexGameManager>.instance.currentAndroidBackButton = () =>
        {
            EndGameNow();
        };
    }

    private void Start()
    {
        RegisterBackButton();
        m_PointsDisplayPool = new SimpleGameObjectPool(2, m_PointsDisplayPrefab, m_PointsDisplayParent);
        resolution = new Vector2(Screen.width, Screen.height);
        UpdateCameraScale();
        SetUpRoom(Singleton<CylevexGameManager>.instance.currentRaum);
        score = 0;
        m_StartGlitterParticles.Play();
        SetupAufgaben();

        //disable when tutorial is shown
        GameRunning = true;
        GameStarted = false;

        m_TxtScore.SetText(score.ToString(), 0f);

        m_DragKarte.gameObject.SetActive(true);
        m_AfeenHalteKarte.SetActive(true);

        m_TimeLeftSlider.value = 1;
        m_TimeSliderColor.color = m_TimeSliderDefaultColor;
        m_UIBackground.color = m_BackgroundColorDark;

        NewCard(true);
        
        if (Singleton<CylevexGameManager>.instance.ShouldShowTutorial())
        {
            UIPopup popup = UIPopup.GetPopup("Tutorial1");
            popup.Show(false);
        }
    }

    private void UpdateCameraScale()
    {
        m_WorldSpaceZoomer.m_BackgroundLeftTop = m_BackgroundLeftmost;
        m_WorldSpaceZoomer.m_BackgroundRightBottom = m_BackgroundRight;
        m_WorldSpaceZoomer.UpdateCameraScale(true);
    }

    void Update()
    {
        if (resolution.x != Screen.width || resolution.y != Screen.height)
        {
            UpdateCameraScale();
            resolution.x = Screen.width;
            resolution.y = Screen.height;
        }
        
        if (!GameRunning || !GameStarted) return; //waiting for tutorial end

        TimeThisRound += Time.deltaTime;

        if (TimeThisRound < 1.5f)
        {
            m_UIBackground.color = Color.Lerp(m_BackgroundColorDark, m_BackgroundColorLight, TimeThisRound);
        }

        if (Singleton<CylevexGameManager>.instance.currentSchwierigkeit != CylevexGameManager.CylevexSchwierigkeit.Endlos)
        {
            m_TimeLeftSlider.value = (RoundTime - TimeThisRound) / RoundTime;
            m_TimeSliderColor.color = Color.Lerp(m_TimeSliderDefaultColor, m_TimeSliderColorRed, m_TimeSliderAnimationCurve.Evaluate(1-m_TimeLeftSlider.value));
            
            if (RoundTime - TimeThisRound < 10 && !audioPlayed)
            {
                Singleton<LANLANEX_GlobalReferencer>.instance.GetAudioSourcePool().PlayLoop(m_TimeOverAudio, 0, 0, 0.75f);
                audioPlayed = true;
            }
            else if (RoundTime - TimeThisRound < 10 && audioPlayed)
            {
                m_TimeSliderExplode.localScale = Vector3.Lerp(Vector3.one, Vector3.one * 1.4f, m_SliderGrowCurve.Evaluate((10-(RoundTime - TimeThisRound))/10));
            }

            if (RoundTime - TimeThisRound < 0f)
            {
                EndGameNow();
            }
        }


    }

    private void EndGameNow()
    {
        StopKartenAudio();
        Singleton<LANLANEX_GlobalReferencer>.instance.GetAudioSourcePool().StopLoop(m_TimeOverAudio, 0, 0.5f);
        GameRunning = false;
        m_DragKarte.StopDrag();
        m_DragKarte.gameObject.SetActive(false);
        m_AfeenHalteKarte.SetActive(false);

        Singleton<CylevexGameManager>.instance.EndGame(score, Singleton<CylevexGameManager>.instance.currentRaum);
    }

    public void ButEndGame()
    {
        EndGameNow();
        LANLANEX_GlobalReferencer.audioPool.PlayOneShot(m_ButtonTap, 1f);
    }

    public void ButAkustikHilfe()
    {
        var pop = UIPopup.GetPopup("ZuordnenHilfeAkustik");
        pop.Show(false);
        bool flatHasBeenUp = false;
        pop.OnVisibilityChanged.AddListener((f) =>
        {
            if (f > 0.4f)
            {
                flatHasBeenUp = true;
            }
            if (!GameStarted && f <= 0f && flatHasBeenUp)
            {
                GameStarted = true;

                if (currentKlangbeispiel != null)
                {
                    LANLANEX_GlobalReferencer.audioPool.PlayLoop(currentKlangbeispiel, 0, 0.5f, 1f);
                }
            }
        });

        GameStarted = false;

        if (currentKlangbeispiel != null)
        {
            LANLANEX_GlobalReferencer.audioPool.StopLoop(currentKlangbeispiel, 0, 0.3f); //fade out
        }
    }

    private void SetupAufgaben()
    {
        aufgabenStack.Clear();
        aufgabe = 0;

        if (currentGame.instrumente == null) return;
        
        foreach (var instrumentengruppe in currentGame.instrumente)
        {
            if (instrumentengruppe.fortgeschritten && Singleton<CylevexGameManager>.instance.currentSchwierigkeit == CylevexGameManager.CylevexSchwierigkeit.Standard) continue;
            foreach (var sprite in instrumentengruppe.instrumentDefinition.m_SpriteList)
            {
                var zu = new KartenZuordnung();
                zu.target = instrumentengruppe;
                zu.sprite = sprite;
                zu.audio = null;
                zu.title = "";
                aufgabenStack.Add(zu);
            }

            foreach (var clip in instrumentengruppe.instrumentDefinition.m_Klangbeispiele.clips)
            {
                var zu = new KartenZuordnung();
                zu.target = instrumentengruppe;
                zu.sprite = Singleton<CylevexGameManager>.instance.currentRaum == CylevexGameManager.CylevexRaeume.Akustik ? m_KlangbeispielSpriteAkustik : m_KlangbeispielSprite;
                zu.audio = clip;
                zu.title = "";
                aufgabenStack.Add(zu);
            }

            if (Singleton<CylevexGameManager>.instance.currentSchwierigkeit == CylevexGameManager.CylevexSchwierigkeit.Standard)
            {
                var zu = new KartenZuordnung();
                zu.target = instrumentengruppe;
                zu.sprite = m_InstrumentnameSprite;
                zu.audio = null;
                zu.title = instrumentengruppe.instrumentDefinition.m_InstrumentTitel;
                aufgabenStack.Add(zu);
            }
        }

        Shuffle(aufgabenStack, 50);
    }

    void Shuffle(List<KartenZuordnung> list, int maxIter = 50)
    {
        int n = list.Count;
        while (n > 1)
        {
            n--;
            int k = random.Next(n + 1);
            (list[k], list[n]) = (list[n], list[k]);
        }

        //check for equal consecutive neighbours
        for (int i= 0; i < maxIter; i++)
        {
            for (int j = 0; j<list.Count-1; j++)
            {
                if (list[j].target.instrumentDefinition == list[j + 1].target.instrumentDefinition)
                {
                    KartenZuordnung zu = list[j + 1];
                    list.Remove(zu);
                    list.Add(zu);
                    break;
                }
            }
        }
    }

    public void SetUpRoom(CylevexGameManager.CylevexRaeume room)
    {
        foreach (var spieldefinition in m_SpielDefinitionen)
        {
            if (spieldefinition.raum == room)
            {
                currentGame = spieldefinition;
                m_WorldSpaceZoomer.ClearVisiblePoints();
                m_WorldSpaceZoomer.AddVisiblePoint(spieldefinition.kameraPosition.position);
            }

            foreach (var instrument in spieldefinition.instrumente)
            {
                instrument.gameObject.SetActive(spieldefinition.raum == room &&
                                                (instrument.fortgeschritten ? Singleton<CylevexGameManager>.instance.currentSchwierigkeit != CylevexGameManager.CylevexSchwierigkeit.Standard : true));

                if (spieldefinition.raum == room)
                {
                    var collider = instrument.gameObject.GetComponent<PolygonCollider2D>();

                    if (collider != null)
                    {
                        foreach (var pos in collider.points)
                        {
                            m_WorldSpaceZoomer.AddVisiblePoint(instrument.transform.TransformPoint(pos));
                        }
                    }
                }
            }

            if (spieldefinition.raum == room)
            {
                m_WorldSpaceZoomer.UpdateCameraScale(true);
            }
        }

        m_AkustikraumHilfeButton.SetActive(room == CylevexGameManager.CylevexRaeume.Akustik);
        m_TimeLeftSlider.gameObject.SetActive(Singleton<CylevexGameManager>.instance.currentSchwierigkeit != CylevexGameManager.CylevexSchwierigkeit.Endlos);
        score = 0;
    }

    private void StopKartenAudio()
    {
        if (currentKlangbeispiel != null)
        {
            LANLANEX_GlobalReferencer.audioPool.StopLoop(currentKlangbeispiel, 0, 0);
        }

        m_StarsParticles.Stop(true);
        m_MusicalNotesParticles.Stop(true);
        currentKlangbeispiel = null;
    }

    public void NewCard(bool first = false)
    {
        if (!GameRunning) return;

        if (aufgabenStack.Count == 0)
        {
            return;
        }
        KartenZuordnung zu = first ? currentGame.tutorial : aufgabenStack[(aufgabe++)%aufgabenStack.Count];
        m_DragKarte.AssignKarte(zu.target.instrumentDefinition, zu.sprite, zu.audio, zu.title);
        hatteFehlversuch = false;
        
        StopKartenAudio();

        if (zu.audio != null)
        {
            if (Singleton<CylevexGameManager>.instance.currentRaum != CylevexGameManager.CylevexRaeume.Akustik)
            {
                m_MusicalNotesParticles.Play(true);
                
            }
            else
            {
                m_StarsParticles.Play(true);
            }
            LANLANEX_GlobalReferencer.audioPool.PlayLoop(zu.audio, 1f, 0, 1f);
        }
        currentKlangbeispiel = zu.audio; //save reference to later stop the audio
        m_AffenAnimator.SetTrigger("richtig");
        LANLANEX_GlobalReferencer.audioPool.PlayOneShot(m_AffeNormal.GetNext(), 0.5f);
    }

    private void ShowPunkte(int punkte, Vector3 position)
    {
        var go = m_PointsDisplayPool.GetOneObject();
        go.GetComponent<PunktzahlTextAnimation>().Setup(position, punkte, () =>
        {
            m_PointsDisplayPool.ReturnObject(go);
        });
    }

    private bool hatteFehlversuch = false;

    public void DroppedOn(ZuordnenInstrumentDefinition correctInstrument)
    {
        if (!GameRunning) return;

        InstrumentDragTarget actualHit = this.draggingInstrument;
        if (actualHit == null) return;
        
        if (actualHit.instrumentDefinition == correctInstrument ||
            (actualHit.instrumentDefinition.m_AuchRichtig != null && actualHit.instrumentDefinition.m_AuchRichtig == correctInstrument && m_DragKarte.currentSprite == actualHit.instrumentDefinition.m_AuchRichtigSprite)
            )
        { 
            //korrektes dropping
            score += hatteFehlversuch ? 2:5;
            ShowPunkte(hatteFehlversuch ? 2 : 5, m_WorldSpaceCamera.ScreenToWorldPoint(Input.mousePosition));
            m_TxtScore.SetText(score.ToString(), 40f);

            LANLANEX_GlobalReferencer.audioPool.PlayOneShot(actualHit.instrumentDefinition.m_Erfolgssounds.GetNext(), 1f);

            StopKartenAudio();
            m_ConfettiParticles.gameObject.transform.position = m_WorldSpaceCamera.ScreenToWorldPoint(Input.mousePosition);
            m_ConfettiParticles.Stop(true);
            m_ConfettiParticles.Play(true);

            NewCard();
        }
        else
        {
            //falsches dropping
            hatteFehlversuch = true;
            m_DustParticles.gameObject.transform.position = m_WorldSpaceCamera.ScreenToWorldPoint(Input.mousePosition);
            m_DustParticles.Stop(true);
            m_DustParticles.Play(true);
            LANLANEX_GlobalReferencer.audioPool.PlayOneShot(m_AudioError,0.2f);
            m_AffenAnimator.SetTrigger("falsch");
            LANLANEX_GlobalReferencer.audioPool.PlayOneShot(m_AffeAufgeregt.GetNext(), 0.5f);
        }
    }
    
}
