using UnityStandIn;

/// <summary>What the host registers: the four scenes by name, and the popups.</summary>
public static class Scenes
{
    public static void RegisterAll()
    {
        Host.RegisterScene("MAIN_MENU", MainMenuScene.Build);
        Host.RegisterScene("ZUORDNEN", ZuordnenScene.Build);
        Host.RegisterScene("TOENE_FINDEN", ToeneFindenScene.Build);
        Host.RegisterScene("PUZZLE", PuzzleScene.Build);
        MainMenuScene.RegisterPopups();
        PuzzleScene.RegisterPopups();
        GamePopups.RegisterAll();
    }
}
