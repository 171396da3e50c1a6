/*
 * Runs the end of the game once. The first OnGameEnd gathers the particle systems, switches the
 * music state, plays the win clip and starts a coroutine. After the clip's length, that coroutine
 * clears the static piece registry, restores the room's music and reports the score to the game
 * manager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WinHandler : MonoBehaviour
{
    List<ParticleSystem> m_Particles = new List<ParticleSystem>();
    Coroutine m_EndingCoroutine;

    [SerializeField]
    Transform m_ParticleParent;

    public void OnGameEnd(AudioClip clip, int score)
    {
        // The coroutine reference is never reset, so only the first call has any effect.
        if (m_EndingCoroutine == null)
        {
            m_Particles.Clear();
            foreach (var item in m_ParticleParent.gameObject.GetComponentsInChildren<ParticleSystem>())
            {
                m_Particles.Add(item);
            }
            Singleton<CylevexGameManager>.instance.ChangeMusicState(5);
            LANLANEX_GlobalReferencer.audioPool.PlayOneShotAsync(clip, 0.7f, 0.500f, null);
            m_EndingCoroutine = StartCoroutine(WaitForMusicEnd(clip.length, score));
        }
    }

    IEnumerator WaitForMusicEnd(float cliplength, int score)
    {
        // Waiting for the clip's length lets the win clip finish before the game is ended.
        yield return new WaitForSeconds(cliplength);

        // Setting this static list to null rather than clearing it leaves no registry behind for
        // the next puzzle to reuse.
        PuzzlePiece.puzzlePieces = null;
        Singleton<CylevexGameManager>.instance.ChangeMusicState(CylevexGameManager.GetRoomIngameMusicStateID(Singleton<CylevexGameManager>.instance.currentRaum));
        Singleton<CylevexGameManager>.instance.EndGame(score, Singleton<CylevexGameManager>.instance.currentRaum); 
    }
}
