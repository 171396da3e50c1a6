using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a sprite with a scale burst: SetImage with an intensity of 40 makes the image 1.4 times
/// as big, and the intensity falls by 40 per second back to normal size.
/// </summary>
public class ImageExplodeAnimator : MonoBehaviour
{
    [SerializeField] private Image m_Image;
    [SerializeField] private float m_DecayPerSecond = 40;

    public float intensity { get; private set; }

    public void SetImage(Sprite sprite, float intensity = 0)
    {
        if (m_Image == null) m_Image = GetComponent<Image>();
        m_Image.sprite = sprite;
        this.intensity = intensity;
        transform.localScale = Vector3.one * (1 + intensity * 0.01f);
    }

    private void Update()
    {
        if (intensity <= 0) return;
        intensity = Mathf.Max(0, intensity - m_DecayPerSecond * Time.deltaTime);
        transform.localScale = Vector3.one * (1 + intensity * 0.01f);
    }
}
