/*
 * On start, waits 100 ms, then sends "ENTER_ROOM" if the manager holds a room other than
 * Aussenansicht, or "MAIN_MENU" otherwise. SetToRaum stores Saiteninstrumente as the current room.
 */
using UnityEngine;
using Doozy.Engine;
using System.Threading.Tasks;

public class MainMenuSwitcher : MonoBehaviour
{
    void Start()
    {
        SwitchMenu();
    }

    public void SetToRaum()
    {
        Singleton<CylevexGameManager>.instance.SetRaum(CylevexGameManager.CylevexRaeume.Saiteninstrumente);
    }

    async void SwitchMenu()
    {
        await Task.Delay(100);
        if (Singleton<CylevexGameManager>.instance.currentRaum != CylevexGameManager.CylevexRaeume.Aussenansicht)
        {
            GameEventMessage.SendEvent("ENTER_ROOM");
        }
        else
        {
            GameEventMessage.SendEvent("MAIN_MENU");
        }
    }
}
