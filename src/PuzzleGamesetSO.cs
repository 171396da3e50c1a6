using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One puzzle: the piece prefabs, the screws by tray, the glue and an optional second stage that
/// is loaded after this one is solved.
/// </summary>
[CreateAssetMenu(menuName = "LANLANEX/Cylevex/02 Puzzle/Gameset", fileName = "Puzzle Gameset")]
public class PuzzleGamesetSO : ScriptableObject
{
    /// <summary>
    /// One screw tray: which screw prefab, how many copies and which bowl image the tray shows.
    /// </summary>
    [Serializable]
    public class ScrewRecord
    {
        public GameObject prefab;
        public int numberOfScrews = 1;
        public int screwBowlIndex;
    }

    public List<GameObject> puzzlepieces = new List<GameObject>();
    public List<ScrewRecord> screws = new List<ScrewRecord>();

    [Header("Glue")]
    public bool needsGlue;
    public Vector3 m_GluePositionGlobal;
    public Vector3 m_GluePositionScale = Vector3.one;

    [Header("Second stage")]
    public bool hasSecondStage;
    public PuzzleGamesetSO setSecondStage;

    public LANLANEX_SoundList winSounds;
}
