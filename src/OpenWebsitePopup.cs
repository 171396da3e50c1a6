/*
 * Stores this button's address as the manager's current URL, labels the "LinkZurWebseite" popup,
 * and shows it.
 */
using UnityEngine;
using Doozy.Engine.UI;
using TMPro;

public class OpenWebsitePopup : MonoBehaviour
{
    [SerializeField] public string m_WebsiteAddress = "";
    [SerializeField] public string m_ButtonOverride = "";

    public void OpenPopup()
    {
        Singleton<CylevexGameManager>.instance.currentURL = m_WebsiteAddress;
        UIPopup uip = UIPopup.GetPopup("LinkZurWebseite");
        // The first popup label shows the override text when it is set, or else the raw address.
        uip.Data.Labels[0].GetComponent<TextMeshProUGUI>().text = (m_ButtonOverride == "" ? m_WebsiteAddress : m_ButtonOverride);
        uip.Show();
    }
}
