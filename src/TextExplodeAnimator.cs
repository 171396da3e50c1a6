using TMPro;
using UnityEngine;

/// <summary>
/// Shows a text with a scale burst: SetText with an intensity of 40 makes the text 1.4 times as
/// big, and the intensity falls by 40 per second back to normal size.
/// </summary>
public class TextExplodeAnimator : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI m_Text;
    [SerializeField] private float m_DecayPerSecond = 40;

    public float intensity { get; private set; }

    public void SetText(string text, float intensity = 0)
    {
        if (m_Text == null) m_Text = GetComponent<TextMeshProUGUI>();
        m_Text.text = text;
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
