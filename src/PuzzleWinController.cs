/*
 * Keeps the puzzle score and decides when the puzzle is finished. Each drop reported to OnDrop
 * prunes finished pieces from puzzlePieces, and once the list is empty it either ends the game
 * through the WinHandler or, if secondSet is assigned, runs a chain of coroutines: piano, fade to
 * black, load the second set, fade back in, play piano notes. Score changes go through
 * ChangeScore, which shows a pooled points popup at the pointer and raises onScoreChanged. Awake
 * registers the instance in ReferenceHolder so other components can reach it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PuzzleWinController : MonoBehaviour
{
    [HideInInspector]
    public LANLANEX_SoundList winSounds;

    [SerializeField]
    private WinHandler m_Winhandler;
    public List<PuzzlePiece> puzzlePieces = new List<PuzzlePiece>();

    [HideInInspector]
    public PuzzleInitializer initializer;
    [HideInInspector]
    public PuzzleGamesetSO secondSet;

    private bool m_GameWon;

    [SerializeField]
    private PuzzleGameCameraController m_Camera;

    public int score => m_Score;
    private int m_Score;
    [SerializeField]
    private Transform m_PuzzleParent;

    public const int k_CorrectPieceScore = 10;
    public const int k_IncorrectPieceScore = -5;

    public bool gameStarted;

    public event Action<int> onScoreChanged;

    private void Awake()
    {
        GenericSingletonClass<ReferenceHolder>.Instance.puzzleWinController = this;
    }

    void Start()
    {
        // ShowPunkte uses this pool, so scores must not change before Start has run.
        m_PointsDisplayPool = new SimpleGameObjectPool(2, m_PointsDisplayPrefab, m_PointsDisplayParent);
    }

    [Header("Punkte display")]
    [SerializeField] private GameObject m_PointsDisplayPrefab;
    [SerializeField] private Transform m_PointsDisplayParent;

    SimpleGameObjectPool m_PointsDisplayPool;

    /// <summary>
    /// Punkteanzeige darf/soll bitte über diese Methode Punkte anzeigen
    /// </summary>
    void ShowPunkte(int punkte, Vector3 position)
    {
        GameObject punkteAnzeige = m_PointsDisplayPool.GetOneObject();
        // The completion callback hands the popup back to the pool, so popups are reused rather
        // than created per score change.
        punkteAnzeige.GetComponent<PunktzahlTextAnimation>().Setup(position, punkte, () => { m_PointsDisplayPool.ReturnObject(punkteAnzeige); });
    }

    void ChangeScore(int change)
    {
        // A zero change shows no popup and does not notify listeners.
        if (change == 0) return;
        // The popup appears at the pointer, converted to world space through the game camera, not
        // at the piece that was dropped.
        ShowPunkte(change, m_Camera.cameraZoomer.cam.ScreenToWorldPoint(Input.mousePosition));
        // No clamping: a score of 0 followed by a wrong drop becomes -5, and with 20 points a
        // correct drop makes 30.
        m_Score += change;
        onScoreChanged?.Invoke(m_Score);
    }
   
    public void ScoreCorrect()
    {
        ChangeScore(k_CorrectPieceScore);
    }
    public void ScoreIncorrect()
    {
        ChangeScore(k_IncorrectPieceScore);
    }

    public bool gameCompleted { get { return m_GameWon; } }

    public void OnDrop(PuzzlePiece puzzlePiece)
    {
        // Drops are ignored before the game starts and after it has been won.
        if (!gameStarted) return;
        if (m_GameWon) return;

        // The loop runs backwards so removing an element does not skip the one after it.
        for (int i = puzzlePieces.Count - 1; i >= 0; i--)
        {
            if (puzzlePieces[i].isDone) puzzlePieces.Remove(puzzlePieces[i]);
        }
        // An unfinished piece only triggers the pruning above.
        if (!puzzlePiece.isDone) return;

        if (puzzlePieces.Contains(puzzlePiece)) puzzlePieces.Remove(puzzlePiece);
        // The list is empty once every registered piece is done, which is the completion
        // condition.
        if (puzzlePieces.Count <= 0)
        {
            // With no second set this is the final win; m_GameWon then blocks all later drops.
            if (secondSet == null)
            {
                m_GameWon = true;
                m_Winhandler.OnGameEnd(winSounds.GetNext(), m_Score);
            }
            else
            {
                StartCoroutine(TriggerNextStage());
            }
        }

    }

    IEnumerator TriggerNextStage()
    {
        // The piano is looked up in the current puzzle before the set is swapped.
        PuzzlePiano piano = m_PuzzleParent.gameObject.GetComponentInChildren<PuzzlePiano>();
        if (piano != null)
        {
            piano.Trigger();
            m_Camera.UpdatePieceList(null);
            m_Camera.UpdatePieces();
            // Waits a fixed delay after the piano is triggered before fading out.
            yield return new WaitForSeconds(5.3009996f);
        }
        // The swap happens inside the fade callback, so the screen is black while pieces are
        // hidden, both lists are cleared and the new set is loaded.
        Singleton<LANLANEX_FadeToBlack>.instance.ToBlack(true, () =>
        {
            foreach (var item in PuzzlePiece.puzzlePieces)
            {
                item.gameObject.SetActive(false);
            }
            PuzzlePiece.puzzlePieces.Clear();
            puzzlePieces.Clear();
            initializer.LoadSet(secondSet);
            // The Piano-tagged object is looked up after LoadSet; it may be null, and the later
            // coroutines check for that.
            GameObject foundPiano = GameObject.FindGameObjectWithTag("Piano");
            // Clearing secondSet means the next time the list empties, OnDrop takes the final-win
            // branch.
            secondSet = null;
            StartCoroutine(TriggerFinale(foundPiano));
        }, false);
    }

    IEnumerator TriggerFinale(GameObject p)
    {
        yield return new WaitForSeconds(0.5f);
        // Focuses the camera on the piano if one was found, otherwise passes null.
        m_Camera.UpdatePieceList(p == null ? null : p.transform);
        m_Camera.UpdateInstant();
        Singleton<LANLANEX_FadeToBlack>.instance.ToVisible(true, () =>
        {
            StartCoroutine(TriggerFinalPianoStage(p));
        }, false);
    }

    IEnumerator TriggerFinalPianoStage(GameObject p)
    {
        PlaySound pSound = p != null ? p.GetComponentInChildren<PlaySound>() : null;
        if (p != null)
        {
            // Plays three notes 1.767 s apart once the screen is visible again.
            yield return new WaitForSeconds(0.3f);
            pSound.PlaySingleSound();
            yield return new WaitForSeconds(1.767f);
            pSound.PlaySingleSound();
            yield return new WaitForSeconds(1.767f);
            pSound.PlaySingleSound();//seems redundant, but gives the last note the chance to ring out
        }
        // Once the notes have played, or at once if there is no piano, the camera goes back to
        // framing the pieces.
        m_Camera.UpdatePieceList(null);
        m_Camera.UpdatePieces();
    }

    public void OnExitGame()
    {
        // Reports the current score for the current room and removes this controller's object.
        Singleton<CylevexGameManager>.instance.EndGame(this.score, Singleton<CylevexGameManager>.instance.currentRaum);
        Destroy(gameObject);
    }
}
