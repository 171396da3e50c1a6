/*
 * Marker component whose transform Drill uses as the tip position and drilling axis.
 */
using UnityEngine; 

public class Drillpoint : MonoBehaviour
{
    
}
