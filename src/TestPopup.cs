/*
 * Button handler that fetches the popup named CylevexGameFinished, shows it and fills it with
 * fixed sample results.
 */
using Doozy.Engine.UI;
using UnityEngine;

public class TestPopup : MonoBehaviour
{

    public void OnTestPopupButtonPressed()
    {
        var popup = UIPopupManager.GetPopup("CylevexGameFinished");
        popup.Show(false);
        popup.GetComponent<GameCompletePopup>().UpdateValues("Zuordnen\nSaiteninstrumente\nSchwer", 500 + 18, 2000 + 40, 3);
    }
}
