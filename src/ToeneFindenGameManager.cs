/*
 * Runs one timed round of a note-finding game: the player taps notes on an instrument, and a
 * parrot sings the note to find. Taps reach SpieleTon, which scores a match, or flags a miss and
 * arms the parrot to sing the target again. NeueAufgabe picks the next target and hands over to
 * PapageiTon, an async sequence of waits that dims the scene and sings the note. Update drives the
 * round clock, the dimming fade and the parrot's idle replay. Many bool fields gate these steps
 * across frames and async continuations, and EndGameNow stops them all by clearing GameRunning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using TMPro;
using Doozy.Engine.UI;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using System.Threading.Tasks;

public class ToeneFindenGameManager : MonoBehaviour
{
    public enum ToeneFindenInstrument
    {
        Posaune,
        Blockfloete,
        Harfe,
        Ukulele,
        Schlagzeug,
        Xylophon,
        Stimmgabel,
        Glaeser
    }

    [Serializable]
    public struct ToeneFindenMode
    {
        [SerializeField]
        public CylevexGameManager.CylevexRaeume raum;
        [SerializeField]
        public ToeneFindenInstrument instrument;
        [SerializeField]
        public TonFindenInstrument instrumentManager;
        [SerializeField]
        public List<GameObject> instrumentObject;
    }

    /// <summary>
    /// Groups a drag target, sprite, clip and title into one entry for aufgabenStack.
    /// </summary>
    private struct KartenZuordnung
    {
        public InstrumentDragTarget target;
        public Sprite sprite;
        public AudioClip audio;
        public string title;
    }

    [SerializeField]
    private TextExplodeAnimator m_TxtScore;

    [SerializeField]
    private List<ToeneFindenMode> m_SpielDefinitionen = new List<ToeneFindenMode>();

    [SerializeField]
    private Image m_SpielstartBlende;
    [SerializeField]
    private Color m_SpielstartBlendeDark;
    [SerializeField]
    private Color m_SpielstartBlendeLight;

    [SerializeField]
    private TextMeshProUGUI m_InstrumentenName;
    [SerializeField]
    private TextMeshProUGUI m_InstrumentenNameUntertitel;
    [SerializeField]
    private LANLANEX_StandardUISounds m_UISounds;
    public LANLANEX_StandardUISounds uiSounds
    {
        get
        {
            return m_UISounds;
        }
    }

	[SerializeField]
	private Animator m_PapageiAnimator;
    [SerializeField]
    private Animator m_SprechblaseTonname;
    [SerializeField]
    private Animator m_SprechblaseTongrafik;
    [SerializeField]
    private TextMeshProUGUI m_SprechblaseTonnameText;
    [SerializeField]
    private Image m_SprechblaseTongrafikImage;
    [SerializeField]
    private Image m_SprechblaseTongrafikNotenschluesselImage;
    [SerializeField]
    private Image m_SprechblaseTongrafikNotenKeyImage;

    [Header("Papagei")]
	[SerializeField]
	private Image m_PapageiSingenLines;
    [SerializeField]
    private Color m_PapageiSingenVisible;
    [SerializeField]
    private Color m_PapageiSingenInvisible;

    [SerializeField]
    private WorldSpaceCameraZoomer m_WorldSpaceZoomer;
    [SerializeField]
    private Transform m_BackgroundLeftmost;
    [SerializeField]
    private Transform m_BackgroundRight;

    [HideInInspector]
    public bool GameRunning = true;
    [HideInInspector]
    public bool GameStarted = false;

    [SerializeField]
    private float RoundTime = 90f;
    [Header("Time slider")]
    [SerializeField]
    private Color m_TimeSliderDefaultColor;
    [SerializeField]
    private Color m_TimeSliderColorRed;
    [SerializeField]
    private AnimationCurve m_TimeSliderAnimationCurve;
    [SerializeField]
    private AudioClip m_TimeOverAudio;
    [SerializeField]
    private Image m_TimeSliderColor;
    [SerializeField]
    private Transform m_TimeSliderExplode;
    [SerializeField]
    private Slider m_TimeLeftSlider;
    [SerializeField]
    private AnimationCurve m_SliderGrowCurve;

    [Header("Punkte display")]
    [SerializeField]
    private GameObject m_PointsDisplayPrefab;
    [SerializeField]
    private Transform m_PointsDisplayParent;
    private SimpleGameObjectPool m_PointsDisplayPool;

    [Header("Sounds")]
    [SerializeField]
    private AudioClip m_PapageiNein;
    [SerializeField]
    private AudioClip m_PapageiYes;
    [SerializeField]
    private AudioClip m_PapageiNeutral;
    [SerializeField]
    private AudioClip m_ButtonTap;

	private int score;
	private ToeneFindenMode currentGame;
	private TonFindenInstrument instrumentObject;

	List<KartenZuordnung> aufgabenStack = new List<KartenZuordnung>();

    private float TimeThisRound = 0;
    private Vector2 resolution;
    public TonFindenInstrument.Ton currentAufgabe;
    /// <summary>
    /// Returns -1 while the game is stopped, and 0 when a tap is consumed (a start, a correct
    /// answer, or a tap while the next task is pending). Otherwise it returns the instrument's
    /// error value for the wrong note. The tap's own sound plays before any of these checks except
    /// the stopped-game one.
    /// </summary>
    internal int SpieleTon(TonFindenInstrument.Ton t, bool spieleTonAb = true, bool ersterTon = false)
    {
        if (!GameRunning)
        {
            return -1;
        }

        // Any tap restarts the idle timer, so the parrot's automatic replay in Update waits
        // longer.
        timeSinceLastInteraction = 0;

        if (t.audioClip != null && spieleTonAb)
        {
            LANLANEX_GlobalReferencer.audioPool.PlayOneShot(t.audioClip);
        }

        // Between a correct answer and the parrot singing the next task, taps only sound;
        // PapageiTon clears this flag.
        if (hasPlayedCorrectButNotPresentedNewTaskYet)
        {
            return 0;
        }

        // The first tap chooses the opening note: its list index (the last match if captions
        // repeat) seeds the range for NeueAufgabe.
        if (!GameStarted)
        {
            // thats the first note played in this game
            for (int i = 0; i < instrumentObject.tonListe.Count; i++)
            {
                if (instrumentObject.tonListe[i].Equals(t))
                {
                    m_LastRandomIndex = i;
                }
            }

            // Setting this before StartGame makes NeueAufgabe avoid this caption for the first
            // real task.
            currentAufgabe = t;
            StartGame();
            return 0;
    	}

        if (t.caption == currentAufgabe.caption)
        {
            // A first-try hit scores 5 and a hit after any miss scores 2; the popup appears at the
            // mouse position in world space.
            score += hatteFehlversuch ? 2 : 5;
            ShowPunkte(hatteFehlversuch ? 2 : 5, m_WorldSpaceZoomer.cam.ScreenToWorldPoint(Input.mousePosition));
            m_TxtScore.SetText(score.ToString(), 40);

            LANLANEX_GlobalReferencer.audioPool.PlayOneShot(m_PapageiYes, 0.25f);
            m_PapageiAnimator.SetTrigger("yes");

            if (ersterTon)
            {
                currentAufgabe.caption = t.caption;
            }

            NeueAufgabe(1.5f);
            hasPlayedCorrectButNotPresentedNewTaskYet = true;

            return 0;
        }
        else
        {
            hatteFehlversuch = true;

            // The refusal is skipped while its clip still plays, so fast wrong taps don't stack
            // the sound and the animation.
            if (!LANLANEX_GlobalReferencer.audioPool.IsPlaying(m_PapageiNein))
            {
                m_PapageiAnimator.SetTrigger("no");
                LANLANEX_GlobalReferencer.audioPool.PlayOneShot(m_PapageiNein, 0.5f, 0.25f);
            }

            // After a miss, Update lets the parrot sing the target again once the instrument's
            // idle time has passed.
            papageiSollteTonVorspielen = true;

            return instrumentObject.GetGespieltError(t, currentAufgabe);
        }
    }

    private void ShowPunkte(int punkte, Vector3 position)
    {
		// The pooled object goes back to the pool through the callback handed to the animation.
		GameObject g = m_PointsDisplayPool.GetOneObject();
		g.GetComponent<PunktzahlTextAnimation>().Setup(position, punkte, () => m_PointsDisplayPool.ReturnObject(g));
    }

    /// <summary>
    /// Index of the last task in tonListe; NeueAufgabe keeps the next pick within 4 positions of
    /// it.
    /// </summary>
    private int m_LastRandomIndex = 0;
    private bool hatteFehlversuch = false;

    /// <summary>
    /// Picks a random note within 4 list positions of the previous one and never the same caption.
    /// Example: previous index 6 accepts 2..10 except itself. Retries by recursion; where no other
    /// caption lies within reach, the same note is set again.
    /// </summary>
    private void NeueAufgabe(float delay = 1.5f)
    {
        int rndindex = UnityEngine.Random.Range(0, instrumentObject.tonListe.Count);
        hatteFehlversuch = false;
        bool andererTonInReichweite = instrumentObject.tonListe.Where((ton, i) => Mathf.Abs(i - m_LastRandomIndex) <= 4).Any(ton => !ton.caption.Equals(currentAufgabe.caption));

        if (Mathf.Abs(rndindex - m_LastRandomIndex) > 4 || andererTonInReichweite && currentAufgabe.caption.Equals(instrumentObject.tonListe[rndindex].caption))
        {
            // too far from the previous note or the same note again, so pick a new one
            NeueAufgabe(delay);
            return;
        }

        currentAufgabe = instrumentObject.tonListe[rndindex];

        m_LastRandomIndex = rndindex;

        // the rest will be handled in papageiAnimation
        PapageiAnimation(delay);
    }

    /// <summary>
    /// Hides the name bubble, then the graphic bubble 0.2 s later, and arms the parrot. Adding 1 to
    /// the idle timer moves the automatic replay one second closer.
    /// </summary>
    private async void PapageiAnimation(float delay)
    {
        m_SprechblaseTonname.SetBool("visible", false);
        await Task.Delay(TimeSpan.FromSeconds(0.2f));
        m_SprechblaseTongrafik.SetBool("visible", false);

        papageiSollteTonVorspielen = true;
        timeSinceLastInteraction++;
    }

    public void SpieleAktuellenTon()
    {
        if (GameStarted)
        {
            // A replay on demand is allowed only when no dimming is showing and the last fade-out
            // has run its full 0.625 s (darknessTime rises by 1.6 per second).
            if (!darknessVisible && darknessTime >= 1)
            {
                PapageiTon();
				return;
            }
        }
        else
        {
            // Before the game starts, a tap on the parrot plays a neutral sound and starts the
            // round instead.
            LANLANEX_GlobalReferencer.audioPool.PlayOneShot(m_PapageiNeutral, 0.7f, 0.1f);
            StartGame();
        }
    }

    /// <summary>
    /// Animation for papagei
    /// </summary>
    private async void PapageiTon()
    {
        // The dimming overlay starts light and darkens in Update while darknessVisible is set.
        m_SpielstartBlende.gameObject.SetActive(true);

        // nach erfolgreichem Versuch wollte der Papageispieler ihn nochmal vorspielen, das wird jetzt ignoriert
        papageiSollteTonVorspielen = false;
        hasPlayedCorrectButNotPresentedNewTaskYet = false;

        m_SpielstartBlende.color = m_SpielstartBlendeLight;
        darknessVisible = true;
        darknessTime = 0;

        // Timeline from the call: singing starts at 0.4 s, the clip and the name bubble at 0.6 s,
        // and the graphic bubble at 0.8 s. The GameRunning checks after the waits stop the
        // sequence if the round has ended.
        await Task.Delay(TimeSpan.FromSeconds(0.4f));
        if (!GameRunning) return;
        
        m_PapageiAnimator.SetBool("sing", true);
        m_PapageiAnimator.SetTrigger("singnow");

		// An empty note name falls back to the caption; the key image is hidden when the note has
		// no key sprite.
		m_SprechblaseTonnameText.text = currentAufgabe.notenname == "" ? currentAufgabe.caption : currentAufgabe.notenname;
        m_SprechblaseTongrafikNotenschluesselImage.sprite = instrumentObject.notenschluessel;
		m_SprechblaseTongrafikImage.sprite = currentAufgabe.notenlinien;
        m_SprechblaseTongrafikNotenKeyImage.sprite = currentAufgabe.notenkey;
        m_SprechblaseTongrafikNotenKeyImage.enabled = currentAufgabe.notenkey != null;

        await Task.Delay(TimeSpan.FromSeconds(0.2f));
        if (currentAufgabe.audioClip != null && GameRunning)
        {
            LANLANEX_GlobalReferencer.audioPool.PlayOneShot(currentAufgabe.audioClip);
        }

        papageiLines = true;

        m_SprechblaseTonname.SetBool("visible", instrumentObject.zeigeSprechblase);
        
		await Task.Delay(TimeSpan.FromSeconds(0.2f));
        if (!GameRunning) return;
        
        m_SprechblaseTongrafik.SetBool("visible", instrumentObject.zeigeSprechblase);

		// Waits the clip length minus the 0.2 s already waited above; a note without a clip ends
		// here.
		await Task.Delay(TimeSpan.FromSeconds(currentAufgabe.audioClip != null ? currentAufgabe.audioClip.length - 0.2f : 0f));
        if (!GameRunning) return;
        
        if (m_PapageiAnimator != null) 
			m_PapageiAnimator.SetBool("sing", false);

        // end the darkness, reset timers
		darknessVisible = false;
		darknessTime = 0;

        papageiLines = false;
    }

    /// <summary>
    /// papageiLines shows the singing lines, darknessVisible marks an active song, and darknessTime
    /// is the 0..1+ fade progress.
    /// </summary>
    private bool papageiLines = false;
    private bool darknessVisible = false;
    private float darknessTime = 0;
    private bool hasPlayedCorrectButNotPresentedNewTaskYet = false;
    private bool papageiSollteTonVorspielen = false;

    public void ResetInteractionTimer()
    {
        timeSinceLastInteraction = 0;
    }

    public bool IsPlayingTon
    {
        get
        {
            return darknessVisible;
        }
    }


    private float timeSinceLastInteraction = 0;
    private bool audioPlayed = false;

    private void Update()
    {
        // resolution starts at zero, so this also frames the camera on the first frame.
        if (resolution.x != Screen.width || resolution.y != Screen.height)
        {
            UpdateCameraScale();
            resolution.x = Screen.width;
            resolution.y = Screen.height;
        }

        // update papagei lines visibility
        m_PapageiSingenLines.color = Color.Lerp(papageiLines ? m_PapageiSingenVisible : m_PapageiSingenInvisible, papageiLines ? m_PapageiSingenInvisible : m_PapageiSingenVisible, Time.deltaTime);
        if (!GameRunning) papageiLines = false;

        if (!GameRunning || !GameStarted)
        {
            return;
        }

        timeSinceLastInteraction += Time.deltaTime;

        // if the player doesn't do anything, and the papagei is ready to play the tone, he sings it!
        if (papageiSollteTonVorspielen && timeSinceLastInteraction > (instrumentObject.papageiZeitVorVorspielen))
        {
            PapageiTon();
        }

        // At 1.6 per second the overlay fades in or out in 0.625 s; after a fade-out it is
        // deactivated.
        darknessTime += Time.deltaTime * 1.6f;

        if (darknessVisible)
        {
            m_SpielstartBlende.color = Color.Lerp(m_SpielstartBlendeLight, m_SpielstartBlendeDark, darknessTime);
        }
        else if (m_SpielstartBlende.gameObject.activeSelf)
        {
            m_SpielstartBlende.color = Color.Lerp(m_SpielstartBlendeDark, m_SpielstartBlendeLight, darknessTime);
        }

        if (darknessTime > 1 && !darknessVisible)
            m_SpielstartBlende.gameObject.SetActive(false);

        TimeThisRound += Time.deltaTime;

        // Fraction of the round left; with RoundTime 90, after 45 s the slider shows 0.5 and the
        // colour curve is evaluated at 0.5.
        m_TimeLeftSlider.value = (RoundTime - TimeThisRound) / RoundTime;
        m_TimeSliderColor.color = Color.Lerp(m_TimeSliderDefaultColor, m_TimeSliderColorRed, 
                                                m_TimeSliderAnimationCurve.Evaluate(1.0f - m_TimeLeftSlider.value));

        // The first frame under 10 s left starts the warning loop. Later frames grow the slider up
        // to 1.4 times its size, e.g. 5 s left gives a curve input of 0.5.
        if (RoundTime - TimeThisRound < 10 && !audioPlayed)
        {
            Singleton<LANLANEX_GlobalReferencer>.instance.GetAudioSourcePool().PlayLoop(m_TimeOverAudio, 0, 0, 0.75f);
            audioPlayed = true;
        }
        else if (RoundTime - TimeThisRound < 10 && audioPlayed)
        {
            m_TimeSliderExplode.localScale = Vector3.Lerp(Vector3.one, Vector3.one * 1.4f, m_SliderGrowCurve.Evaluate((10 - (RoundTime - TimeThisRound)) / 10));
        }

        // Update returns early once GameRunning is false, so the timer ends the game on one frame
        // only.
        if (RoundTime - TimeThisRound < 0)
        {
            EndGameNow();
        }
    }

    private void EndGameNow()
    {
        // Clearing GameRunning blocks taps, freezes Update and cuts the pending PapageiTon steps.
        GameRunning = false;

        Singleton<LANLANEX_GlobalReferencer>.instance.GetAudioSourcePool().StopLoop(m_TimeOverAudio, 0, 0.5f);

        // Hands the final score and the current room to the global game manager.
        Singleton<CylevexGameManager>.instance.EndGame(score,
                                                     Singleton<CylevexGameManager>.instance.currentRaum);
    }

    internal void StartGame()
    {
        // NeueAufgabe with 0.5 picks the first task; the parrot then sings it when idle time
        // allows.
        m_PapageiAnimator.SetTrigger("wakeup");

        GameStarted = true;

        NeueAufgabe(0.5f);
    }

    public void RegisterBackButton()
    {
        // Routes the Android back button to end the round with the current score.
        Singleton<CylevexGameManager>.instance.currentAndroidBackButton = () => { EndGameNow(); };
    }

    private void Start()
    {
        RegisterBackButton();

        m_PointsDisplayPool = new SimpleGameObjectPool(2, m_PointsDisplayPrefab, m_PointsDisplayParent);

        // SetUpRoom must run before any tap, because it assigns instrumentObject, which SpieleTon
        // and NeueAufgabe read.
        SetUpRoom(Singleton<CylevexGameManager>.instance.currentRaum, Singleton<CylevexGameManager>.instance.currentInstrumentToeneFinden);

        score = 0;

		m_PapageiAnimator.SetTrigger("sleep");
        m_SprechblaseTonname.SetBool("visible", false);
        m_SprechblaseTongrafik.SetBool("visible", false);

        m_TimeLeftSlider.value = 1.0f;
        m_TimeSliderColor.color = m_TimeSliderDefaultColor;

        // A placeholder caption, so the click triggers' first-time effects stay quiet until a task
        // is chosen.
        currentAufgabe.caption = "unset";

        GameRunning = true;
        GameStarted = false;

        m_TxtScore.SetText(score.ToString(), 0);

        // The tutorial popup only opens when the global manager asks for it.
        if (Singleton<CylevexGameManager>.instance.ShouldShowTutorial())
        {
            UIPopup.GetPopup("Tutorial3").Show();
        }
    }


    private void UpdateCameraScale()
    {
        m_WorldSpaceZoomer.m_BackgroundLeftTop = m_BackgroundLeftmost;
        m_WorldSpaceZoomer.m_BackgroundRightBottom = m_BackgroundRight;
        m_WorldSpaceZoomer.UpdateCameraScale(true);
    }

    /// <summary>
    /// Activates the objects of the definition matching the instrument and hides those of every
    /// other definition. Its collider outline points, in world space, tell the zoomer what to
    /// frame. If several definitions match, the last one wins; if none match, instrumentObject
    /// keeps its previous value.
    /// </summary>
    public void SetUpRoom(CylevexGameManager.CylevexRaeume room, ToeneFindenInstrument instrument)
    {
        m_SpielstartBlende.gameObject.SetActive(false);
        m_SpielstartBlende.color = m_SpielstartBlendeLight;

        // The Ukulele layout centres both name texts; every other instrument aligns them right.
        m_InstrumentenName.alignment = instrument == ToeneFindenInstrument.Ukulele
                                                    ? TextAlignmentOptions.Center
                                                    : TextAlignmentOptions.Right;

        m_InstrumentenNameUntertitel.alignment = instrument == ToeneFindenInstrument.Ukulele
                                                    ? TextAlignmentOptions.Center
                                                    : TextAlignmentOptions.Right;

        foreach (ToeneFindenMode def in m_SpielDefinitionen)
        {
            if (def.instrument == instrument)
            {
                // Clears the previously collected frame points before this instrument's points are
                // added.
                m_WorldSpaceZoomer.ClearVisiblePoints();

                currentGame = def;
                instrumentObject = def.instrumentManager;

                m_InstrumentenName.text = instrumentObject.instrumentName;

                if (def.instrumentObject != null)
                {
                    foreach (GameObject g in def.instrumentObject)
                    {
                        g.SetActive(true);

                        var polygon = g.GetComponent<PolygonCollider2D>();
                        if (polygon != null)
                        {
                            foreach (Vector2 p in polygon.points)
                            {
                                m_WorldSpaceZoomer.AddVisiblePoint(polygon.transform.TransformPoint(p));
                            }
                        }
                    }
                }

                m_WorldSpaceZoomer.UpdateCameraScale(true);
            }
            else
            {
                if (def.instrumentObject != null)
                {
                    foreach (GameObject g in def.instrumentObject)
                    {
                        g.SetActive(false);
                    }
                }
            }
        }

        score = 0;
    }

    public void ButEndGame()
    {
        EndGameNow();
        LANLANEX_GlobalReferencer.audioPool.PlayOneShot(m_ButtonTap);
    }

 
}
