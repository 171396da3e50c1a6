using Doozy.Engine.UI;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Script to handle the Android Back-Button behaviour when a popup is open.
/// </summary>
public class PopupAndroidBack : MonoBehaviour
{
    private UnityAction oldAndroidBack;
    private UnityAction ownAndroidBack;

    /// <summary>
    /// On setting the popup active, saves the current Android back button action and
    /// switches it to a new callback that will close the popup and reset the old backbutton action.
    /// </summary>
    private void Start()
    {
        oldAndroidBack = Singleton<CylevexGameManager>.instance.currentAndroidBackButton;

        // The replacement hides the popup and then restores the saved action. Because each popup
        // saves whatever action was current, popups opened on top of each other give back the back
        // button in reverse order.
        ownAndroidBack = () =>
        {
            gameObject.GetComponent<UIPopup>().Hide(false);
            Singleton<CylevexGameManager>.instance.currentAndroidBackButton = oldAndroidBack;
        };
        Singleton<CylevexGameManager>.instance.currentAndroidBackButton = ownAndroidBack;
    }

    /// <summary>
    /// However the popup closes, restores the saved action, unless another has replaced this one.
    /// </summary>
    private void OnDestroy()
    {
        if (Singleton<CylevexGameManager>.instance.currentAndroidBackButton == ownAndroidBack)
            Singleton<CylevexGameManager>.instance.currentAndroidBackButton = oldAndroidBack;
    }
}
