/*
 * Makes this image follow the target image's world position and rotation every frame, leaving
 * scale unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class MirrorImage : MonoBehaviour
{
    [SerializeField]
    private Image m_TargetImage = null;

    // Update is called once per frame
    void Update()
    {
        if(m_TargetImage != null)
        {
            transform.position = m_TargetImage.transform.position;
            transform.rotation = m_TargetImage.transform.rotation;
        }

    }
}
