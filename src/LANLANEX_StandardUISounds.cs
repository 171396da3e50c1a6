using UnityEngine;

/// <summary>
/// Holder for the standard UI sounds of a scene.
/// </summary>
public class LANLANEX_StandardUISounds : MonoBehaviour
{
}
