/*
 * Holds the screw type number that a screw StageAnchor copies into its screwType in Awake.
 */
using UnityEngine;

public class ScrewIDHolder : MonoBehaviour
{
    public int screwId;
}
