using UnityEngine;
using Doozy.Engine.UI;
using TMPro;

public class OpenWebsite : MonoBehaviour
{
    [SerializeField] TextMeshProUGUI m_TextField;
    [SerializeField] string m_OverrideURL = "";

    void Start()
    {
        // An empty override is filled from the URL that OpenWebsitePopup stored in the manager.
        if(m_OverrideURL == "")
            m_OverrideURL = Singleton<CylevexGameManager>.instance.currentURL;
    }
    public void OnClickWebsite()
    {
        Application.OpenURL("https://www." + (m_OverrideURL.Equals("") ? m_TextField.text : m_OverrideURL));
    }
}
