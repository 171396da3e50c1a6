/*
 * Runs the end-of-game popup as a staged reveal driven by Update after UpdateValues has filled in
 * the round's results. The score counts up from zero with throttled tick sounds. Next, when a new
 * best was set, the highscore text and a second banner animate in turn. After a short delay, up to
 * three stars fill one by one, each waiting for the previous star's animation to settle. Each
 * stage ends a frame early with return, so only one stage advances per frame, and the done flag
 * ends all of it except the glow rotation.
 */
using UnityEngine;
using TMPro;
using Doozy.Engine;

public class GameCompletePopup : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI m_TextSpielType;
    [SerializeField] private TextExplodeAnimator m_TextNewHighscore;
    [SerializeField] private TextExplodeAnimator m_TextHighscore;
    [SerializeField] private TextMeshProUGUI m_TextPoints;
    [SerializeField] private RectTransform m_ImageGlow;
    [SerializeField] private Doozy.Engine.UI.UIPopup m_Popup;

    [Header("Sterne")]
    [SerializeField] private ImageExplodeAnimator m_Stern1;
    [SerializeField] private ImageExplodeAnimator m_Stern2;
    [SerializeField] private ImageExplodeAnimator m_Stern3;
    [SerializeField] private Sprite m_SternLeer;
    [SerializeField] private Sprite m_SternVoll;

    [Header("Sounds")]
    [SerializeField] private AudioClip m_SoundHighscore;
    [SerializeField] private AudioClip m_SoundScoreCount;
    [SerializeField] private AudioClip m_SoundWertungsstern;
    [SerializeField] private AudioClip m_SoundClickButton;

    private int targetPoints;
    private float currentPoints;
    private bool highscore_shown;
    private bool highscore_new_shown;
    private bool highscore_done;
    private int targetStars;
    private bool star1;
    private bool star2;
    private bool star3;
    private bool done;
    private bool startedPointsSounds;
    private float lastPlayed;


    /// <summary>
    /// Prepares a new reveal and must run before Update begins animating. It resets the highscore
    /// and star flags and the star delay, shows all stars empty and hides the new-highscore banner.
    /// </summary>
    public void UpdateValues(string spieltype, int score, int oldHighscore, int stars)
    {
        // Routes the device back button to the same close path as the close button.
        Singleton<CylevexGameManager>.instance.currentAndroidBackButton = () =>
        {
            CloseButtonPressed();
        };

        MatomoConnection.Instance.TrackEvent("finished_" + spieltype + "_sterne_" + stars.ToString());
        m_TextSpielType.text = Singleton<CylevexGameManager>.instance.startTutorial ? "Anleitung" : spieltype;
        targetPoints = score;
        m_TextPoints.SetText(0.ToString());
        m_TextHighscore.SetText(Singleton<CylevexGameManager>.instance.startTutorial ? "" : "Highscore: " + oldHighscore.ToString());
        m_TextNewHighscore.SetText("");
        // The glow appears once the score beats half the old best, for example 51 against an old
        // best of 100, but never in the tutorial.
        m_ImageGlow.gameObject.SetActive(!Singleton<CylevexGameManager>.instance.startTutorial && score > (oldHighscore * 0.5f));
        m_Stern1.SetImage(m_SternLeer);
        m_Stern2.SetImage(m_SternLeer);
        m_Stern3.SetImage(m_SternLeer);
        highscore_shown = false;
        highscore_new_shown = false;
        // With no new best, or in the tutorial, the highscore reveal is skipped and the stars start
        // right after the count.
        highscore_done = Singleton<CylevexGameManager>.instance.startTutorial || score <= oldHighscore;
        // The tutorial always fills three stars, whatever rating was passed in.
        targetStars = Singleton<CylevexGameManager>.instance.startTutorial ? 3 : stars;
        star1 = false;
        star2 = false;
        star3 = false;
        done = false;
        delta = 0.7f;
    }

    /// <summary>
    /// Hides the popup, plays the click, loads the main menu and then raises the GAME_END event.
    /// </summary>
    public void CloseButtonPressed()
    {
        m_Popup.Hide(false);
        LANLANEX_GlobalReferencer.audioPool.PlayOneShot(m_SoundClickButton, 0.7f, 0, null);
        Singleton<LANLANEX_SceneLoadManager>.instance.SwitchScene(LANLANEX_SceneLoadManager.LANLANEX_Scenes.MAIN_MENU);
        GameEventMessage.SendEvent("GAME_END");
    }

    /// <summary>
    /// Seconds to wait after the highscore stage before the first star fills.
    /// </summary>
    private float delta = 0.7f;

    void Update()
    {
        // This countdown and the glow rotation of 6 degrees per second run before the done check,
        // so the glow keeps spinning after the reveal ends.
        lastPlayed -= Time.deltaTime;
        m_ImageGlow.Rotate(new Vector3(0, 0, 6 * Time.deltaTime));
        if (done) return;

        if ((int)currentPoints < targetPoints)
        {
            if (!startedPointsSounds)
            {
                startedPointsSounds = true;
            }

            // Lerp only approaches its target, so aiming two points past the score lets the
            // truncated value actually reach it. With a score of 100 the value heads toward 102
            // and ends the count once it passes 100.
            currentPoints = Mathf.Lerp(
                currentPoints,
                targetPoints + 2,
                Time.deltaTime
            );
            // A tick plays only when the shown number changes and at least 0.05 seconds have
            // passed since the last one.
            if (m_TextPoints.text != ((int)currentPoints).ToString() && lastPlayed < 0)
            {
                LANLANEX_GlobalReferencer.audioPool.PlayOneShot(m_SoundScoreCount, 0.15f, 0, null);
                lastPlayed = 0.05f;
            }
            m_TextPoints.text = ((int)currentPoints).ToString();
            return;
        }

        if (startedPointsSounds)
        {
            // Snaps the display to the exact score, because the count-up may stop on a higher
            // truncated value.
            m_TextPoints.text = targetPoints.ToString();
            startedPointsSounds = false;
        }

        if (highscore_done == false)
        {
            if (highscore_shown == false)
            {
                // An intensity of 40 starts the burst animation, and the next step waits until
                // intensity drops below 10.
                m_TextHighscore.SetText("Highscore: " + targetPoints.ToString(), 40);
                highscore_shown = true;
                return;
            }

            if (m_TextHighscore.intensity < 10)
            {
                if (highscore_new_shown == false)
                {
                    LANLANEX_GlobalReferencer.audioPool.PlayOneShot(m_SoundHighscore, 1, 0, null);
                    m_TextNewHighscore.SetText("Neuer Highscore!", 40);
                    highscore_new_shown = true;
                    return;
                }

                if (m_TextNewHighscore.intensity < 10)
                {
                    highscore_done = true;
                    return;
                }
            }
        }
        else
        {
            delta -= Time.deltaTime;
            if (delta < 0)
            {
                // With zero stars the reveal ends here; otherwise done turns true only when the
                // last required star is set.
                done = targetStars == 0;
                if (targetStars > 0 && star1 == false)
                {
                    star1 = true;
                    m_Stern1.SetImage(m_SternVoll, 40);
                    LANLANEX_GlobalReferencer.audioPool.PlayOneShot(m_SoundWertungsstern, 0.1f, 0, null);
                    done = targetStars == 1;
                }

                // Each later star needs the previous one set and its animation intensity below 10,
                // so the stars fill in sequence.
                if (targetStars > 1 && star2 == false && star1 && m_Stern1.intensity < 10)
                {
                    star2 = true;
                    m_Stern2.SetImage(m_SternVoll, 40);
                    LANLANEX_GlobalReferencer.audioPool.PlayOneShot(m_SoundWertungsstern, 0.1f, 0, null);
                    done = targetStars == 2;
                }

                if (targetStars > 2 && star3 == false && star2 && m_Stern2.intensity < 10)
                {
                    star3 = true;
                    m_Stern3.SetImage(m_SternVoll, 40);
                    LANLANEX_GlobalReferencer.audioPool.PlayOneShot(m_SoundWertungsstern, 0.1f, 0, null);
                    done = targetStars == 3;
                }
            }

        }
    }
}
