/*
 * Holds an instrument's ordered list of tones and passes a named tone the player strikes to the
 * game manager, which returns an error value where zero means correct. That value either resets or
 * increments a mistake count, chooses success or failure particles, and feeds a hint display
 * scaled by a multiplier. Each tone's position in the list sets the distances that
 * GetGespieltError reports. OnEnable resets the per-round state (hasPlayedSound, the first-tone
 * flag, arrow and motes) so a re-enabled instrument starts fresh.
 */
using System.Collections.Generic;
using UnityEngine;

public class TonFindenInstrument : MonoBehaviour
{
    [System.Serializable]
    public struct Ton
    {
        [SerializeField] public string caption;
        [SerializeField] public AudioClip audioClip;
        [SerializeField] public Sprite notenlinien;
        [SerializeField] public Sprite notenkey;
        [SerializeField] public string notenname;

        public override string ToString()
        {
            return caption;
        }
    }
    [SerializeField] private ToeneFindenGameManager m_GameManager;
    [SerializeField] private List<Ton> m_TonListe = new List<Ton>();
    [SerializeField] private string m_InstrumentName = "";
    [SerializeField] private int m_FehlerMultiplier = 1;

    [SerializeField] private ParticleSystem m_PlayingParticleSystem;
    [SerializeField] private ParticleSystem m_PlayingParticleSystemSuccess;
    [SerializeField] private ParticleSystem m_PlayingParticleSystemFailure;

    public string instrumentName
    {
        get
        {
            return m_InstrumentName;
        }
    }
    public List<Ton> tonListe
    {
        get
        {
            return m_TonListe;
        }
    }

    [SerializeField]
    TonFindenHilfePfeil m_HinweisAnzeige;

    [SerializeField] private Sprite m_Notenschluessel;
    public Sprite notenschluessel
    {
        get 
        {
            return m_Notenschluessel;
        }
    }

    [Header("Tutorial Particles")]
    [SerializeField]
    ParticleSystem m_MotesBeforeStart;
    [SerializeField]
    ParticleSystem m_MotesSecond;
    [SerializeField]
    TonFindenHilfePfeil m_ArrowShow;

    int mistakeCount = 0;
    public bool hasPlayedSound = false;

    [SerializeField]
    public float papageiZeitVorVorspielen = 1.6f;

    /// <summary>
    /// True only after three or more failed plays in a row, because a correct play resets
    /// mistakeCount to 0; e.g. counts 1, 2, 3 turn this true on the third miss. zeigeSprechblase
    /// below uses the same test.
    /// </summary>
    public bool zeigeHinweis {
        get {
            return mistakeCount > 2;
        }
    }
    public bool zeigeSprechblase {
        get {
            return mistakeCount > 2;
        }
    }

    private void OnEnable()
    {
        hasPlayedSound = false;
        ActivateArrow(false);
        ActivateMotes(true);
        ersterTon = true;
}
    void Start()
    {
        ActivateArrow(false);
        ActivateMotes(true);
    }

    /// <summary>
    /// Whenever the arrow exists, fehlerRichtung is set to 9 regardless of showit, so both showing
    /// and hiding reset its direction.
    /// </summary>
    public void ActivateArrow(bool showit) {
        if (m_ArrowShow != null) {
            m_ArrowShow.zeigeHinweis = showit;
        }
        if(m_ArrowShow != null)
        {
            m_ArrowShow.fehlerRichtung = 9;
        }

    }

    public void ActivateMotes(bool acti) {
        if (acti && m_MotesBeforeStart != null) {
            m_MotesBeforeStart.Play();
        }
        if (!acti && m_MotesBeforeStart != null) {
            m_MotesBeforeStart.Stop();
        }
    }

    public void ActivateSecondMotes(bool acti)
    {
        if (acti && m_MotesSecond != null)
        {
            m_MotesSecond.Play();
        }
        if (!acti && m_MotesSecond != null)
        {
            m_MotesSecond.Stop();
        }
    }


    /// <summary>
    /// Passed to the game manager on the first matched tone and cleared afterwards; a not-found
    /// name while the game runs also clears it.
    /// </summary>
    bool ersterTon = true;

    /// <summary>
    /// Searches captions in list order and uses the first match. Returns false only when the game
    /// is not running or the manager reports a nonzero error. An unknown name returns true without
    /// reaching the manager.
    /// </summary>
    public bool SpieleTon(string name, bool spieleTonAb = true)
    {
        Debug.Log("Spiele Ton: " + name);
        if(!m_GameManager.GameRunning) {

            return false;
        }
        foreach (Ton ton in m_TonListe)
        {
            if (ton.caption.Equals(name))
            {
                int error = m_GameManager.SpieleTon(ton, spieleTonAb, ersterTon);
                ersterTon = false;
                bool playedok = error == 0;
                if (m_PlayingParticleSystem != null)
                {
                    m_PlayingParticleSystem.Play();
                }
                // Outcome particles are skipped while hasPlayedSound is false, so only the general
                // playing particle shows until that flag is set.
                if ((playedok ? m_PlayingParticleSystemSuccess : m_PlayingParticleSystemFailure) != null && hasPlayedSound)
                {
                    (playedok?m_PlayingParticleSystemSuccess:m_PlayingParticleSystemFailure).Play();
                }

                if(playedok)
                {
                    mistakeCount = 0;
                }
                else
                {
                    ++mistakeCount;
                }
                if (m_HinweisAnzeige != null)
                {
                    // Passes the signed error times the multiplier, e.g. error -2 with multiplier
                    // 1 gives -2, plus whether the hint should show.
                    m_HinweisAnzeige.UpdateHinweisAnzeige(error * m_FehlerMultiplier, zeigeHinweis);
                    

                }
                return playedok;
            }
        }
        if (ersterTon == true) { 
            ersterTon = false;
        }
        return true;
    }

    /// <summary>
    /// Returns the task's list index minus the played tone's index, e.g. task at 4 and played at 1
    /// gives 3. If a caption is missing its index stays -1, and with duplicate captions the last
    /// index wins.
    /// </summary>
    internal int GetGespieltError(Ton t, Ton aufgabe)
    {
        int aufgabenPosition = -1;
        int gespieltePosition = -1;
        for(int i = 0; i < tonListe.Count; ++i)
        {
            if(tonListe[i].caption.Equals(t.caption))
            {
                gespieltePosition = i;
            }
            if (tonListe[i].caption.Equals(aufgabe.caption))
            {
                aufgabenPosition = i;
            }
        }
        return aufgabenPosition-gespieltePosition;
    }
}
